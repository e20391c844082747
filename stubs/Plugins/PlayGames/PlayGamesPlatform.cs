// Stands in for Google Play Games' platform: sign-in on the device and its saved games client.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// The device's account signs in at once; saved games need the configuration to enable them.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private readonly PlayGamesClientConfiguration configuration;
        private bool authenticated;

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build())); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform(configuration);
        }

        public ISavedGameClient SavedGame
        {
            get { return this.configuration.SavedGamesEnabled ? new FileSavedGameClient(this) : null; }
        }

        public bool IsAuthenticated()
        {
            return this.authenticated;
        }

        public void Authenticate(Action<bool, string> callback)
        {
            this.authenticated = true;
            callback(true, "Signed in");
        }
    }
}
