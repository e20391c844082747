/*
 * Tests for the ad managers, the session restarter and the cloud save conflict popup, driving the
 * game through Start, Restart and EngineLoop frames. The ad tests rely on state that survives
 * Restart: an ad kind still on screen when the game restarts is expected to come back disabled for
 * AdNetworkProvider, while the other kinds stay enabled. The session tests set the restart pause
 * threshold and compare CIGSessionRestarter instances before and after frames to see whether a
 * restart happened. The cloud tests play on one data folder, then start again on a fresh one, so
 * the conflict popup compares a new local game with the uploaded one.
 */
using System;
using System.IO;
using System.Linq;
using AdNetwork;
using CIG;
using LanvoRix;
using LanvoRix.Ads;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdsTests : GameTest
    {
        [Fact]
        public void AnAdThatStopsTheGameSwitchesOffOnlyItsOwnKind()
        {
            Start();
            Assert.True(CrashWatchingVideoManager.Instance.ShowVideo("Gold"));
            // Closing the video and running a frame ends that ad, so at the restart only the
            // offerwall is still on screen.
            AdClient.OnScreen.Close(true);
            EngineLoop.RunFrame();
            Assert.True(CrashWatchingOfferwallManager.Instance.ShowOfferwall());

            // The offerwall was never closed, so this restart happens while it shows; afterwards
            // only the offerwall kind is expected to be switched off, and video must still play.
            Restart();

            Assert.False(CrashWatchingOfferwallManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.False(CrashWatchingOfferwallManager.Instance.ShowOfferwall());
            Assert.True(CrashWatchingVideoManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.True(CrashWatchingVideoManager.Instance.ShowVideo("Gold"));
        }

        [Fact]
        public void AnInterstitialWaitsForPopupsAndPlingsAndIsWatchedUnderItsOwnName()
        {
            Start();
            EngineLoop.RunFrame();
            // After the first frame the daily reward popup is open, and that alone is expected to
            // refuse the interstitial.
            Assert.False(CrashWatchingInterstitialManager.Instance.ShowInterstitial());
            Get<DailyRewardPopupState>().ClosePopup();
            // Barring popups from opening also refuses it, even with no popup showing.
            PopupManager.Instance.PopupsMayOpen = false;
            Assert.False(CrashWatchingInterstitialManager.Instance.ShowInterstitial());
            PopupManager.Instance.PopupsMayOpen = true;
            // An XP pling on screen is a third reason to refuse the interstitial.
            IconManager.Instance.Show(CIGEnums.PlingType.XP, "5", Vector3.zero);
            Assert.False(CrashWatchingInterstitialManager.Instance.ShowInterstitial());
            // The 2.1 second wait lets the pling run out, after which nothing blocks the ad.
            System.Threading.Thread.Sleep(2100);

            Assert.True(CrashWatchingInterstitialManager.Instance.ShowInterstitial());
            // The first call shows the ad and leaves it open, and a second call while it is open
            // is expected to be refused.
            Assert.False(CrashWatchingInterstitialManager.Instance.ShowInterstitial());

            // The interstitial is still open here, so only the interstitial kind comes back
            // disabled; video and offerwall stay enabled.
            Restart();
            Assert.False(CrashWatchingInterstitialManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.True(CrashWatchingVideoManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.True(CrashWatchingOfferwallManager.IsEnabled(typeof(AdNetworkProvider)));
        }

        [Fact]
        public void AVideoHoldsTheSessionRestartUntilItCompletes()
        {
            Start();
            // A zero threshold makes any pause long enough to restart the session, so the asserts
            // show whether the restart is held back.
            CIGSessionRestarter.Instance.RestartAfterPauseSeconds = 0f;
            CIGSessionRestarter first = CIGSessionRestarter.Instance;
            CrashWatchingVideoManager.Instance.ShowVideo("Gold");

            // On the frame that handles the close the restarter is still the same instance; the
            // replacement appears only on the frame after.
            AdClient.OnScreen.Close(true);
            EngineLoop.RunFrame();
            Assert.Same(first, CIGSessionRestarter.Instance);

            EngineLoop.RunFrame();
            Assert.NotSame(first, CIGSessionRestarter.Instance);
            Assert.True(CIGSessionRestarter.IsAvailable);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFailedVideoAlsoReleasesTheRestart()
        {
            Start();
            CIGSessionRestarter.Instance.RestartAfterPauseSeconds = 0f;
            CIGSessionRestarter first = CIGSessionRestarter.Instance;
            CrashWatchingVideoManager.Instance.ShowVideo("Gold");

            // A failed playback must release the held restart just as a close does, two frames
            // later.
            AdClient.OnScreen.Fail("playback error");
            EngineLoop.RunFrames(2);

            Assert.NotSame(first, CIGSessionRestarter.Instance);
        }

        [Fact]
        public void AShortPauseDoesNotRestart()
        {
            Start();
            CIGSessionRestarter first = CIGSessionRestarter.Instance;
            // With the default threshold a pause undone at once is too short to replace the
            // restarter.
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            EngineLoop.RunFrames(2);

            Assert.Same(first, CIGSessionRestarter.Instance);
        }

        /// <summary>Plays level 7 with 500 cash and pauses (the game goes to the cloud), then starts on a second device.</summary>
        private CloudSaveConflictPopupState PlayThenStartOnAnotherDevice()
        {
            Start();
            EngineLoop.RunFrame();
            CIGGameState.Instance.SetValue("Level", 7);
            CIGGameState.Instance.EarnCurrencies(new Currencies("Cash", 500));
            // The pause and unpause pair is what sends the level 7 game to the cloud before the
            // device changes.
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);

            // Reset, ForgetStorage and a new GAME_DATA_PATH make the next Start a fresh install,
            // so the local side shows level 1 while the cloud holds level 7.
            EngineLoop.Reset();
            ForgetStorage();
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(DataPath, "second-device"));
            Start();
            EngineLoop.RunFrame();
            // The daily reward popup is closed before the conflict popup state is read.
            Get<DailyRewardPopupState>().ClosePopup();
            return Get<CloudSaveConflictPopupState>();
        }

        [Fact]
        public void AnotherDeviceChoosesTheCloudGame()
        {
            CloudSaveConflictPopupState conflict = PlayThenStartOnAnotherDevice();
            Assert.False(conflict.Closed);
            // The two labels are found by child name; the order of the expected strings matches
            // local first, then cloud.
            Assert.Equal(new[] { "Level 1", "Level 7" }, new[] { "LocalLevelLabel", "CloudLevelLabel" }.Select(l => conflict.transform.Find(l).GetComponent<UILabel>().text));

            // SendMessage calls the handler as a UI button would; the cloud game (500 cash, level
            // 7) is in place after the next frame.
            conflict.View.gameObject.SendMessage("OnCloudClicked");
            EngineLoop.RunFrame();

            Assert.True(conflict.Closed);
            Assert.Equal(500m, CIGGameState.Instance.GetValue<Currencies>("Balance", null).GetValue("Cash"));
            Assert.Equal(7, CIGGameState.Instance.GetValue<int>("Level", 0));
            // One more frame later the popup state, fetched again, must still report closed, so
            // the conflict does not reopen.
            EngineLoop.RunFrame();
            Assert.True(Get<CloudSaveConflictPopupState>().Closed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void KeepingTheLocalGameUploadsIt()
        {
            CloudSaveConflictPopupState conflict = PlayThenStartOnAnotherDevice();

            // Choosing local closes the popup at once and keeps the fresh game with 0 cash.
            conflict.View.gameObject.SendMessage("OnLocalClicked");
            Assert.True(conflict.Closed);
            Assert.Equal(0m, CIGGameState.Instance.GetValue<Currencies>("Balance", null).GetValue("Cash"));

            // After a restart the conflict popup stays closed, which shows the kept local game
            // replaced the cloud copy.
            Restart();
            EngineLoop.RunFrame();
            Get<DailyRewardPopupState>().ClosePopup();
            Assert.True(Get<CloudSaveConflictPopupState>().Closed);
        }

        [Fact]
        public void APauseWhileTheConflictIsOpenLeavesTheCloudAlone()
        {
            PlayThenStartOnAnotherDevice();
            // This pause happens while the conflict is still open; a third device then still sees
            // level 7, so the unresolved level 1 game was not uploaded.
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);

            EngineLoop.Reset();
            ForgetStorage();
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(DataPath, "third-device"));
            Start();
            EngineLoop.RunFrame();
            Get<DailyRewardPopupState>().ClosePopup();

            Assert.Equal("Level 7", Get<CloudSaveConflictPopupState>().transform.Find("CloudLevelLabel").GetComponent<UILabel>().text);
        }
    }
}
