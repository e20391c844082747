using System;
using CIGEnums;
using Engine.DependencyTree;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix.Tracking;
using UnityEngine;

/// <summary>
/// Builds the game's scene in code, as the scene file would, in the order the Awakes need, and
/// saves the storage when the game is paused or quits.
/// </summary>
public class CIGGameStart : MonoBehaviour
{
    private void Awake()
    {
        // TimingScaleRestore must wake before Timing: Timing reads the stored clock only once.
        new GameObject("TimingScaleRestore").AddComponent<TimingScaleRestore>();
        new GameObject("Timing").AddComponent<Timing>();
        new GameObject("Scheduler").AddComponent<Scheduler>();
        CreateGameState();
    }

    /// <summary>
    /// The state objects wake before the goals tree, whose dependencies read them when it starts.
    /// </summary>
    private static void CreateGameState()
    {
        new GameObject("GameState").AddComponent<CIGGameState>();
        new GameObject("GameStats").AddComponent<CIGGameStats>();

        GameObject tree = new GameObject("DependencyTree");
        tree.SetActive(false);
        tree.AddComponent<DependencyTree>().treeXML = Resources.Load<TextAsset>("DependencyTree");
        tree.SetActive(true);

        GameObject audio = new GameObject("AudioManager");
        AudioSource source = audio.AddComponent<AudioSource>();
        source.clip = new AudioClip { name = "Music" };
        source.loop = true;
        CIGAudioManager audioManager = audio.AddComponent<CIGAudioManager>();
        audioManager.audioClips = Array.ConvertAll(Enum.GetNames(typeof(AudioClipType)), clipName => new AudioClip { name = clipName });
        audioManager.EnableMusic(PlayerPrefs.GetInt(CIGAudioManager.MusicSettingKey, 1) == 1);
        audioManager.EnableSFX(PlayerPrefs.GetInt(CIGAudioManager.SoundEffectsSettingKey, 1) == 1);

        Trackers.Instance.AddKind(GoogleTrackingView.Kind);
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveStorage();
        }
    }

    private void OnApplicationQuit()
    {
        SaveStorage();
    }

    private static void SaveStorage()
    {
        Storage.Get(StorageLifecycle.Game).Save();
        Storage.Get(StorageLifecycle.Player).Save();
        Storage.Get(StorageLifecycle.Forever).Save();
    }
}
