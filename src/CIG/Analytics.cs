namespace CIG
{
    /// <summary>
    /// The game's direct analytics calls, for screens that have no GoogleTrackingName.
    /// </summary>
    public static class Analytics
    {
        public static void ScreenView(string screenName)
        {
            GoogleAnalytics.LogScreen(screenName);
        }
    }
}
