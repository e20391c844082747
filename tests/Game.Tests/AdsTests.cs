using System;
using System.IO;
using System.Text;
using AdNetwork;
using CIG;
using LanvoRix.Ads;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdsTests : GameTest
    {
        public AdsTests()
        {
            Environment.SetEnvironmentVariable("PLAY_GAMES_PATH", Path.Combine(DataPath, "play-games"));
        }

        [Fact]
        public void AnAdThatStopsTheGameSwitchesOffOnlyItsOwnKind()
        {
            Start();
            Assert.True(CrashWatchingVideoManager.Instance.ShowVideo("Gold"));
            AdClient.OnScreen.Close(true);
            EngineLoop.RunFrame();
            Assert.True(CrashWatchingOfferwallManager.Instance.ShowOfferwall());

            Restart();

            Assert.False(CrashWatchingOfferwallManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.False(CrashWatchingOfferwallManager.Instance.ShowOfferwall());
            Assert.True(CrashWatchingVideoManager.IsEnabled(typeof(AdNetworkProvider)));
            Assert.True(CrashWatchingVideoManager.Instance.ShowVideo("Gold"));
        }

        [Fact]
        public void AVideoHoldsTheSessionRestartUntilItCompletes()
        {
            Start();
            CIGSessionRestarter.Instance.RestartAfterPauseSeconds = 0f;
            CIGSessionRestarter first = CIGSessionRestarter.Instance;
            CrashWatchingVideoManager.Instance.ShowVideo("Gold");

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

            AdClient.OnScreen.Fail("playback error");
            EngineLoop.RunFrames(2);

            Assert.NotSame(first, CIGSessionRestarter.Instance);
        }

        [Fact]
        public void AShortPauseDoesNotRestart()
        {
            Start();
            CIGSessionRestarter first = CIGSessionRestarter.Instance;
            EngineLoop.Pause(true);
            EngineLoop.Pause(false);
            EngineLoop.RunFrames(2);

            Assert.Same(first, CIGSessionRestarter.Instance);
        }

        [Fact]
        public void APurchaseKeepsItsProductAndTransaction()
        {
            var purchase = new Purchase<StoreProduct>(new StoreProduct("gold_pack"), "T-1");

            Assert.Equal("gold_pack", purchase.Product.Identifier);
            Assert.Equal("[Purchase: TransactionID=T-1, Product=gold_pack]", purchase.ToString());
        }

        [Fact]
        public void ASavedGameIsLoadedBack()
        {
            var cloud = new GooglePlayGamesCloudStorage();
            bool? signedIn = null;
            cloud.Authenticate(ok => signedIn = ok);
            cloud.SaveToCloud(Encoding.UTF8.GetBytes("island"));

            byte[] loaded = null;
            new GooglePlayGamesCloudStorage().LoadFromCloud(data => loaded = data);

            Assert.True(signedIn);
            Assert.Equal("island", Encoding.UTF8.GetString(loaded));
        }
    }
}
