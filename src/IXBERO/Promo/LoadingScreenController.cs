/*
 * Shows a grid of other games fetched through QuanoTroGames. Start hides the root, and Initialise
 * requests the list. The list callback passes the items to Show, which opens the root and builds
 * one MoreGamesIcon per game, or keeps the screen hidden when the list is empty. Show and
 * CreateMoreGameItem are virtual, so subclasses can change how items are laid out.
 */
namespace IXBERO.Promo
{
    using LanvoRix;
    using UnityEngine;
    using UnityEngine.UI;

    public class LoadingScreenController : MonoBehaviour
    {
        [SerializeField] protected GameObject         root;
        [SerializeField] private   GridLayoutGroup    grid;
        [SerializeField] private   ScrollRect         scrollView;
        [SerializeField] protected GameObject         otherGamePrefab;
        [SerializeField] protected QuanoTroGames      moreGames;

        protected void Start()
        {
            Hide();
        }

        // Call initializer with the QuanoTro game ID and a delegate for opening in the native app store
        public void Initialise(string quanotroGameId)
        {
            // The store opener and installed check come from the platform bindings and are handed
            // to moreGames before the list is requested.
            var nativeBindings = Singleton<MultiplatformManager>.Instance.NativeBindings;

            moreGames.Initialise(quanotroGameId,
                                 nativeBindings.OpenAppInStore,
                                 nativeBindings.IsAppInstalled,
                                 720);
            moreGames.GetMoreGamesList(force:                                      true,
                                       items =>
                                       {
                                           Show(items);
                                       }, showLoadingScreen:                       true);
        }

        protected virtual void Show(QuanoTroGame[] items)
        {
            if (items.Length != 0)
            {
                root.SetActive(true);
                foreach (var item in items)
                {
                    CreateMoreGameItem(item);
                }
                // A normalized value of 1 scrolls to the top, so the first games are in view.
                scrollView.verticalNormalizedPosition = 1;
            }
            else
            {
                Hide();
            }
        }

        protected void Hide()
        {
            root.SetActive(false);
        }

        protected virtual void CreateMoreGameItem(QuanoTroGame item)
        {
            var go = Instantiate(otherGamePrefab);
            go.transform.SetParent(grid.transform);
            // Parenting keeps the world transform by default, which can leave a scale other than
            // one under the grid. Resetting it lets the grid size the icon.
            go.transform.localScale = Vector3.one;
            go.name = item.DisplayName;
            // The prefab must carry a MoreGamesIcon; otherwise icon is null and Init throws.
            var icon = go.GetComponent<MoreGamesIcon>();
            icon.Init(item);
        }
    }
}
