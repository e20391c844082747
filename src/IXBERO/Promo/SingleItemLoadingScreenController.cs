/*
 * Shows a single promoted game in a vertical group. Initialise requests the game list without a
 * loading screen. LoadedGames then picks one game and downloads its icon, and the download
 * callback stores the game in _item. Show displays the item when its icon is ready; otherwise it
 * waits in a coroutine that calls Show again once the icon arrives, so Show may be called before
 * the download ends.
 */
namespace IXBERO.Promo
{
    using System.Collections;
    using LanvoRix;
    using UnityEngine;
    using UnityEngine.UI;

    public class SingleItemLoadingScreenController : MonoBehaviour
    {
        [SerializeField] protected GameObject    root;
        [SerializeField] private   RectTransform rootTransform;
        [SerializeField] private   Text          MoreGamesText;
        [SerializeField] private   MoreGamesIcon anotherGame;
        [SerializeField] private VerticalLayoutGroup thisGroup;
        [SerializeField] protected QuanoTroGames moreGames;
        private QuanoTroGame _item;

        protected void Start()
        {
            Hide();
        }

        public void Initialise(string quanotroGameId, string localizedMoreGamesText)
        {
            var nativeBindings = Singleton<MultiplatformManager>.Instance.NativeBindings;

            moreGames.Initialise(quanotroGameId,
                                 nativeBindings.OpenAppInStore,
                                 nativeBindings.IsAppInstalled,
                                 720);
            moreGames.GetMoreGamesList(force:                                      true,
                                       items =>
                                       {
                                           LoadedGames(items);
                                       }, showLoadingScreen:                       false);
            MoreGamesText.text = localizedMoreGamesText;
        }

        public void Show(TextAnchor? preferredAnchor = null)
        {
            // An item alone is not enough: its icon texture must also be downloaded before
            // anything is displayed.
            if (_item != null && _item.AppIcon != null)
            {
                root.SetActive(true);
                InitAnotherGameIcon(_item);
                if (preferredAnchor.HasValue)
                {
                    thisGroup.childAlignment = preferredAnchor.Value;
                }
                else
                {
                    // The integer overload excludes its upper bound, so the result is 0, 1 or 2,
                    // one for each left-side anchor.
                    switch (Random.Range(0, 3))
                    {
                        case 0:
                            thisGroup.childAlignment = TextAnchor.UpperLeft;
                            break;
                        case 1:
                            thisGroup.childAlignment = TextAnchor.MiddleLeft;
                            break;
                        case 2:
                            thisGroup.childAlignment = TextAnchor.LowerLeft;
                            break;
                    }
                }
            }
            else
            {
                // The anchor is carried into the wait so the later Show uses the same placement.
                StartCoroutine(WaitForIconDownload(preferredAnchor));
            }
        }

        // Grab first App in the list if it's not installed, if so, grab whatever
        private void LoadedGames(QuanoTroGame[] items)
        {
            // Example: for [A installed, B not installed, C not installed], only B's icon is
            // downloaded, and the return skips the fallback.
            foreach (var item in items)
            {
                if (!item.IsInstalled)
                {
                    moreGames.DownloadGameIcon(item, i =>
                                                     {
                                                         _item = i;
                                                     });
                    return;
                }
            }
            // When every game is installed, the first one is shown anyway. An empty list downloads
            // nothing and leaves _item null.
            if (items.Length != 0)
            {
                moreGames.DownloadGameIcon(items[0], i =>
                                                     {
                                                         _item = i;
                                                     });
            }
        }

        private IEnumerator WaitForIconDownload(TextAnchor? preferredAnchor)
        {
            // Checked once per frame; the loop ends only after the download callback has set _item
            // and its AppIcon.
            while (_item == null || _item.AppIcon == null)
            {
                yield return null;
            }
            Show(preferredAnchor);
        }

        private void Hide()
        {
            root.SetActive(false);
        }

        private void InitAnotherGameIcon(QuanoTroGame item)
        {
            anotherGame.Init(item);
        }
    }
}
