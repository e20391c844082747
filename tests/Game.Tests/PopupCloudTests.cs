/*
 * Tests the player-name, social and online-menu popups against a server that CloudServerFixture
 * shares, using several simulated devices within one test. Device starts a named device and closes
 * the popups that opened on their own. NewPlayer registers a fresh name and waits for the request.
 * Each test then opens a popup, taps its handlers by name and uses RunUntil to wait for the
 * server's answer. Names made on one device are then used from another, as a taken name, a friend
 * code or a gift's receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXBERO.Cloud;
using LanvoRix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The screens of the online services, against the server stand-in.</summary>
    public class PopupCloudTests : GameTest, IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// Every test player uses this one password, which passes the create screen's check that a
        /// four-character password fails.
        /// </summary>
        private const string Password = "secret1";

        /// <summary>
        /// Through IClassFixture, xUnit shares one server instance across this class's tests, and
        /// the constructor needs nothing from it.
        /// </summary>
        public PopupCloudTests(CloudServerFixture server)
        {
        }

        /// <summary>A new device, past its first frame.</summary>
        private CIGGameStart Device(string device)
        {
            CIGGameStart game = StartDevice(device);
            EngineLoop.RunFrame();
            CloseAll();
            return game;
        }

        /// <summary>Closes the popups that opened by themselves (daily reward, promotion) and those waiting.</summary>
        private static void CloseAll()
        {
            while (PopupManager.Instance.PopupIsOpen())
            {
                // Inactive popup states are searched too, so popups still waiting to appear are
                // closed as well.
                PopupManager.Instance.GetComponentsInChildren<PopupBaseState>(true).First(s => !s.Closed).ClosePopup();
            }
        }

        private static string NewName()
        {
            // Twelve hex digits of a fresh GUID keep the names distinct across tests that share
            // the server.
            return "p" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        private static string NewPlayer(CIGGameStart game)
        {
            string name = NewName();
            var request = game.Playernames.CreatePlayerName(name, Password);
            // Waits until the request stops waiting, then requires that it ended with no error.
            RunUntil(() => !request.keepWaiting);
            Assert.Null(request.Error);
            CloseAll();
            return name;
        }

        [Fact]
        public void CreateNeedsValidInputTermsAndNoBusyAndCreatesThePlayerOrShowsTheError()
        {
            CIGGameStart game = Device("a");
            SSPCreatePopupState create = Open<SSPCreatePopupState>();
            SSPCreatePopupView view = (SSPCreatePopupView)create.View;
            string name = NewName();
            view.PlayerNameInputbox.value = name;
            view.PasswordInputbox.value = Password;
            // Create stays disabled until the terms are ticked and turns off again for a
            // four-character password.
            Assert.False(view.CreateButton.isEnabled);
            Tap(create, "OnTickClicked");
            Assert.True(view.CreateButton.isEnabled && view.TOSTick.activeSelf);
            view.PasswordInputbox.value = "1234";
            Assert.False(view.CreateButton.isEnabled);
            view.PasswordInputbox.value = Password;

            Tap(create, "OnCreateClicked");
            // The button is disabled while the request runs. Success closes the popup and sets the
            // player name.
            Assert.False(view.CreateButton.isEnabled);
            RunUntil(() => create.Closed);
            Assert.Equal(name, game.Playernames.PlayerName);

            // Device b tries the same name: the popup stays open, the button comes back and the
            // error label says the name is taken.
            Device("b");
            create = Open<SSPCreatePopupState>();
            view = (SSPCreatePopupView)create.View;
            view.PlayerNameInputbox.value = name;
            view.PasswordInputbox.value = Password;
            Tap(create, "OnTickClicked");
            Tap(create, "OnCreateClicked");
            RunUntil(() => view.CreateButton.isEnabled);
            Assert.False(create.Closed);
            Assert.Equal("This name is taken", view.panelBackground.GetComponentInChildren<UILabel>().text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SocialShowsTheFriendCodeAndRedeemingACodeInvitesThatPlayer()
        {
            string friendName = NewPlayer(Device("a"));
            CIGGameStart game = Device("b");
            string name = NewPlayer(game);
            SocialPopupState social = Open<SocialPopupState>();
            SocialPopupView view = (SocialPopupView)social.View;
            // The friend code shown is the player's name.
            Assert.Equal("Your friend code: " + name, view.FriendcodeLabel.text);

            // Redeem is tapped both before and after the box holds the friend's name. The invite
            // then arrives, and the box is cleared.
            Tap(social, "OnRedeemClicked");
            view.RedeemInputbox.value = friendName;
            Tap(social, "OnRedeemClicked");
            RunUntil(() => game.Friends.Invited.Any());
            Assert.Equal(new[] { friendName }, game.Friends.Invited);
            Assert.Equal("", view.RedeemInputbox.value);
            // Each share button opens its own address, in the order tapped.
            Assert.Equal(new[] { "https://www.facebook.com/obnevex", "https://twitter.com/obnevex" },
                UrlsOpenedBy(() => { Tap(social, "OnFacebookClicked"); Tap(social, "OnTwitterClicked"); }));
            Assert.Empty(Errors);
        }

        [Fact]
        public void OnlineMenuShowsTheCodeAndEachButtonReachesWhatItNames()
        {
            CIGGameStart game = Device("a");
            QuanoTroMenuPopupState menu = Open<QuanoTroMenuPopupState>();
            // Before any player exists, the private friendcodeLabel shows a loading text.
            Assert.Equal("Your friend code: Loading...", ((UILabel)typeof(QuanoTroMenuPopupView).GetField("friendcodeLabel",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu.View)).text);
            // Without a player, You closes the menu and opens the create popup. Once a player
            // exists, it leaves the menu open.
            Tap(menu, "OnYouClicked");
            SSPCreatePopupState create = PopupManager.Instance.GetComponentInChildren<SSPCreatePopupState>(true);
            Assert.True(menu.Closed && !create.Closed);
            create.ClosePopup();

            string name = NewPlayer(game);
            menu = Open<QuanoTroMenuPopupState>();
            Tap(menu, "OnYouClicked");
            Assert.False(menu.Closed);
            Tap(menu, "OnFriendsClicked");
            Assert.False(PopupManager.Instance.GetComponentInChildren<SocialPopupState>(true).Closed);
            PopupManager.Instance.GetComponentInChildren<SocialPopupState>(true).ClosePopup();

            string uuid = game.Playernames.PlayerUuid;
            CIGGameStart sender = Device("b");
            NewPlayer(sender);
            // Device b sends 5 Cash to device a's player, addressed by uuid. Device a's Gifts
            // button then shows the reward, and its balance becomes 5 Cash.
            var gift = sender.Gifts.SendGift(new Gift(Guid.NewGuid().ToString(), "b", "Cash", 5), new Friend(uuid, name, new Dictionary<string, GameInfo>()));
            RunUntil(() => !gift.keepWaiting);
            Device("a");
            menu = Open<QuanoTroMenuPopupState>();
            Tap(menu, "OnGiftsClicked");
            ReceiveRewardPopupState reward = PopupManager.Instance.GetComponentInChildren<ReceiveRewardPopupState>(true);
            RunUntil(() => !reward.Closed);
            Assert.Equal("5", ((ReceiveRewardPopupView)reward.View).Reward1.text);
            Assert.Equal(5m, ((Currencies)CIGGameState.Instance.GetValue(CIGGameState.BalanceKey)).GetValue("Cash"));
            CloseAll();

            menu = Open<QuanoTroMenuPopupState>();
            // Newsletter and FAQ open their pages in the order tapped, and More games swaps the
            // menu for the other-games popup.
            Assert.Equal(new[] { "https://www.obnevex.net/newsletter/", "https://www.obnevex.net/faq/" },
                UrlsOpenedBy(() => { Tap(menu, "OnNewsletterClicked"); Tap(menu, "OnFAQClicked"); }));
            Tap(menu, "OnMoreGamesClicked");
            Assert.True(menu.Closed && !PopupManager.Instance.GetComponentInChildren<OtherGamesPopupState>(true).Closed);
            Assert.Empty(Errors);
        }
    }
}
