using AdNetwork;
using IXBERO.Scheduling;
using IXBERO.Storage;
using LanvoRix.Ads;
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
        CreateAds();
    }

    /// <summary>
    /// The ad network's provider is given to each ad manager whose kind of ad has not crashed the
    /// game before.
    /// </summary>
    private void CreateAds()
    {
        new GameObject("CrashWatcher").AddComponent<CrashWatcher>();
        new GameObject("SessionRestarter").AddComponent<CIGSessionRestarter>();
        AdNetworkProvider provider = new AdNetworkProvider(new AdClient());
        CrashWatchingVideoManager videos = new GameObject("VideoManager").AddComponent<CrashWatchingVideoManager>();
        if (CrashWatchingVideoManager.IsEnabled(typeof(AdNetworkProvider)))
        {
            videos.AddProvider(provider);
        }
        CrashWatchingOfferwallManager offerwall = new GameObject("OfferwallManager").AddComponent<CrashWatchingOfferwallManager>();
        if (CrashWatchingOfferwallManager.IsEnabled(typeof(AdNetworkProvider)))
        {
            offerwall.AddProvider(provider);
        }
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
