/*
 * Initialise must run before any list is fetched, since it supplies the game id to leave out, the
 * store and install callbacks, and how long a list stays fresh. Each public method starts a
 * coroutine on this component and reports back through its callback. GetList reuses the cached
 * list until it is stale, and otherwise fetches, filters and caches a new one. Download stores a
 * texture only on success but always calls its done action.
 */
namespace IXBERO.Promo
{
    using System;
    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// The list of the maker's other games, fetched from the promotion service and kept for a
    /// while, with their pictures downloaded on request.
    /// </summary>
    public class QuanoTroGames : MonoBehaviour
    {
        private const string GamesUrl = "https://promo.quanotro.example/games";

        private string _gameId;
        private Action<string> _openInStore;
        private Func<string, bool> _isInstalled;
        private float _keepListSeconds;
        private QuanoTroGame[] _games;
        private float _fetchedAt;

        public void Initialise(string quanotroGameId, Action<string> openInStore, Func<string, bool> isInstalled, int keepListMinutes)
        {
            _gameId = quanotroGameId;
            _openInStore = openInStore;
            _isInstalled = isInstalled;
            // With keepListMinutes 10 this gives 600 seconds; a list fetched at 100 s of real time
            // is kept through 700 s and refetched from 701 s on.
            _keepListSeconds = keepListMinutes * 60f;
        }

        /// <summary>
        /// Hands over the other games (this one left out), or an empty list when the service cannot
        /// be reached. Force fetches the list even while the kept one is fresh. The loading screen
        /// shows every game's icon, so with showLoadingScreen the icons are downloaded first.
        /// </summary>
        public void GetMoreGamesList(bool force, Action<QuanoTroGame[]> callback, bool showLoadingScreen)
        {
            // Failed downloads are only logged, so the callback can still be handed games whose
            // AppIcon is null.
            StartCoroutine(GetList(force, callback, showLoadingScreen));
        }

        public void DownloadGameIcon(QuanoTroGame game, Action<QuanoTroGame> callback)
        {
            // The callback runs even when the download fails, and AppIcon then keeps its earlier
            // value.
            StartCoroutine(Download(game.iconUrl, texture => game.AppIcon = texture, () => callback(game)));
        }

        public void DownloadPromoImage(QuanoTroGame game, Action<QuanoTroGame> callback)
        {
            StartCoroutine(Download(game.promoImageUrl, texture => game.PromoImage = texture, () => callback(game)));
        }

        private IEnumerator GetList(bool force, Action<QuanoTroGame[]> callback, bool withIcons)
        {
            // The time is compared with realtimeSinceStartup, so pausing or scaling game time does
            // not delay a refetch.
            if (force || _games == null || Time.realtimeSinceStartup - _fetchedAt > _keepListSeconds)
            {
                UnityWebRequest request = UnityWebRequest.Get(GamesUrl);
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    Debug.LogWarning("The games list could not be fetched: " + request.error);
                    // A failed refresh hands back the list kept earlier, even if it is stale, and
                    // keeps its fetch time, so the next call tries again.
                    callback(_games ?? new QuanoTroGame[0]);
                    yield break;
                }
                // The game whose id matches the one given to Initialise is left out.
                QuanoTroGame[] games = JsonHelper.getJsonArray<QuanoTroGame>(request.downloadHandler.text).Where(g => g.id != _gameId).ToArray();
                foreach (QuanoTroGame game in games)
                {
                    game.openInStore = _openInStore;
                    game.isInstalled = _isInstalled;
                }
                _games = games;
                _fetchedAt = Time.realtimeSinceStartup;
            }
            // This keeps hold of the list that the icons are downloaded for, even if another call
            // replaces _games while the downloads run.
            QuanoTroGame[] list = _games;
            if (withIcons)
            {
                // Only icons still missing are requested, one after another. A failed icon stays
                // null and is tried again on the next call with icons.
                foreach (QuanoTroGame game in list.Where(g => g.AppIcon == null))
                {
                    yield return Download(game.iconUrl, texture => game.AppIcon = texture, null);
                }
            }
            callback(list);
        }

        private IEnumerator Download(string url, Action<Texture2D> store, Action done)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogWarning("Could not download " + url + ": " + request.error);
            }
            else
            {
                store(DownloadHandlerTexture.GetContent(request));
            }
            if (done != null)
            {
                done();
            }
        }
    }
}
