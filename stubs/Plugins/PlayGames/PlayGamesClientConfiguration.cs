// Stands in for Google Play Games' client configuration and the data source choice of its saved games.
namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public bool SavedGamesEnabled { get; private set; }

        public class Builder
        {
            private bool savedGames;

            public Builder EnableSavedGames()
            {
                this.savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { SavedGamesEnabled = this.savedGames };
            }
        }
    }

    public enum DataSource
    {
        ReadNetworkOnly
    }
}
