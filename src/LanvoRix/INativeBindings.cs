namespace LanvoRix
{
    /// <summary>
    /// What the game asks of the device it runs on.
    /// </summary>
    public interface INativeBindings
    {
        void RateThisApp(string appID, string title, string message);
        void OpenAppInStore(string appID);
        bool IsAppInstalled(string appID);
        DeviceFormFactor DeviceFormFactor { get; }
        /// <summary>
        /// Screen pixels per density-independent pixel (1 at 160 dpi).
        /// </summary>
        float Density { get; }
    }
}
