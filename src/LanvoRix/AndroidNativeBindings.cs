using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The native bindings on Android: the store pages and installed apps go to the device; the
    /// form factor and density follow from the screen.
    /// </summary>
    public class AndroidNativeBindings : INativeBindings
    {
        private const string StorePageUrl = "market://details?id=";
        private const float TabletMinimumDiagonalInches = 7f;

        /// <summary>
        /// The device shows no rating dialog of its own: this opens the app's store page, where
        /// the rating is given.
        /// </summary>
        public void RateThisApp(string appID, string title, string message)
        {
            OpenAppInStore(appID);
        }

        public void OpenAppInStore(string appID)
        {
            NativeDevice.OpenStorePage(StorePageUrl + appID);
        }

        public bool IsAppInstalled(string appID)
        {
            return NativeDevice.IsAppInstalled(appID);
        }

        public DeviceFormFactor DeviceFormFactor
        {
            get
            {
                float diagonalInches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
                return diagonalInches >= TabletMinimumDiagonalInches ? DeviceFormFactor.Tablet : DeviceFormFactor.Phone;
            }
        }

        public float Density
        {
            get { return Screen.dpi / 160f; }
        }
    }
}
