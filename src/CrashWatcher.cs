using System;
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

/// <summary>
/// An activity (an ad in front of the game) is written down when it starts and crossed out when
/// the game resumes. One still written down when the game starts again took the game down: its
/// provider is switched off for good.
/// </summary>
public class CrashWatcher : SingletonMonobehaviour<CrashWatcher>
{
    private const string RunningKey = "CrashWatcher.Running";
    private const string CrashedKey = "CrashWatcher.Crashed";

    private readonly List<string> _crashed = new List<string>();

    protected override void Awake()
    {
        base.Awake();
        if (!_isValidNewInstance)
        {
            return;
        }
        _crashed.AddRange(PlayerPrefs.GetString(CrashedKey).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        string running = PlayerPrefs.GetString(RunningKey);
        if (running != "")
        {
            Debug.LogWarning("The game stopped while " + running + " ran; it is switched off.");
            _crashed.Add(running);
            PlayerPrefs.SetString(CrashedKey, string.Join("\n", _crashed));
            PlayerPrefs.DeleteKey(RunningKey);
            PlayerPrefs.Save();
        }
    }

    public void ActivityWillStart(string name)
    {
        PlayerPrefs.SetString(RunningKey, name);
        PlayerPrefs.Save();
    }

    public bool IsProviderEnabled(string name)
    {
        return !_crashed.Contains(name);
    }

    private void OnApplicationPause(bool paused)
    {
        if (!paused && PlayerPrefs.HasKey(RunningKey))
        {
            PlayerPrefs.DeleteKey(RunningKey);
            PlayerPrefs.Save();
        }
    }
}
