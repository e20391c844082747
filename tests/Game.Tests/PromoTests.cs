/*
 * Checks the cross-promotion screens against the cloud server provided by CloudServerFixture: the
 * game grid and single icon on the loading screen, the promo popup that opens on a timer, and the
 * other-games popup. The constructor resets the fake device before each test and marks one game as
 * installed, so the greyed icons and the lists of opened store pages are the same every time.
 */
using System;
using System.Linq;
using IXBERO.Promo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PromoTests : GameTest, IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public PromoTests()
        {
            NativeDevice.InstalledApps.Clear();
            NativeDevice.OpenedStorePages.Clear();
            NativeDevice.InstalledApps.Add("com.quanotro.harbourtown");
        }

        [Fact]
        public void TheLoadingScreensShowTheOtherGamesWithTheInstalledOnesGreyed()
        {
            Start();
            Transform grid = GameObject.Find("LoadingScreen/Root/ScrollView/Grid").transform;
            // Waits, within the limit of 10, until the grid holds all three games and the
            // single-icon area exists, because both fill in from server data.
            RunUntil(() => grid.childCount == 3 && GameObject.Find("LoadingScreen/SingleItemRoot") != null, 10);

            MoreGamesIcon[] icons = grid.GetComponentsInChildren<MoreGamesIcon>();
            Assert.Equal(new[] { "Harbour Town", "Farm Valley", "Sky Racer" }, icons.Select(i => i.name));
            // Only the installed game is drawn grey; the others keep their normal colour.
            Assert.Equal(new[] { Color.gray, Color.white, Color.white }, icons.Select(i => i.GetComponent<RawImage>().color));
            Assert.Equal(new[] { "InstalledBadge", "NotInstalledBadge" }, icons.Take(2).Select(i => i.GetComponentInChildren<Image>().sprite.name));
            Assert.Equal(128, icons[2].GetComponent<RawImage>().texture.width);
            MoreGamesIcon single = GameObject.Find("LoadingScreen/SingleItemRoot").GetComponentInChildren<MoreGamesIcon>();
            Assert.Equal(Color.white, single.GetComponent<RawImage>().color);
            Assert.Equal("More games", GameObject.Find("LoadingScreen/SingleItemRoot/MoreGamesText").GetComponent<Text>().text);

            // Clicking a game that is not installed opens its store page.
            icons[1].OnIconClicked();
            Assert.Equal(new[] { "market://details?id=com.quanotro.farmvalley" }, NativeDevice.OpenedStorePages);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ThePromoPopupOpensWhenDueAndNotAgainForTwoDays()
        {
            Start();
            PromoPopupState promo = Get<PromoPopupState>();
            EngineLoop.RunFrame();
            Get<DailyRewardPopupState>().ClosePopup();
            // The promo only opens after the daily reward popup has been closed.
            RunUntil(() => !promo.Closed, 10);

            Assert.Equal(640, promo.GetComponentInChildren<UITexture>().mainTexture.width);
            promo.View.gameObject.SendMessage("OnPromoClicked");
            Assert.Equal(new[] { "market://details?id=com.quanotro.farmvalley" }, NativeDevice.OpenedStorePages);
            promo.View.gameObject.SendMessage("OnBlackOverlayClicked");
            // Runs 400 frames so the popup has time to finish closing.
            EngineLoop.RunFrames(400);
            Assert.True(promo.Closed);

            long shown = long.Parse(PlayerPrefs.GetString("QuanoTroGames.LastPromoPopup2"));
            // The last showing is saved as UTC ticks in a string and must lie within the last
            // minute.
            Assert.InRange(DateTime.UtcNow.Ticks - shown, 0, TimeSpan.TicksPerMinute);
            // Moving the saved time two days back makes the promo due again, so it must reopen.
            PlayerPrefs.SetString("QuanoTroGames.LastPromoPopup2", (shown - TimeSpan.FromDays(2).Ticks).ToString());
            RunUntil(() => !promo.Closed, 10);
        }

        [Fact]
        public void TheOtherGamesPopupListsTheGamesAndOpensTheirStorePages()
        {
            Start();
            EngineLoop.RunFrame();
            Get<DailyRewardPopupState>().ClosePopup();
            OtherGamesPopupState otherGames = null;
            PopupManager.Instance.RequestFirstPopup<OtherGamesPopupState>(s => otherGames = (OtherGamesPopupState)s);
            OtherGameItem[] items = null;
            RunUntil(() => (items = otherGames.GetComponentsInChildren<OtherGameItem>()).Length == 3, 10);

            Assert.Equal(new[] { "Harbour Town", "Farm Valley", "Sky Racer" }, items.Select(i => i.GetComponentInChildren<UILabel>().text));
            // The frame rate is raised to 60 while this popup is open and set back to 30 once it
            // closes.
            Assert.Equal(60, Application.targetFrameRate);
            items[2].SendMessage("OnDownloadButtonClick");
            Assert.Equal(new[] { "market://details?id=com.quanotro.skyracer" }, NativeDevice.OpenedStorePages);
            otherGames.ClosePopup();
            Assert.Equal(30, Application.targetFrameRate);
        }
    }
}
