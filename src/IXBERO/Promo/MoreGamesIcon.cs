/*
 * Displays one game's icon with an install-state tint and badge, and opens that game's store page
 * when clicked.
 */
namespace IXBERO.Promo
{
    using UnityEngine;
    using UnityEngine.UI;

    // Component of a game icon in controller
    public class MoreGamesIcon: MonoBehaviour
    {
        [SerializeField]
        private RawImage icon;

        [SerializeField]
        private Image badge;

        [SerializeField]
        private Sprite NotInstalledBadge;

        [SerializeField]
        private Sprite InstalledBadge;

        /// <summary>
        /// Kept from Init for OnIconClicked, so a click before Init finds it null.
        /// </summary>
        private QuanoTroGame item;

        public void Init(QuanoTroGame item)
        {
            this.item = item;
            icon.texture = item.AppIcon;

            if (item.IsInstalled)  // Installed = greyed out & check mark
            {
                icon.color = Color.gray;
            }
            else  // !Installed = full color & download button
            {
                icon.color = Color.white;
            }
            // The badge is chosen by the same IsInstalled flag as the tint, so the colour and the
            // badge always agree.
            badge.sprite = item.IsInstalled ? InstalledBadge : NotInstalledBadge;
        }
        public void OnIconClicked()
        {
            item.OpenInAppStore();
        }
    }
}
