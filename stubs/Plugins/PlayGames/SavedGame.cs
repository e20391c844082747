// Stands in for Google Play Games' saved games: each saved game is one file in the folder PLAY_GAMES_PATH names (else "play-games" in the system's temp folder).
using System;
using System.IO;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseUnmerged
    }

    public enum SavedGameRequestStatus
    {
        Success = 1,
        AuthenticationError = -3,
        BadInputError = -4
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    /// <summary>An update of a saved game's description; the game sends none.</summary>
    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    internal class SavedGameMetadata : ISavedGameMetadata
    {
        public bool IsOpen { get; set; }
        public string Filename { get; set; }
    }

    /// <summary>
    /// A saved game is opened (made empty when new), then read or committed; a commit closes it.
    /// </summary>
    internal class FileSavedGameClient : ISavedGameClient
    {
        private readonly PlayGamesPlatform platform;

        internal FileSavedGameClient(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        private static string PathOf(string filename)
        {
            string folder = Environment.GetEnvironmentVariable("PLAY_GAMES_PATH");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "play-games");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename + ".bin");
        }

        /// <summary>
        /// In this stub the callback runs before the method returns, whereas the Play Games client
        /// answers open, read and commit requests asynchronously.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!this.platform.IsAuthenticated())
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (string.IsNullOrEmpty(filename))
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            if (!File.Exists(PathOf(filename))) File.WriteAllBytes(PathOf(filename), new byte[0]);
            callback(SavedGameRequestStatus.Success, new SavedGameMetadata { IsOpen = true, Filename = filename });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (metadata == null || !metadata.IsOpen)
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, File.ReadAllBytes(PathOf(metadata.Filename)));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null)
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
            ((SavedGameMetadata)metadata).IsOpen = false;
            callback(SavedGameRequestStatus.Success, new SavedGameMetadata { IsOpen = false, Filename = metadata.Filename });
        }
    }
}
