/*
 * Drives the game's popups through the GameTest helpers and checks what each one shows, what it
 * changes in the game, and what survives a Restart. Most tests start the game, open or fetch a
 * popup with Open or Get, press its handlers by name with Tap, and end by asserting that nothing
 * was logged to Errors. The private helpers prepare an island with its self-opening popups closed,
 * place buildings, and turn list labels or recorded Android calls into short strings that can be
 * compared. Android call counts are taken before an action so that only the calls the action added
 * are compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CIG;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using LanvoRix;
using PCIS;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PopupTests : GameTest
    {
        /// <summary>A recorded Android call without its class: "method(arguments)".</summary>
        private static string Method(string call)
        {
            // Searches backwards for the last '.' that comes before the first '(', so dots inside
            // the arguments are ignored; "x.y.Notifier.cancelAllNotifications()" becomes
            // "cancelAllNotifications()". With no '.' before the '(', LastIndexOf gives -1 and the
            // whole call is kept.
            return call.Substring(call.LastIndexOf('.', call.IndexOf('(')) + 1);
        }

        [Fact]
        public void PopupsOpenOneAtATimeInTurn()
        {
            Start();
            PopupManager manager = PopupManager.Instance;

            ShopPopupState shop = Open<ShopPopupState>();
            Assert.True(shop.View.gameObject.activeSelf);
            // While the shop is open, other requests return null instead of opening; they are held
            // and open later, once the popup in front closes.
            Assert.Null(Open<SettingsPopupState>());
            Assert.Null(Open<ReceiveRewardPopupState>());
            Tap(shop, "OnBlackOverlayClicked");
            Assert.True(shop.Closed);
            Assert.False(shop.View.gameObject.activeSelf);
            // The reward popup was requested after the settings popup, yet it is the one open once
            // the shop closes, so held popups do not simply open in request order.
            ReceiveRewardPopupState reward = Get<ReceiveRewardPopupState>();
            Assert.False(reward.Closed);
            Tap(reward, "OnBlackOverlayClicked");
            // The reward popup ignores taps on the dark overlay and can only be closed some other
            // way.
            Assert.False(reward.Closed);

            // SwitchState closes the popup in front and opens the shop straight away, without
            // waiting in line.
            ShopPopupState switched = manager.SwitchState<ShopPopupState>();
            Assert.True(reward.Closed && !switched.Closed);
            switched.ClosePopup();
            SettingsPopupState settings = Get<SettingsPopupState>();
            Assert.False(settings.Closed);
            settings.ClosePopup();
            Assert.False(manager.PopupIsOpen());

            // While PopupsMayOpen is false, Open returns null and nothing appears.
            manager.PopupsMayOpen = false;
            Assert.Null(Open<ShopPopupState>());
            Assert.False(manager.PopupIsOpen());
            manager.PopupsMayOpen = true;
            // Once popups may open again, the shop request refused above is expected to be open.
            Assert.False(shop.Closed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ShopTracksItsMenuShowsTheSaleAndOpensEachCategory()
        {
            Start();
            // Clears the recorded screens so that the list checked at the end holds only this
            // test's views.
            GoogleAnalytics.ScreensLogged.Clear();
            ShopPopupState shop = Open<ShopPopupState>();
            // No sale is running yet, so the sale badge on the shop menu stays hidden.
            Assert.False(((ShopPopupView)shop.View).SaleIcon.enabled);
            shop.ClosePopup();
            // An end time one minute ahead of game time makes the current sale active for every
            // shop opened below.
            CIGSaleManager.Instance.CurrentSale.EndTime = Timing.time + 60;

            // The handlers are in the same order as the ShopType values, so handler i must open
            // category (ShopType)i, as checked below.
            string[] handlers = { "OnCurrenciesClicked", "OnResidentialClicked", "OnCommercialClicked", "OnCommunityClicked", "OnDecorationsClicked", "OnCraneClicked" };
            ShopItemsPopupState items = Get<ShopItemsPopupState>();
            for (int i = 0; i < handlers.Length; i++)
            {
                shop = Open<ShopPopupState>();
                Assert.True(((ShopPopupView)shop.View).SaleIcon.enabled);
                Tap(shop, handlers[i]);
                Assert.True(shop.Closed && !items.Closed);
                Assert.Equal((ShopType)i, items.ShopType);
                items.ClosePopup();
            }

            // Counts the filled items of the last category shown, the crane shop, where exactly
            // two are expected.
            Assert.Equal(2, items.GetComponentInChildren<ShopItems>(true).Items.Count(item => item != null));
            // The first "ShopMenu" comes from the shop opened before the sale; after that, each
            // category adds the shop menu followed by its own menu name.
            Assert.Equal(new[] { "ShopMenu", "ShopMenu", "CurrencyMenu", "ShopMenu", "ResidentialMenu", "ShopMenu", "CommercialMenu",
                "ShopMenu", "CommunityMenu", "ShopMenu", "DecorationsMenu", "ShopMenu", "CraneMenu" }, GoogleAnalytics.ScreensLogged);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SettingsToggleWhatTheyNameKeepItAndOpenThePages()
        {
            Start();
            SettingsPopupState settings = Open<SettingsPopupState>();
            SettingsPopupView view = (SettingsPopupView)settings.View;
            Assert.Equal("English", view.LanguageButton.GetComponentInChildren<UILabel>().text);
            Assert.Equal("flag_english", view.LanguageIcon.spriteName);
            Assert.True(view.MusicButton.GetComponent<UIToggleImages>().onImage.enabled);
            AudioSource music = CIGAudioManager.Instance.GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            // Calls made to the Android side during startup are counted here so that only the
            // calls made by the taps below are counted.
            int calls = AndroidJavaClass.Calls.Count;

            Tap(settings, "OnMusicClicked");
            Tap(settings, "OnEffectsClicked");
            Tap(settings, "OnNotificationsClicked");
            // The language button moves to the next language; starting from English, that is
            // Dutch.
            Tap(settings, "OnLanguageClicked");
            Assert.False(music.isPlaying);
            Assert.True(view.MusicButton.GetComponent<UIToggleImages>().offImage.enabled);
            Assert.False(view.NotificationsButton.GetComponent<UIToggleImages>().onImage.enabled);
            // Turning notifications off cancels every scheduled notification on the Android side.
            Assert.Equal("cancelAllNotifications()", Method(AndroidJavaClass.Calls.Last()));
            Assert.Equal("Nederlands", view.LanguageButton.GetComponentInChildren<UILabel>().text);
            Assert.Equal("flag_dutch", view.LanguageIcon.spriteName);
            Tap(settings, "OnNotificationsClicked");
            Assert.Equal("registerForNotifications()", Method(AndroidJavaClass.Calls.Last()));
            // Exactly two Android calls are expected: the cancel, then the registration when
            // notifications were turned back on.
            Assert.Equal(2, AndroidJavaClass.Calls.Count - calls);

            // After the restart, music and effects are still off and the language is still Dutch,
            // so all three settings are saved.
            Restart();
            settings = Open<SettingsPopupState>();
            view = (SettingsPopupView)settings.View;
            Assert.False(CIGAudioManager.Instance.GetComponent<AudioSource>().isPlaying);
            Assert.True(view.EffectsButton.GetComponent<UIToggleImages>().offImage.enabled);
            Assert.Equal("Niveau", Localization.Get("level"));
            Assert.Equal(new[] { "https://www.obnevex.net/terms-of-service/", "https://www.obnevex.net/privacy-policy/" },
                UrlsOpenedBy(() => { Tap(settings, "OnTermsClicked"); Tap(settings, "OnPrivacyClicked"); }));
            Tap(settings, "OnDownloadClicked");
            Assert.Equal("market://details?id=com.quanotro.thisgame", NativeDevice.OpenedStorePages.Last());
            // Pressing the language button again returns to English.
            Tap(settings, "OnLanguageClicked");
            Assert.Equal("English", view.LanguageButton.GetComponentInChildren<UILabel>().text);
            Tap(settings, "OnOtherGamesClicked");
            // Opening the other-games popup closes the settings popup first.
            Assert.True(settings.Closed && !Get<OtherGamesPopupState>().Closed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void NewGameStartsTheStartingIslandAtOnceAndKeepsTheSettings()
        {
            Start();
            // Two frames let the island load and the daily reward open by itself.
            EngineLoop.RunFrames(2);
            Tap(Get<DailyRewardPopupState>(), "OnCollectClicked");
            Get<ReceiveRewardPopupState>().ClosePopup();
            GameObject park = SingletonMonobehaviour<GameObjectManager>.Instance.GetPrefabWithName("park");
            // The park at (16,16) and the music setting changed below should show which things New
            // Game wipes and which it keeps.
            Assert.True(IsometricIsland.Current.builder.BuildAt(park, new GridIndex(16, 16), false, true));
            SettingsPopupState settings = Open<SettingsPopupState>();
            Tap(settings, "OnMusicClicked");
            Tap(settings, "OnNewGameClicked");
            EngineLoop.RunFrames(2);
            // Runs twice: the first pass checks the game right after New Game, the second checks
            // it again after a restart, so the reset must also have been saved.
            for (int start = 0; start < 2; start++)
            {
                Assert.Null(IsometricIsland.Current.grid[16, 16].Tile);
                Assert.Equal("house", IsometricIsland.Current.grid[5, 4].Tile.name);
                // Cash is back to 0 even though the daily reward was collected before New Game.
                Assert.Equal(0m, Balance("Cash"));
                Assert.False(Get<DailyRewardPopupState>().Closed);
                Assert.False(CIGAudioManager.Instance.GetComponent<AudioSource>().isPlaying);
                Restart();
                EngineLoop.RunFrames(2);
            }
        }

        [Fact]
        public void DailyRewardShowsTheStreakAndCollectShowsWhatWasReceived()
        {
            Start();
            EngineLoop.RunFrame();
            DailyRewardPopupState daily = Get<DailyRewardPopupState>();
            DailyRewardPopupView view = (DailyRewardPopupView)daily.View;
            Assert.False(daily.Closed);
            // One label per streak day, shown in streak order.
            Assert.Equal(new[] { "100", "200", "300", "500", "5" }, view.DayLabels.Select(l => l.text));
            // On the first run, the first day is marked as today and the next day as coming.
            Assert.Equal(new[] { "day_today", "day_coming" }, view.DayMarks.Take(2).Select(m => m.spriteName));

            Tap(daily, "OnCollectClicked");
            ReceiveRewardPopupState received = Get<ReceiveRewardPopupState>();
            ReceiveRewardPopupView reward = (ReceiveRewardPopupView)received.View;
            Assert.True(daily.Closed && !received.Closed);
            Assert.Equal(100m, Balance("Cash"));
            Assert.Equal(new[] { "You received", "100" }, new[] { reward.TitleLabel.text, reward.Reward1.text });
            // A cash reward shows the off image of the currency toggle, and the second reward slot
            // stays hidden.
            Assert.True(reward.Currency1Toggle.offImage.enabled && !reward.Reward2.enabled && !reward.Currency2Toggle.onImage.enabled);
            // Calling Collect a second time the same day adds nothing.
            daily.Collect();
            Assert.Equal(100m, Balance("Cash"));
            Tap(received, "ClosePopup");
            Assert.False(PopupManager.Instance.PopupIsOpen());

            // Each pass jumps one day ahead, restarts, checks that the day before is marked
            // collected, and collects the next day, so days 2 to 5 are paid.
            for (int day = 1; day < 5; day++)
            {
                Timing.Instance.MakeTimeJump(TimeSpan.FromDays(1));
                Restart();
                EngineLoop.RunFrame();
                Assert.Equal("day_collected", ((DailyRewardPopupView)Get<DailyRewardPopupState>().View).DayMarks[day - 1].spriteName);
                Get<DailyRewardPopupState>().Collect();
            }
            reward = (ReceiveRewardPopupView)Get<ReceiveRewardPopupState>().View;
            // 100 + 200 + 300 + 500 = 1100 cash; the fifth day pays 5 in the currency shown by the
            // toggle's on image.
            Assert.Equal(1100m, Balance("Cash"));
            Assert.Equal("5", reward.Reward1.text);
            Assert.True(reward.Currency1Toggle.onImage.enabled);

            // Jumping two days skips a day, so the streak starts again at the first day.
            Timing.Instance.MakeTimeJump(TimeSpan.FromDays(2));
            Restart();
            EngineLoop.RunFrame();
            Assert.Equal("day_today", ((DailyRewardPopupView)Get<DailyRewardPopupState>().View).DayMarks[0].spriteName);
            Assert.Empty(Errors);
        }

        /// <summary>The island loads on the first frame; the popups that open by themselves then are closed.</summary>
        private static void BeginIsland()
        {
            Start();
            EngineLoop.RunFrames(2);
            // Each pass closes the first open popup it finds, because closing one popup can let a
            // held one open; the loop ends only when none are open.
            while (PopupManager.Instance.PopupIsOpen())
            {
                PopupManager.Instance.GetComponentsInChildren<PopupBaseState>(true).First(s => !s.Closed).ClosePopup();
            }
        }

        private static Building Build(string prefab, int u, int v)
        {
            // Places the named prefab at (u,v) and fails the test if the build is refused; the
            // returned Building is read back from that grid tile.
            GameObject original = SingletonMonobehaviour<GameObjectManager>.Instance.GetPrefabWithName(prefab);
            Assert.True(IsometricIsland.Current.builder.BuildAt(original, new GridIndex(u, v), false, true));
            return IsometricIsland.Current.grid[u, v].Tile.GetComponent<Building>();
        }

        private static string[] Names(UILabel list)
        {
            // Keeps the first word of each line, so "park 10s" becomes "park".
            return list.text.Split('\n').Select(line => line.Split(' ')[0]).ToArray();
        }

        [Fact]
        public void CraneQueueListsBuildsSoonestFirstAndOpensTheCraneShop()
        {
            BeginIsland();
            Build("school", 14, 10);
            Build("house", 16, 13);
            Build("park", 16, 16);
            CraneQueuePopupState cranes = Open<CraneQueuePopupState>();
            // The list is ordered by finish time, soonest first, which here is the reverse of the
            // order the buildings were placed.
            Assert.Equal(new[] { "park", "house", "school" }, Names(((CraneQueuePopupView)cranes.View).ListLabel));
            Assert.StartsWith("park 10s", ((CraneQueuePopupView)cranes.View).ListLabel.text);

            Tap(cranes, "OnCraneShopClicked");
            Assert.True(cranes.Closed);
            // The crane-shop button opens the shop item list set to the crane category.
            Assert.Equal(ShopType.shop_cranes, Get<ShopItemsPopupState>().ShopType);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BulldozerQueueListsDemolitionsSoonestFirst()
        {
            BeginIsland();
            IsometricGrid grid = IsometricIsland.Current.grid;
            foreach (int u in new[] { 13, 5, 9 })
            {
                // Starts demolishing three tiles of row 4 in a mixed column order.
                Assert.True(IsometricIsland.Current.destroyer.Demolish(grid[u, 4].Tile));
            }
            BulldozerQueuePopupState bulldozers = Open<BulldozerQueuePopupState>();
            // The list is ordered by when each demolition finishes, not by the order the
            // demolitions were started.
            Assert.Equal(new[] { "park", "house", "shop" }, Names(((BulldozerQueuePopupView)bulldozers.View).ListLabel));
            Assert.Empty(Errors);
        }

        [Fact]
        public void SpeedupCostsGoldAndFinishesConstructionUpgradeOrDemolishOnlyWhenPaid()
        {
            BeginIsland();
            CIGBuilding house = (CIGBuilding)Build("house", 14, 12);
            BuildingSpeedupPopupState speedup = null;
            // The callback keeps the popup in speedup and gives it the house still under
            // construction; the popup that opens is later reused for the upgrade and the
            // demolition.
            PopupManager.Instance.RequestFirstPopup<BuildingSpeedupPopupState>(s => (speedup = (BuildingSpeedupPopupState)s).SetBuilding(house));
            // The same view is reused by each later request below, so this label also shows the
            // upgrade and demolition costs.
            UILabel cost = ((SpeedupPopupView)speedup.View).CostLabel;
            Assert.Equal("1", cost.text);
            Tap(speedup, "OnConfirmClicked");
            // With no gold, Confirm changes the cost label to a message and leaves the popup open.
            Assert.Equal("Not enough gold", cost.text);
            Assert.False(speedup.Closed);

            CIGGameState.Instance.EarnCurrencies(new Currencies("Gold", 5));
            Tap(speedup, "OnConfirmClicked");
            Assert.True(speedup.Closed);
            // The speedup takes effect after one frame: construction ends and 1 of the 5 gold is
            // spent.
            EngineLoop.RunFrame();
            Assert.Equal(BuildingState.Normal, house.state);
            Assert.Equal(4m, Balance("Gold"));

            Assert.True(house.StartUpgrade());
            PopupManager.Instance.RequestFirstPopup<BuildingSpeedupPopupState>(s => ((BuildingSpeedupPopupState)s).SetBuilding(house));
            Assert.Equal("2", cost.text);
            Tap(speedup, "OnCancelClicked");
            Assert.True(speedup.Closed && house.IsUpgrading);
            // Tapping Confirm on a popup that is already closed costs nothing.
            Tap(speedup, "OnConfirmClicked");
            Assert.Equal(4m, Balance("Gold"));

            PopupManager.Instance.RequestFirstPopup<BuildingSpeedupPopupState>(s => ((BuildingSpeedupPopupState)s).SetBuilding(house));
            Tap(speedup, "OnConfirmClicked");
            EngineLoop.RunFrame();
            Assert.Equal(1, house.CurrentLevel);
            // Finishing the upgrade costs 2 gold, leaving 2.
            Assert.Equal(2m, Balance("Gold"));

            Assert.True(IsometricIsland.Current.destroyer.Demolish(house.tile));
            PopupManager.Instance.RequestFirstPopup<BuildingSpeedupPopupState>(s => ((BuildingSpeedupPopupState)s).SetBuilding(house));
            Tap(speedup, "OnConfirmClicked");
            EngineLoop.RunFrames(2);
            // Unity's equality reports a destroyed object as null, so this shows the building was
            // removed after the paid demolition; that demolition cost the last 1 gold but one.
            Assert.True(house == null);
            Assert.Equal(1m, Balance("Gold"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void EachRoadButtonChoosesItsRoadType()
        {
            Start();
            foreach (var pick in new[] { ("OnWalkwayClicked", RoadType.Walkway), ("OnRiverClicked", RoadType.Canal), ("OnRoadClicked", RoadType.Road) })
            {
                // A fresh Open is needed on each pass because every road button closes the popup.
                RoadSelectionPopupState roads = Open<RoadSelectionPopupState>();
                Tap(roads, pick.Item1);
                Assert.Equal(pick.Item2, roads.SelectedRoadType);
                Assert.True(roads.Closed);
            }
        }

        [Fact]
        public void NotifierReachesTheAndroidSideAndOnlyLogsAFailure()
        {
            Start();
            int before = AndroidJavaClass.Calls.Count;
            // Each field of the notification appears in the recorded call in the order Seconds,
            // Title, Description, Sound, BadgeCount.
            Notifier.ScheduleNotification(new NativeNotification { Seconds = 60, Title = "T", Description = "D", Sound = "s", BadgeCount = 2 });
            Notifier.CancelAllNotifications();
            Notifier.RequestPermissions();
            Assert.Equal(new[] { "scheduleNotification(60, T, D, s, 2)", "cancelAllNotifications()", "registerForNotifications()" },
                AndroidJavaClass.Calls.Skip(before).Select(Method));

            // On a platform other than Android, scheduling fails; the test expects the failure to
            // be logged, not thrown.
            Application.platform = RuntimePlatform.LinuxEditor;
            try
            {
                Notifier.ScheduleNotification(new NativeNotification());
            }
            finally
            {
                // The platform is set back to Android even if the call throws, so later code in
                // this run still takes the Android path.
                Application.platform = RuntimePlatform.Android;
            }
            Assert.Contains(Errors, e => e.StartsWith("[AndroidNotifier] Failed to schedule notification."));
        }
    }
}
