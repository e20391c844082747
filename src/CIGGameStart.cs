using IXBERO.Scheduling;
using IXBERO.Storage;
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
