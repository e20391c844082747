/*
 * Drives the start's island through building timers, the tap-opened context menu, vehicle
 * balloons, plings, tweens and UI scaling, checking each result after engine frames have run.
 * Every test calls Begin first. Build, Pass and Tap then move the island on by placing a prefab,
 * jumping the game clock or sending a tap message, and OverlayOf and Menu read the results back.
 * Menu is the one shared context menu, so a tap on a second object moves it rather than opening
 * another. The tests that change showCommercialTimers, Screen.dpi or Screen.orientation set them
 * back in finally blocks.
 */
using System;
using System.Linq;
using CIGEnums;
using IXBERO.Core;
using IXBERO.Scheduling;
using LanvoRix;
using PCIS;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start's island has a house at (5,4), a shop at (9,4) and a school at (8,8), all standing;
    /// land at u 11..17, v 9..17 is free.
    /// </summary>
    public class OverlayTests : GameTest
    {
        /// <summary>
        /// The single context menu held by ContextMenuClickManager; each test reads its labels,
        /// buttons and arrows through this after a tap.
        /// </summary>
        private static OverlayContextMenu Menu { get { return ContextMenuClickManager.Instance.ContextMenuUIElement; } }

        private static void Begin()
        {
            Start();
            // Two frames run after Start, so the tests' first assertions read the island as it is
            // after those frames.
            EngineLoop.RunFrames(2);
        }

        /// <summary>The options the menu shows, by their icons.</summary>
        private static string[] Options()
        {
            // Only the first ButtonsUsed buttons count, because the menu keeps more button slots
            // than it fills. Each option is the name of the button's last child with the icon
            // suffix cut off, so a child named UpgradeContextMenuButtonIcon(Clone) yields Upgrade.
            return Menu.buttons.Take(Menu.ButtonsUsed).Select(b => b.transform.Cast<Transform>().Last().name.Replace("ContextMenuButtonIcon(Clone)", "")).ToArray();
        }

        private static T At<T>(int u, int v) { return IsometricIsland.Current.grid[u, v].Tile.GetComponent<T>(); }

        private static T Build<T>(string prefab, int u, int v)
        {
            GameObject original = SingletonMonobehaviour<GameObjectManager>.Instance.GetPrefabWithName(prefab);
            // BuildAt must report success or the test fails here; one frame then runs before the
            // component is read back from the same cell.
            Assert.True(IsometricIsland.Current.builder.BuildAt(original, new GridIndex(u, v), false, true));
            EngineLoop.RunFrame();
            return At<T>(u, v);
        }

        /// <summary>The game clock jumps; the overlays' 0.2 s updates run after it.</summary>
        private static void Pass(double seconds)
        {
            Timing.Instance.MakeTimeJump(TimeSpan.FromSeconds(seconds));
            // The tests rely on the timers having caught up after these frames. For example,
            // Pass(15) on the house's 60 s construction turns 1m 00s into 45s and the bar into
            // 15/60 = 0.25.
            EngineLoop.RunFrames(7);
        }

        private static OverlayUI OverlayOf(Component building)
        {
            // Inactive overlays are included because several tests assert that an overlay is
            // hidden. The context menu is also an OverlayUI and is left out. SingleOrDefault gives
            // null when the object has no overlay and throws if it has more than one.
            return GameObject.Find("UI3D").GetComponentsInChildren<OverlayUI>(true).SingleOrDefault(o => o.OwnerObject == building.gameObject && !(o is OverlayContextMenu));
        }

        private static void Tap(Component target)
        {
            // Buildings get OnTap; anything else, such as a menu button's transform, gets OnClick.
            target.gameObject.SendMessage(target is Building ? "OnTap" : "OnClick");
        }

        [Fact]
        public void ABuildingShowsTheTimerOfItsRunningStepUntilItIsDone()
        {
            Begin();
            // (12,12) lies inside the free land, so the house starts its construction there.
            CIGBuilding house = Build<CIGBuilding>("house", 12, 12);
            OverlayUI overlay = OverlayOf(house);
            Assert.True(overlay.gameObject.activeSelf);
            Assert.True(overlay.progressBar.gameObject.activeSelf);
            Assert.Equal("1m 00s", overlay.progressLabel.text);
            Bounds bounds = house.GetComponent<Renderer>().bounds;
            // The menu container sits at the renderer's bottom centre with z at -3. The title sits
            // at least 100 above the bottom: a 30-high building gives max(85, 100) = 100, and a
            // 60-high one gives 115.
            Assert.Equal(new Vector3(bounds.center.x, bounds.min.y, -3f), overlay.menuContainer.transform.position);
            Assert.Equal(bounds.min.y + Mathf.Max(bounds.size.y + 55, 100), overlay.titleLabel.transform.position.y);

            Pass(15);
            Assert.Equal("45s", overlay.progressLabel.text);
            Assert.Equal(0.25f, overlay.progressBar.value, 2);
            // 15 + 50 = 65 s passes the 60 s construction, so the overlay and its bar hide.
            Pass(50);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.False(overlay.progressBar.gameObject.activeSelf);

            // An upgrade is a second timed step. The same overlay object comes back showing 2m 00s
            // and hides again after 120 s.
            house.StartUpgrade();
            EngineLoop.RunFrame();
            Assert.True(overlay.gameObject.activeSelf);
            Assert.Equal("2m 00s", overlay.progressLabel.text);
            Pass(120);
            Assert.False(overlay.gameObject.activeSelf);

            // Demolition is a third step, lasting 30 s. After 31 s the building and its overlay
            // are destroyed.
            Assert.True(IsometricIsland.Current.destroyer.Demolish(house.tile));
            EngineLoop.RunFrame();
            Assert.True(overlay.gameObject.activeSelf);
            Assert.Equal("30s", overlay.progressLabel.text);
            Pass(31);
            // Unity's overloaded == reports a destroyed object as null while the reference itself
            // stays non-null, so Assert.Null would miss the destruction.
            Assert.True(overlay == null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AShopShowsItsProfitTimerOnlyWhileCommercialTimersAreShown()
        {
            Begin();
            // The shop that stands at the start, at (9,4), has a hidden overlay while
            // showCommercialTimers is off.
            Assert.False(OverlayOf(At<CIGCommercialBuilding>(9, 4)).gameObject.activeSelf);
            // The flag is static and outlives this test, so the finally block resets it.
            CommercialOverlayController.showCommercialTimers = true;
            try
            {
                CIGCommercialBuilding shop = Build<CIGCommercialBuilding>("shop", 12, 12);
                OverlayUI overlay = OverlayOf(shop);
                Assert.Equal("2m 00s", overlay.progressLabel.text);
                // 121 s covers the 2 m construction and starts the profit timer. Its 10 minute
                // period has 1 s gone, hence 9m 59s.
                Pass(121);
                Assert.True(overlay.gameObject.activeSelf);
                Assert.Equal("9m 59s", overlay.progressLabel.text);
                Pass(150);
                // 151 of 600 s is 0.2517, which equals 0.25 at two decimals.
                Assert.Equal(0.25f, overlay.progressBar.value, 2);
                // 601 s in total completes the period, and the bar hides.
                Pass(450);
                Assert.False(overlay.progressBar.gameObject.activeSelf);
            }
            finally
            {
                CommercialOverlayController.showCommercialTimers = false;
            }
        }

        [Fact]
        public void ATapOpensTheMenuWhichFollowsTheBuildingUntilASecondTapClosesIt()
        {
            Begin();
            CIGBuilding house = At<CIGBuilding>(5, 4);
            Tap(house);
            Assert.True(Menu.gameObject.activeSelf);
            Assert.Equal("house", Menu.titleLabel.text);
            Assert.Equal("Level 0", Menu.subtitleLabel.text);
            Assert.Equal(new[] { "Upgrade", "Demolish" }, Options());
            // The menu has four button slots, and only as many as there are options are active.
            Assert.Equal(new[] { true, true, false, false }, Menu.buttons.Select(b => b.activeSelf));
            Assert.True(Menu.arrows.gameObject.activeSelf);
            Assert.Equal(new Vector3(-0.5f, 0.25f, 0f), Menu.arrows.arrows[0].transform.localPosition);
            Assert.Equal(new Vector3(-0.5f, 0.75f, 0f), Menu.arrows.arrows[2].transform.localPosition);

            // A button transform is not a Building, so Tap sends it OnClick; here the first slot
            // holds Upgrade.
            Tap(Menu.buttons[0].transform);
            EngineLoop.RunFrame();
            Assert.True(house.IsUpgrading);
            // While the upgrade runs, the menu lists no options and the first slot's icon children
            // are gone.
            Assert.Equal(0, Menu.ButtonsUsed);
            Assert.Empty(Menu.buttons[0].transform.Cast<Transform>());
            Assert.Equal("2m 00s", OverlayOf(house).progressLabel.text);
            // When the 2 m upgrade ends, the open menu updates itself to Level 1, offers the
            // options again and keeps its own bar hidden.
            Pass(121);
            Assert.Equal("Level 1", Menu.subtitleLabel.text);
            Assert.Equal(new[] { "Upgrade", "Demolish" }, Options());
            Assert.False(Menu.progressBar.gameObject.activeSelf);

            // A second tap on the same building closes the menu, and the next tap reopens it.
            Tap(house);
            Assert.False(Menu.gameObject.activeSelf);
            Tap(house);
            // Three more upgrades take the house from Level 1 to Level 4, where Upgrade is no
            // longer offered.
            for (int level = 2; level <= 4; level++)
            {
                Tap(Menu.buttons[0].transform);
                Pass(121);
            }
            Assert.Equal("Level 4", Menu.subtitleLabel.text);
            Assert.Equal(new[] { "Demolish" }, Options());
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheMenuOffersWhatTheBuildingCanDoNowAndFollowsItsSteps()
        {
            Begin();
            CIGBuilding school = At<CIGBuilding>(8, 8);
            Tap(school);
            // The school at (8,8) is not yet activated, so its first option is Activate.
            Assert.Equal(new[] { "Activate", "Demolish" }, Options());
            Tap(Menu.buttons[0].transform);
            // Activation sets CurrentLevel to 1, which the subtitle shows as Level 0.
            Assert.True(school.Activated);
            Assert.Equal(1, school.CurrentLevel);
            Assert.Equal("Level 0", Menu.subtitleLabel.text);
            Assert.Equal(new[] { "Upgrade", "Demolish" }, Options());
            // Scenery and a decoration are offered only Demolish, and the menu moves to each of
            // them without a closing tap.
            Tap(At<CIGScenery>(15, 15));
            Assert.Equal(new[] { "Demolish" }, Options());
            Tap(At<CIGDecoration>(13, 4));
            Assert.Equal(new[] { "Demolish" }, Options());

            CIGBuilding house = At<CIGBuilding>(5, 4);
            Tap(house);
            // buttons[1] is Demolish. A started demolition replaces the options with
            // CancelDemolish, and cancelling returns the house to Normal.
            Tap(Menu.buttons[1].transform);
            Assert.Equal(BuildingState.Demolishing, house.state);
            Assert.Equal(new[] { "CancelDemolish" }, Options());
            Tap(Menu.buttons[0].transform);
            Assert.Equal(BuildingState.Normal, house.state);
            Assert.Equal(new[] { "Upgrade", "Demolish" }, Options());

            // While the school's demolition runs, a demolition of the house waits in
            // WaitingForDemolishing instead of starting.
            Assert.True(IsometricIsland.Current.destroyer.Demolish(school.tile));
            Tap(Menu.buttons[1].transform);
            Assert.Equal(BuildingState.WaitingForDemolishing, house.state);
            Assert.Equal(new[] { "CancelDemolish" }, Options());
            Tap(Menu.buttons[0].transform);
            Assert.Equal(BuildingState.Normal, house.state);
            // A cancelled wait does not come back: the house stays Normal after the school's
            // demolition ends and the school is destroyed.
            Pass(61);
            Assert.True(school == null);
            Assert.Equal(BuildingState.Normal, house.state);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheMenuMovesToAnotherBuildingAndClosesWhenItsBuildingGoes()
        {
            Begin();
            CIGBuilding school = At<CIGBuilding>(8, 8);
            // An unmovable building shows the menu without its arrows.
            school.movable = false;
            Tap(At<CIGBuilding>(5, 4));
            // Tapping another building while the menu is open moves the menu there instead of
            // closing it.
            Tap(school);
            Assert.Same(school.GetComponent<OverlayController>(), Menu.Controller);
            Assert.Equal("school", Menu.titleLabel.text);
            Assert.False(Menu.arrows.gameObject.activeSelf);

            Assert.True(IsometricIsland.Current.destroyer.Demolish(school.tile));
            // The menu closes once its building's demolition has removed the building.
            Pass(61);
            Assert.False(Menu.gameObject.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATapOnARunningStepOpensTheSpeedupButNotWhileWaitingToBeDemolished()
        {
            Begin();
            // The popups open at the start are closed first, so the speedup popup found below is
            // the one the tap opens.
            while (PopupManager.Instance.PopupIsOpen())
            {
                PopupManager.Instance.GetComponentsInChildren<PopupBaseState>().First(s => !s.Closed).ClosePopup();
            }
            CIGBuilding house = Build<CIGBuilding>("house", 12, 12);
            // A tap on a building with a running step opens the speedup popup, and the menu stays
            // closed.
            Tap(house);
            SpeedupPopupView speedup = PopupManager.Instance.GetComponentInChildren<SpeedupPopupView>();
            Assert.Equal("1", speedup.CostLabel.text);
            Assert.False(Menu.gameObject.activeSelf);
            // The speedup costs 1 Gold, earned here before confirming. The construction then ends,
            // and its overlay hides.
            CIGGameState.Instance.EarnCurrencies(new Currencies("Gold", 1));
            speedup.OnConfirmClicked();
            EngineLoop.RunFrame();
            Assert.False(OverlayOf(house).gameObject.activeSelf);

            // The house at (5,4) is demolished first so that the new house's demolition waits. A
            // tap on a waiting building opens the menu, not the speedup popup.
            Assert.True(IsometricIsland.Current.destroyer.Demolish(At<GridTile>(5, 4)));
            Assert.True(IsometricIsland.Current.destroyer.Demolish(house.tile));
            Tap(house);
            Assert.Equal(BuildingState.WaitingForDemolishing, house.state);
            Assert.True(Menu.gameObject.activeSelf);
            Assert.Same(house.GetComponent<OverlayController>(), Menu.Controller);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheMenuTitleShowsTheLevelOnlyOfBuildingsWithLevels()
        {
            Begin();
            CIGBuilding school = At<CIGBuilding>(8, 8);
            Assert.True(school.Activate());
            Tap(school);
            Assert.Equal("Level 0", Menu.subtitleLabel.text);
            Tap(At<CIGDecoration>(13, 4));
            Assert.Equal("park", Menu.titleLabel.text);
            // A decoration keeps its title with an empty subtitle. Scenery hides the title label
            // while the menu itself stays open.
            Assert.Equal("", Menu.subtitleLabel.text);
            Tap(At<CIGScenery>(15, 15));
            Assert.False(Menu.titleLabel.gameObject.activeSelf);
            Assert.True(Menu.gameObject.activeSelf);
        }

        /// <summary>The balloons the start's vehicle of that name carries.</summary>
        private static Clickable[] Balloons(string vehicle)
        {
            // The vehicle is found by name among the grid's children, and its Clickable
            // descendants are its balloons.
            return IsometricIsland.Current.grid.transform.Find(vehicle).GetComponentsInChildren<Clickable>();
        }

        [Fact]
        public void ABalloonComesToAVehicleAndItsTapEarnsItsRewardShowsAPlingAndClosesIt()
        {
            Begin();
            // Across both vehicles there is no balloon after 590 frames and exactly one after 610.
            EngineLoop.RunFrames(590);
            Assert.Empty(Balloons("car").Concat(Balloons("walker")));
            EngineLoop.RunFrames(20);
            Clickable balloon = Balloons("car").Concat(Balloons("walker")).Single();
            // The vehicle's x is taken before the tap because the tap destroys the balloon.
            float x = balloon.transform.parent.position.x;

            Tap(balloon);
            EngineLoop.RunFrame();
            Pling pling = IconManager.Instance.GetComponentInChildren<Pling>();
            // The reward is either Cash, between 15 and 74, or XP, between 15 and 32. The other
            // currency stays at 0, and the pling shows the amount at the vehicle's x.
            bool cash = pling.Sprite.spriteName == "Cash_Green";
            Assert.True(cash || pling.Sprite.spriteName == "XP");
            Currencies balance = CIGGameState.Instance.GetValue<Currencies>(CIGGameState.BalanceKey, null);
            decimal earned = balance.GetValue(cash ? "Cash" : "XP");
            Assert.InRange(earned, 15m, cash ? 74m : 32m);
            Assert.Equal(0m, balance.GetValue(cash ? "XP" : "Cash"));
            Assert.Equal(earned.ToString(), pling.Value.text);
            Assert.Equal(x, pling.transform.position.x);
            Assert.True(balloon == null);
        }

        [Fact]
        public void EachIntervalOnlyADrivingVehicleWithoutABalloonGetsOne()
        {
            Begin();
            Vehicle car = IsometricIsland.Current.grid.transform.Find("car").GetComponent<Vehicle>();
            // At (15.5,12.5), inside the free land, the car gets no balloon over 1250 frames while
            // the walker gets one.
            car.CurrentLocation = new GridPoint(15.5f, 12.5f);
            EngineLoop.RunFrames(1250);
            Assert.Empty(Balloons("car"));
            Assert.Single(Balloons("walker"));

            // At (3.5,5.5) the car gets its balloon, and the walker, which already carries one,
            // still has only one.
            car.CurrentLocation = new GridPoint(3.5f, 5.5f);
            EngineLoop.RunFrames(600);
            Assert.Single(Balloons("car"));
            Assert.Single(Balloons("walker"));
        }

        [Fact]
        public void APlingRisesAndFadesOverItsTimeThenGoes()
        {
            Begin();
            DateTime before = DateTime.UtcNow;
            IconManager.Instance.Show(PlingType.XP, "20", new Vector3(0f, 10f, 0f));
            // Show records LastPlingTime as a UTC time.
            Assert.InRange(IconManager.LastPlingTime, before, DateTime.UtcNow);
            Pling pling = IconManager.Instance.GetComponentInChildren<Pling>();
            EngineLoop.RunFrames(30);
            // After 30 frames the pling has risen from y 10 to about 60, and both its label and
            // its sprite are at half alpha. Thirty-one more frames end it and destroy it.
            Assert.InRange(pling.transform.position.y, 59f, 62f);
            Assert.Equal(0.5f, pling.Value.alpha, 1);
            Assert.Equal(0.5f, pling.Sprite.alpha, 1);
            EngineLoop.RunFrames(31);
            Assert.True(pling == null);
        }

        [Fact]
        public void OpeningTheMenuFlashesTheBuildingBackToItsExactScale()
        {
            Begin();
            CIGBuilding house = At<CIGBuilding>(5, 4);
            // A mirrored x scale checks that the flash keeps the sign.
            house.transform.localScale = new Vector3(-1f, 1f, 1f);
            Tap(house);
            TweenScale flash = house.GetComponent<TweenScale>();
            EngineLoop.RunFrames(4);
            // Four frames in, x is -1.1: the mirrored scale grown by a tenth.
            Assert.Equal(-1.1f, house.transform.localScale.x, 5);
            // While a flash runs, another is refused and FlashScale returns null.
            Assert.Null(TweenHelper.FlashScale(house.gameObject, 2f, 1f));
            EngineLoop.RunFrames(4);
            Assert.True(flash == null);
            // When the flash ends, its TweenScale is removed and the scale is exactly (-1,1,1)
            // again.
            Assert.Equal(new Vector3(-1f, 1f, 1f), house.transform.localScale);
        }

        [Fact]
        public void TweensMoveScaleAndFillToTheirEnds()
        {
            Begin();
            GameObject go = new GameObject("widget");
            go.transform.localScale = new Vector3(2f, 2f, 1f);
            int done = 0;
            TweenPosition move = TweenHelper.AnimateTo(go, new Vector2(3f, 6f), 0.5f, UITweener.Method.Linear, () => done++);
            // A second AnimateTo on the same object returns the existing TweenPosition instead of
            // adding another.
            Assert.Same(move, TweenHelper.AnimateTo(go, Vector2.zero, 1f, UITweener.Method.Linear));
            TweenScale single = TweenHelper.SingleScale(go, 0.25f, 0.5f, UITweener.Method.Linear, tween => UnityEngine.Object.Destroy(tween));
            // SingleScale shrinks the current scale by its factor: (2,2,1) × (1 − 0.25) =
            // (1.5,1.5,0.75).
            Assert.Equal(new Vector3(1.5f, 1.5f, 0.75f), single.to);
            EngineLoop.RunFrames(16);
            Assert.Equal(new Vector3(3f, 6f, 0f), go.transform.localPosition);
            Assert.Equal(new Vector3(1.5f, 1.5f, 0.75f), go.transform.localScale);
            Assert.Equal(1, done);
            // Both finished tweens are gone. The scale tween is destroyed by its own callback, and
            // the move's callback ran once.
            Assert.Null(go.GetComponent<TweenPosition>());
            Assert.Null(go.GetComponent<TweenScale>());

            // PingPongScale doubles the scale over 0.5 s and comes back. Here 1.5 reaches 3 after
            // 15 frames and returns to 1.5 after 15 more, and the tween stays enabled to keep
            // going.
            TweenScale pulse = TweenHelper.PingPongScale(go, 2f, 0.5f, UITweener.Method.Linear);
            EngineLoop.RunFrames(15);
            Assert.Equal(3f, go.transform.localScale.x, 3);
            EngineLoop.RunFrames(15);
            Assert.Equal(1.5f, go.transform.localScale.x, 3);
            Assert.True(pulse.enabled);

            UIProgressBar bar = new GameObject("bar").AddComponent<UIProgressBar>();
            TweenProgressBar fill = bar.gameObject.AddComponent<TweenProgressBar>();
            fill.progressBar = bar;
            fill.from = 0.2f;
            fill.duration = 1f;
            EngineLoop.RunFrames(15);
            // Half of the 1 s duration, 15 frames, moves the bar from 0.2 halfway to 1, giving
            // 0.6.
            Assert.Equal(0.6f, bar.value, 3);
        }

        [Fact]
        public void TheUIRootHeightFollowsTheCameraDensityAndFormFactor()
        {
            Begin();
            UIRoot root = GameObject.Find("UI Root").GetComponent<UIRoot>();
            Camera camera = root.GetComponentInChildren<Camera>();
            Assert.Equal(UIRoot.Scaling.Constrained, root.scalingStyle);
            Assert.Equal(450, root.manualHeight);

            camera.pixelHeight = 1080;
            EngineLoop.RunFrames(16);
            // At 320 dpi, 1080 camera pixels become a height of 675, a factor of 1.6. At 160 dpi,
            // 1200 pixels stay 1200. The 16 frames give the root time to take the new height.
            Assert.Equal(675, root.manualHeight);
            Screen.dpi = 160f;
            try
            {
                camera.pixelHeight = 1200;
                EngineLoop.RunFrames(16);
                Assert.Equal(1200, root.manualHeight);
            }
            finally
            {
                // Screen.dpi goes back to 320 for the tests that follow.
                Screen.dpi = 320f;
            }
        }

        [Fact]
        public void TheNotchAdjusterKeepsItsAnchorsWithoutANotchAndSparklesJumpAround()
        {
            Begin();
            GameObject root = GameObject.Find("UI Root");
            GameObject bar = new GameObject("TopBar");
            // The bar stays inactive until the private _container and _notchSize fields are set by
            // reflection, so the adjuster starts with them already filled in.
            bar.SetActive(false);
            bar.transform.SetParent(root.transform, false);
            UIWidget container = bar.AddComponent<UIWidget>();
            container.leftAnchor.absolute = 10;
            NGUINotchAdjuster adjuster = bar.AddComponent<NGUINotchAdjuster>();
            typeof(NGUINotchAdjuster).GetField("_container", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(adjuster, container);
            typeof(NGUINotchAdjuster).GetField("_notchSize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(adjuster, 40);
            bar.SetActive(true);
            // In LandscapeRight with no notch, the anchors keep their values: left 10 and right 0.
            Screen.orientation = ScreenOrientation.LandscapeRight;
            try
            {
                EngineLoop.RunFrame();
                Assert.Equal(10, container.leftAnchor.absolute);
                Assert.Equal(0, container.rightAnchor.absolute);
            }
            finally
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            GameObject sparkle = new GameObject("Sparkle");
            // The particle's private scaleAnimation is set the same way, while the object is
            // inactive.
            sparkle.SetActive(false);
            sparkle.transform.SetParent(root.transform, false);
            TweenScale pulse = sparkle.AddComponent<TweenScale>();
            pulse.to = Vector3.one * 2f;
            typeof(SparkleScalingParticle).GetField("scaleAnimation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(sparkle.AddComponent<SparkleScalingParticle>(), pulse);
            sparkle.SetActive(true);
            EngineLoop.RunFrame();
            Vector3 first = sparkle.transform.localPosition;
            // On activation the sparkle jumps to a random place within these ranges and gets a
            // random pulse duration; 22 frames later it has jumped again.
            Assert.InRange(first.x, -176f, 176f);
            Assert.InRange(first.y, -115f, 97f);
            Assert.InRange(pulse.duration, 0.357f, 0.714f);
            EngineLoop.RunFrames(22);
            Assert.NotEqual(first, sparkle.transform.localPosition);
        }
    }
}
