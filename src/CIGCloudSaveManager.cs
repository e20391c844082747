using System;
using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The cloud saving flow: at start it signs in, loads the cloud save and compares it with the
/// local game; when they differ the player chooses one in the conflict popup. The game is saved
/// to the cloud on pause once the two agree. The save is the game's storage, with this flow's
/// record of the save under CloudSave.
/// </summary>
public class CIGCloudSaveManager : MonoBehaviour
{
    private const string RecordKey = "CloudSave";
    private const string LevelKey = "Level";

    public ICloudStorage CloudStorage;

    private LocalGameState _local;
    private bool _inStep;

    private Dictionary<string, object> Record
    {
        get { return Storage.Get(StorageLifecycle.Game).GetDictionary(RecordKey); }
    }

    private void Start()
    {
        Dictionary<string, object> install = Storage.Get(StorageLifecycle.Forever).GetDictionary(RecordKey);
        bool isNewInstall = !install.ContainsKey("InstallGuid");
        if (isNewInstall)
        {
            install["InstallGuid"] = Guid.NewGuid().ToString();
        }
        object saveStateGuid;
        Record.TryGetValue("SaveStateGuid", out saveStateGuid);
        _local = new LocalGameState(new Version(Application.version), (string)saveStateGuid, (string)install["InstallGuid"], isNewInstall);

        CloudStorage.Authenticate(success =>
        {
            if (success)
            {
                CloudStorage.LoadFromCloud(OnCloudLoaded);
            }
        });
    }

    private void OnCloudLoaded(byte[] data)
    {
        CloudGameState cloud = ReadCloudSave(data);
        if (cloud == null)
        {
            SaveToCloud();
        }
        else if (cloud.SaveStateGuid == _local.LocalSaveStateGuid)
        {
            _inStep = true;
        }
        else
        {
            PopupManager.Instance.RequestFirstPopup<CloudSaveConflictPopupState>(state =>
                ((CloudSaveConflictPopupState)state).UpdateInfo(() => UseCloudSave(cloud), SaveToCloud, CurrentLevel(), cloud.PlayerLevel));
        }
    }

    /// <summary>
    /// Null for an empty slot or bytes that hold no game saved by this flow.
    /// </summary>
    private static CloudGameState ReadCloudSave(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return null;
        }
        try
        {
            Dictionary<string, object> game = Storage.FromBytes(data);
            Dictionary<string, object> record = (Dictionary<string, object>)game[RecordKey];
            return new CloudGameState(game, (string)record["SaveGuid"], (string)record["SaveStateGuid"], (string)record["InstallGuid"], (int)record["PlayerLevel"], new Version((string)record["GameVersion"]));
        }
        catch (Exception e)
        {
            Debug.LogWarning("The cloud save cannot be read: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// The local game goes: the cloud save becomes the game's storage and the scene loads anew
    /// from it.
    /// </summary>
    private void UseCloudSave(CloudGameState cloud)
    {
        Storage.Get(StorageLifecycle.Game).Replace(cloud.SaveGame);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    private void SaveToCloud()
    {
        Dictionary<string, object> record = Record;
        if (!record.ContainsKey("SaveGuid"))
        {
            record["SaveGuid"] = Guid.NewGuid().ToString();
        }
        record["SaveStateGuid"] = Guid.NewGuid().ToString();
        record["InstallGuid"] = _local.InstallGuid;
        record["PlayerLevel"] = CurrentLevel();
        record["GameVersion"] = _local.LocalGameVersion.ToString();
        Storage storage = Storage.Get(StorageLifecycle.Game);
        storage.Save();
        CloudStorage.SaveToCloud(storage.ToBytes());
        _inStep = true;
    }

    private static int CurrentLevel()
    {
        return CIGGameState.Instance.GetValue<int>(LevelKey, 1);
    }

    /// <summary>
    /// Not before the cloud save was compared: an upload then could overwrite the save the player
    /// has yet to choose.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused && _inStep && CloudStorage.Authenticated)
        {
            SaveToCloud();
        }
    }
}
