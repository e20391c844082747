using System;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// After a long pause the session starts again from the saved game: the scene is loaded anew. The
/// restart waits while a critical process (a video that has not finished) is registered.
/// </summary>
public class CIGSessionRestarter : SingletonMonobehaviour<CIGSessionRestarter>
{
    public float RestartAfterPauseSeconds = 1800f;

    private readonly List<object> _criticalProcesses = new List<object>();
    private DateTime? _pausedAt;
    private bool _restartDue;

    public void RegisterCriticalProcess(object process)
    {
        _criticalProcesses.Add(process);
    }

    public void UnregisterCriticalProcess(object process)
    {
        _criticalProcesses.Remove(process);
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            _pausedAt = DateTime.UtcNow;
        }
        else if (_pausedAt.HasValue)
        {
            _restartDue |= (DateTime.UtcNow - _pausedAt.Value).TotalSeconds >= RestartAfterPauseSeconds;
            _pausedAt = null;
        }
    }

    private void Update()
    {
        if (_restartDue && _criticalProcesses.Count == 0)
        {
            _restartDue = false;
            Storage.Get(StorageLifecycle.Game).Save();
            Storage.Get(StorageLifecycle.Player).Save();
            Storage.Get(StorageLifecycle.Forever).Save();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
