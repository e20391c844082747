using System.Collections.Generic;
using System.Globalization;
using IXBERO.Cloud;
using IXBERO.Core;
using IXBERO.Scheduling;
using IXBERO.Storage;
using UnityEngine;

/// <summary>
/// Builds the game's scene in code, as the scene file would, in the order the Awakes need, and
/// saves the storage when the game is paused or quits.
/// </summary>
public class CIGGameStart : MonoBehaviour
{
    public PlayernameController Playernames { get; private set; }
    public FriendsController Friends { get; private set; }
    public MessageController Messages { get; private set; }
    public SSPStorageController SSPStorages { get; private set; }
    public GiftController Gifts { get; private set; }
    public SSPInboxController Inbox { get; private set; }
    public LeaderboardController Leaderboards { get; private set; }

    private void Awake()
    {
        // TimingScaleRestore must wake before Timing: Timing reads the stored clock only once.
        new GameObject("TimingScaleRestore").AddComponent<TimingScaleRestore>();
        new GameObject("Timing").AddComponent<Timing>();
        new GameObject("Scheduler").AddComponent<Scheduler>();
        CreateCloud();
    }

    /// <summary>
    /// The cloud controllers, with the game id, build version and leaderboard set-up of
    /// Resources/CloudSettings; the leaderboards use the device's country.
    /// </summary>
    private void CreateCloud()
    {
        bool success = false;
        var settings = (Dictionary<string, object>)Json.Decode(Resources.Load<TextAsset>("CloudSettings").text, ref success);
        string gameId = settings.GetString("gameId", "");
        int buildVersion = settings.GetInt("buildVersion", 0);

        Playernames = new PlayernameController(gameId, buildVersion, SystemInfo.deviceUniqueIdentifier);
        Friends = new FriendsController(Playernames, Storage.Get(StorageLifecycle.Forever).GetDictionary("friendsController"));
        Messages = new MessageController(Playernames, gameId, buildVersion);
        SSPStorages = new SSPStorageController(Messages, Playernames, Storage.Get(StorageLifecycle.Player).GetDictionary("sspStorageController"));
        Gifts = new GiftController(SSPStorages, Messages, Playernames, Storage.Get(StorageLifecycle.Forever).GetDictionary("giftController"));
        Inbox = new SSPInboxController(Friends, Gifts);
        Leaderboards = new LeaderboardController(Playernames, settings.GetString("leaderboardName", ""), RegionInfo.CurrentRegion.TwoLetterISORegionName,
            settings.GetInt("leaderboardTopSize", 0), settings.GetInt("leaderboardSyncSeconds", 0), gameId, buildVersion);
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
