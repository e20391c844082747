/*
 * Wraps Google Play Games saved games behind ICloudStorage, using a single cloud slot named by
 * CloudSaveName. Initialize configures the platform once with saved games enabled, and
 * Authenticate calls it first while _isAuthenticating blocks overlapping sign-ins. Loading and
 * saving both open the slot from the network with automatic conflict resolution and then chain
 * callbacks. A load reads the slot's bytes and passes them to the caller, or passes null if either
 * step fails. A save commits the bytes with an empty metadata update and only logs failures,
 * because SaveToCloud takes no callback.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

/// <summary>
/// A cloud storage implementation using Google Play Games Cloud Saving functionality.
/// </summary>
public class GooglePlayGamesCloudStorage : ICloudStorage
{
    #region Fields and Properties

    private const string LogPrefix = "[GPGS Cloud Save]";
    private const string CloudSaveName = "CloudSave";
    private bool _isInitialized;
    private bool _isAuthenticating;

    /// <summary>
    /// Returns false before Initialize has run, so the platform is not asked about sign-in state
    /// until it has been configured.
    /// </summary>
    public bool Authenticated => _isInitialized && PlayGamesPlatform.Instance.IsAuthenticated();

    #endregion Fields and Properties

    #region Main Functionality

    public void Initialize()
    {
        // Repeated calls return early, so InitializeInstance runs at most once per object.
        if (_isInitialized)
        {
            return;
        }

        var config = new PlayGamesClientConfiguration.Builder()
                    .EnableSavedGames()
                    .Build();
        PlayGamesPlatform.InitializeInstance(config);
        _isInitialized = true;
    }

    /// <summary>
    /// Authenticate with Google Play Games.
    /// </summary>
    public void Authenticate(Action<bool> onCompleted)
    {
        // False is returned both when already signed in and when a sign-in is still pending, so
        // false does not always mean failure; a pending call still reports its own result later.
        if (Authenticated || _isAuthenticating)
        {
            onCompleted.Invoke(false);
            return;
        }

        Initialize();

        // The flag is set before the platform call and cleared inside its callback, so any
        // Authenticate made in that window is rejected.
        _isAuthenticating = true;
        PlayGamesPlatform.Instance.Authenticate(
            (success, message) =>
            {
                _isAuthenticating = false;

                if (!success)
                {
                    UnityEngine.Debug.LogWarningFormat("{0} Authentication failed: {1}", LogPrefix, message);
                }

                onCompleted.Invoke(success);
            });
    }

    public void LoadFromCloud(Action<byte[]> onCompleted)
    {
        // ReadNetworkOnly makes the open go to the service rather than a cached copy, and any
        // conflict is settled with the UseUnmerged strategy.
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
            CloudSaveName,
            DataSource.ReadNetworkOnly,
            ConflictResolutionStrategy.UseUnmerged,
            (status, metadata) =>
            {
                OnCloudSaveDataLoadedForLoading(onCompleted, status, metadata);
            }
        );
    }

    public void SaveToCloud(byte[] data)
    {
        // The slot is opened exactly as for loading, and the bytes are captured by the lambda
        // until the commit.
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(CloudSaveName, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseUnmerged,
            (status, metadata) =>
            {
                OnCloudSaveDataLoadedForSaving(data, status, metadata);
            });
    }

    private void CommitCloudSaveUpdate(ISavedGameMetadata metadata, byte[] data)
    {
        // The builder has no fields set, so only the data changes in the commit.
        SavedGameMetadataUpdate metadataUpdate = new SavedGameMetadataUpdate.Builder().Build();

        PlayGamesPlatform.Instance.SavedGame.CommitUpdate(metadata, metadataUpdate, data, OnCloudSaveDataSaved);
    }

    #endregion

    #region Cloud Data Handling

    private void OnCloudSaveDataLoadedForLoading(Action<byte[]> onComplete, SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(metadata,
                (newStatus, data) =>
                {
                    OnCloudSaveDataReadForLoading(onComplete, newStatus, data);
                });
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat("{0} Loading was unsuccessful: {1}", LogPrefix, status.ToString());
            // Null is the caller's only failure signal, both here and after a failed read.
            onComplete.Invoke(null);
        }
    }

    private void OnCloudSaveDataReadForLoading(Action<byte[]> onComplete, SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            onComplete.Invoke(data);
        }
        else
        {
            UnityEngine.Debug.LogWarningFormat("{0} Loading was unsuccessful: {1}", LogPrefix, status);
            onComplete.Invoke(null);
        }
    }

    private void OnCloudSaveDataLoadedForSaving(byte[] data, SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            CommitCloudSaveUpdate(metadata, data);
        }
        else
        {
            // The save stops here with only a log entry, and no error reaches the caller.
            UnityEngine.Debug.LogWarningFormat("{0} Reading data was unsuccessful: {1}", LogPrefix, status);
        }
    }

    private void OnCloudSaveDataSaved(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        // A successful commit needs no further action.
        if (status != SavedGameRequestStatus.Success)
        {
            UnityEngine.Debug.LogWarningFormat("{0} Saving data was unsuccesful: {1}", LogPrefix, status.ToString());
        }
    }

    #endregion
}
