namespace IXBERO.Promo
{
    using System;
    using UnityEngine;

    /// <summary>
    /// One game of the list: its fields come from the list's JSON, its pictures are downloaded on
    /// request, and the store and install questions go to the native bindings QuanoTroGames was
    /// given.
    /// </summary>
    [Serializable]
    public class QuanoTroGame
    {
        public string id;
        public string name;
        public string appId;
        public string iconUrl;
        public string promoImageUrl;

        internal Action<string> openInStore;
        internal Func<string, bool> isInstalled;

        public string DisplayName
        {
            get { return name; }
        }

        public Texture2D AppIcon { get; internal set; }

        public Texture2D PromoImage { get; internal set; }

        public bool IsInstalled
        {
            get { return isInstalled(appId); }
        }

        public void OpenInAppStore()
        {
            openInStore(appId);
        }
    }
}
