/*
 * Integration tests of the cloud controllers the game start creates (player names, friends,
 * messages, server storage, gifts, leaderboards) against the server process CloudServerFixture
 * runs. StartDevice starts the game on one named data folder, so devices share the server but not
 * local storage, and starting the same device again reloads what it saved. Wait drives frames
 * until a request finishes, and each test reads Error or Result from it. Tests that point
 * GAME_SERVER_URL elsewhere put the fixture URL back in a finally block, since later tests in the
 * class share it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXBERO.Cloud;
using IXBERO.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The cloud controllers the start creates, against the server stand-in. Each "device" is the
    /// game started on a data folder of its own.
    /// </summary>
    public class CloudTests : GameTest, IClassFixture<CloudServerFixture>
    {
        /// <summary>
        /// Seven characters, which passes the five-character minimum the validation test checks.
        /// </summary>
        private const string Password = "secret1";
        private readonly CloudServerFixture _server;

        public CloudTests(CloudServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// RunUntil runs game frames until keepWaiting turns false; returning the request lets a
        /// test read Error or Result straight off the call.
        /// </summary>
        private static T Wait<T>(T request) where T : CustomYieldInstruction
        {
            RunUntil(() => !request.keepWaiting);
            return request;
        }

        private CIGGameStart NewPlayer(string device, out string name)
        {
            var game = StartDevice(device);
            // "p" plus 12 hex digits of a GUID gives a 13-character name inside the 3 to 25 range,
            // and unique so tests on the shared server never collide.
            name = "p" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Assert.Null(Wait(game.Playernames.CreatePlayerName(name, Password)).Error);
            return game;
        }

        private static Dictionary<string, object> Dict(string key, object value)
        {
            return new Dictionary<string, object> { { key, value } };
        }

        [Fact]
        public void PlayerNameIsCreatedLinkedFromASecondInstallAndLoggedOut()
        {
            var a = StartDevice("a");
            // Registering the install first leaves it registered when NewPlayer starts device a
            // again.
            Assert.Null(Wait(a.Playernames.RegisterInstall()).Error);
            Assert.True(a.Playernames.IsInstallRegistered);
            string name;
            a = NewPlayer("a", out name);
            Assert.True(a.Playernames.IsLinkedToPlayerName && a.Playernames.IsPlayerLoggedIn);
            string player = a.Playernames.PlayerUuid, install = a.Playernames.InstallUuid;

            // Device b links to the same name and gets the same player UUID but its own install
            // UUID.
            var b = StartDevice("b");
            Assert.Null(Wait(b.Playernames.LinkToPlayerName(name, Password)).Error);
            Assert.Equal(player, b.Playernames.PlayerUuid);
            Assert.Equal(name, b.Playernames.PlayerName);
            Assert.NotEqual(install, b.Playernames.InstallUuid);
            Assert.False(Wait(b.Playernames.RequestPlayerAccessToken("friends")).Result.HasExpired);

            int logouts = 0;
            b.Playernames.LogoutEvent += () => logouts++;
            // Logging out fires LogoutEvent once and drops the refresh token, so the next player
            // token request fails with LostValidRefreshToken.
            b.Playernames.LogOutPlayer();
            Assert.Equal(1, logouts);
            Assert.Equal(PlayernameErrors.LostValidRefreshToken, Wait(b.Playernames.RequestPlayerAccessToken("friends")).Error);
            // ClearInstall removes both the install registration and the player link.
            b.Playernames.ClearInstall();
            Assert.False(b.Playernames.IsInstallRegistered || b.Playernames.IsLinkedToPlayerName);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TokenRequestsStartedTogetherWithOtherCredentialsEachGetTheirOwnToken()
        {
            string name;
            var names = NewPlayer("a", out name).Playernames;
            // Both requests are started before either is waited on; the player token scope carries
            // the install UUID ("read-write:" plus it), the install token's does not, so neither
            // request picks up the other's credentials.
            var player = names.RequestPlayerAccessToken("friends");
            var install = names.RequestInstallAccessToken("friends");
            Assert.Equal("read-write:" + names.InstallUuid, ((AccessToken)Wait(player).Result).Scope);
            Assert.Equal("read-write", ((AccessToken)Wait(install).Result).Scope);
        }

        [Fact]
        public void ATokenTypeInCapitalsIsAccepted()
        {
            var names = StartDevice("a").Playernames;
            Assert.Null(Wait(names.RegisterInstall()).Error);
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // The game's own downloads (the promo images) may come here too; only the token request is answered.
            Task.Run(() =>
            {
                // Connections are taken one at a time until the token request has been answered;
                // other requests get a 404.
                bool answered = false;
                while (!answered)
                {
                    using (var client = server.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        string line = reader.ReadLine();
                        // The request line alone decides whether this connection is the token
                        // request.
                        answered = line.StartsWith("POST /login/");
                        int length = 0;
                        // Headers run until the blank line; the 15 characters of "Content-Length:"
                        // are skipped and int.Parse accepts the leading space.
                        while ((line = reader.ReadLine()) != "")
                        {
                            length = line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase) ? int.Parse(line.Substring(15)) : length;
                        }
                        // The body is read and discarded so the request is fully consumed before
                        // the reply is written.
                        reader.ReadBlock(new char[length], 0, length);
                        // token_type is "Bearer" with a capital, the case under test; the reply's
                        // expires_in is 3600.
                        string body = answered ? "{\"access_token\":\"t\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"scope\":\"read-write\"}" : "";
                        client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + (answered ? "200 OK" : "404 Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
                    }
                }
            });
            // Only this request goes to the hand-made server; the finally block restores the
            // fixture URL and stops the listener.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                Assert.Equal("t", Wait(names.RequestInstallAccessToken("friends")).Result.Token);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
                server.Stop();
            }
        }

        [Fact]
        public void IsValidPlayernameAndIsValidPasswordCheckLengthAndCharacters()
        {
            var names = StartDevice("a").Playernames;
            // Expected: 2 characters fail, 3 and 25 pass, 26 fail, and the bracket in "ab[c" fails
            // on its character.
            Assert.Equal(new[] { false, true, true, false, false }, new[] { "ab", "abc", new string('n', 25), new string('n', 26), "ab[c" }.Select(names.IsValidPlayername));
            Assert.Equal(new[] { false, true }, new[] { "1234", "12345" }.Select(names.IsValidPassword));
        }

        [Fact]
        public void TakenNamesWrongPasswordsAndUnknownNamesAreRefusedByTheServer()
        {
            string name;
            NewPlayer("a", out name);
            var b = StartDevice("b").Playernames;
            // The upper-cased copy of a taken name is refused, so the taken check ignores case.
            Assert.Equal(PlayernameErrors.PlayernameTaken, Wait(b.CreatePlayerName(name.ToUpperInvariant(), Password)).Error);
            Assert.Equal(PlayernameErrors.WrongPassword, Wait(b.LinkToPlayerName(name, "wrong1")).Error);
            Assert.Equal(PlayernameErrors.UnknownPlayername, Wait(b.LinkToPlayerName(name + "x", Password)).Error);
            // None of the refusals leave b logged in or linked.
            Assert.False(b.IsPlayerLoggedIn || b.IsLinkedToPlayerName);
        }

        [Fact]
        public void AFailedRegistrationIsReportedAndCanBeRetried()
        {
            var names = StartDevice("a").Playernames;
            try
            {
                // Requests to this address fail, and both calls are expected to report NoInternet
                // rather than throw.
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1");
                Assert.Equal(PlayernameErrors.NoInternet, Wait(names.RegisterInstall()).Error);
                Assert.Equal(PlayernameErrors.NoInternet, Wait(names.CreatePlayerName("someone", Password)).Error);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", _server.Url);
            }
            Assert.Null(Wait(names.RegisterInstall()).Error);
            string first = names.InstallUuid;
            // A second registration is made without checking its result; only after ClearInstall
            // does registering give a new install UUID.
            Wait(names.RegisterInstall());
            names.ClearInstall();
            Assert.Null(Wait(names.RegisterInstall()).Error);
            Assert.True(names.IsInstallRegistered);
            Assert.NotEqual(first, names.InstallUuid);
        }

        [Fact]
        public void InvitedPlayerAcceptsAndTheInviterSeesTheNewFriendAndItsInfo()
        {
            string aName, bName;
            NewPlayer("a", out aName);
            var b = NewPlayer("b", out bName);
            Assert.Null(Wait(b.Friends.Invite(aName)).Error);
            Assert.Equal(new[] { aName }, b.Friends.Invited);

            // Device a is started again so its refresh sees b's invite; NewInviteEvent hands over
            // the invite list during RefreshLists.
            var a = StartDevice("a");
            IList<IFriend> invites = null;
            a.Friends.NewInviteEvent += list => invites = list;
            Assert.Null(Wait(a.Friends.RefreshLists()).Error);
            Assert.Equal(bName, Assert.Single(invites).FriendName);
            Assert.Null(Wait(a.Friends.Accept(invites[0])).Error);
            Assert.Empty(a.Friends.Invites);
            // The info nests gameName and gameData under a key; here "city" holds level 7.
            var info = Dict("city", new Dictionary<string, object> { { "gameName", "City" }, { "gameData", Dict("level", 7) } });
            Assert.Null(Wait(a.Friends.UpdateInfo(info)).Error);

            b = StartDevice("b");
            IList<IFriend> friends = null;
            b.Friends.NewFriendEvent += list => friends = list;
            Assert.Null(Wait(b.Friends.RefreshLists()).Error);
            Assert.Equal(aName, Assert.Single(friends).FriendName);
            // After Restart the friend and its info are read from local storage, and the level
            // comes back as the double 7.0.
            var kept = (Friend)Restart().Friends.Friends.Single();
            Assert.Equal(7.0, kept.GameInfoList["city"].Data["level"]);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BlockingUnblockingAndTakingInvitesBack()
        {
            string aName, bName;
            NewPlayer("a", out aName);
            var b = NewPlayer("b", out bName);
            Wait(b.Friends.Invite(aName));

            var a = StartDevice("a");
            Wait(a.Friends.RefreshLists());
            var fromB = a.Friends.Invites.Single();
            // Blocking moves b's name into BlockedPlayernames, and the next refresh no longer
            // brings b's invite back.
            Assert.Null(Wait(a.Friends.Block(fromB)).Error);
            Assert.Equal(new[] { bName }, a.Friends.BlockedPlayernames);
            Wait(a.Friends.RefreshLists());
            Assert.Empty(a.Friends.Invites);
            Assert.Null(Wait(a.Friends.Unblock(bName)).Error);
            Assert.Empty(a.Friends.BlockedPlayernames);
            Wait(a.Friends.Invite(bName));
            // RemoveInvite is given the entry for b and takes back a's own invite to b, leaving
            // Invited empty.
            Assert.Null(Wait(a.Friends.RemoveInvite(fromB)).Error);
            Assert.Empty(a.Friends.Invited);

            b = StartDevice("b");
            Wait(b.Friends.RefreshLists());
            Assert.Empty(b.Friends.Invites);
            Wait(b.Friends.Invite(aName));
            // RemoveAllInvites takes back every outgoing invite, so a sees none after its refresh.
            Assert.Null(Wait(b.Friends.RemoveAllInvites()).Error);
            Assert.Empty(b.Friends.Invited);

            a = StartDevice("a");
            Wait(a.Friends.RefreshLists());
            Assert.Empty(a.Friends.Invites);
        }

        [Fact]
        public void CallsWithoutALinkedLoggedInPlayerFail()
        {
            string name;
            var game = NewPlayer("a", out name);
            game.Playernames.ClearInstall();
            // Without a linked, logged-in player UpdateInfo returns null instead of a request,
            // while the other calls return a request carrying their error.
            Assert.Null(game.Friends.UpdateInfo(new Dictionary<string, object>()));
            Assert.Equal(FriendErrors.LostRefreshToken, Wait(game.Friends.RefreshLists()).Error);
            Assert.Equal(MessageErrors.PlayernamesNotLoggedIn, Wait(game.Messages.Inbox()).Error);
            Assert.Equal(InboxErrors.PlayernamesNotLoggedIn, Wait(game.Inbox.RefreshLists()).Error);
        }

        [Fact]
        public void MessageIsSentListedFetchedUpdatedAndMarkedAsRead()
        {
            string aName, bName;
            NewPlayer("a", out aName);
            var b = NewPlayer("b", out bName);
            string to = b.Playernames.PlayerUuid;
            var a = StartDevice("a");
            // The message is addressed to b's player UUID with the type "Note".
            Assert.Null(Wait(a.Messages.SendMessage(new Message(to, "Note", Dict("text", "hi")))).Error);

            b = StartDevice("b");
            var inbox = Wait(b.Messages.Inbox());
            Assert.Null(inbox.Error);
            var note = Assert.Single(inbox.Result);
            Assert.Equal("hi", note.Data["text"]);
            // Inbox filters by type: "Note" finds the message, "Other" nothing.
            Assert.Single(Wait(b.Messages.Inbox("Note")).Result);
            Assert.Empty(Wait(b.Messages.Inbox("Other")).Result);
            Assert.Null(Wait(b.Messages.UpdateMessage(note, Dict("text", "seen"))).Error);
            var fetched = Wait(b.Messages.GetMessage(note)).Result;
            Assert.Equal(new object[] { 2, "seen" }, new object[] { fetched.Version, fetched.Data["text"] });
            // The update bumped the version to 2, so updating with the version 1 copy is refused
            // with ConcurrencyError.
            Assert.Equal(MessageErrors.ConcurrencyError, Wait(b.Messages.UpdateMessage(note, Dict("text", "late"))).Error);
            // A bare object as a data value is expected to fail with GeneralError.
            Assert.Equal(MessageErrors.GeneralError, Wait(b.Messages.UpdateMessage(fetched, Dict("text", new object()))).Error);
            // Once marked as read, the message leaves the inbox.
            Assert.Null(Wait(b.Messages.MarkAsRead(note)).Error);
            Assert.Empty(Wait(b.Messages.Inbox()).Result);
        }

        [Fact]
        public void ServerStorageIsCreatedOnceThenUpdatedAndOnAConflictTakesTheServerCopy()
        {
            string name;
            var game = NewPlayer("a", out name);
            var storage = game.SSPStorages.Get("Town");
            storage.Contents["level"] = 1;
            // The first send creates the server copy and the second updates it, so the "Town"
            // message stands at version 2 holding 2.0.
            Assert.Null(Wait(storage.TrySendToServer()).Error);
            storage.Contents["level"] = 2;
            Assert.Null(Wait(storage.TrySendToServer()).Error);
            var stored = Assert.Single(Wait(game.Messages.Inbox("Town")).Result);
            Assert.Equal(new object[] { 2, 2.0 }, new object[] { stored.Version, stored.Data["level"] });

            // The same storage on another device, sending at the same time: both read version 2.
            var other = new SSPStorage("Town", Dict("level", 3), game.Messages, game.Playernames);
            storage.Contents["level"] = 4;
            var first = storage.TrySendToServer();
            var second = other.TrySendToServer();
            // Both sends are started before the sleep and the waits, so both read version 2 before
            // either writes.
            Thread.Sleep(300);
            Wait(first);
            Wait(second);
            Assert.Equal(MessageErrors.ConcurrencyError, Assert.Single(new[] { first.Error, second.Error }, e => e != null));
            Assert.Equal(Convert.ToDouble(storage.Contents["level"]), Convert.ToDouble(other.Contents["level"]));
        }

        [Fact]
        public void GiftIsSentOncePerFriendListedInTheFriendsInboxAndClaimedOnce()
        {
            string aName, bName;
            NewPlayer("a", out aName);
            var b = NewPlayer("b", out bName);
            // The friend is built by hand from b's UUID and name; no friend list is needed to
            // send.
            var friend = new Friend(b.Playernames.PlayerUuid, bName, new Dictionary<string, GameInfo>());
            var a = StartDevice("a");
            var gift = new Gift(Guid.NewGuid().ToString(), aName, "cash", 5);
            Assert.Null(Wait(a.Gifts.SendGift(gift, friend)).Error);
            // A second gift to the same friend, even with another id, is refused with MaxReached.
            Assert.Equal(GiftErrors.MaxReached, Wait(a.Gifts.SendGift(new Gift("other", aName, "cash", 5), friend)).Error);

            b = StartDevice("b");
            var inbox = Wait(b.Inbox.RefreshLists());
            Assert.Null(inbox.Error);
            var received = Assert.Single(inbox.Result.gifts);
            // The amount 5 comes back from the server as a long.
            Assert.Equal(new object[] { gift.GiftId, 5L }, new object[] { received.GiftId, ((Gift)received).Amount });
            Assert.Single(Wait(b.Gifts.ClaimGifts(inbox.Result.gifts)).Result);
            // A gift already claimed is not claimed again, and after a restart the gift inbox is
            // empty.
            Assert.Empty(Wait(b.Gifts.ClaimGifts(new List<IGift> { received })).Result);
            Assert.Empty(Wait(Restart().Gifts.Inbox()).Result);
            Assert.Empty(Errors);
        }

        [Fact]
        public void GiftsSentFromThisDeviceCountAgainstTheLimitFor24Hours()
        {
            var gifts = StartDevice("a").Gifts;
            var sent = new Dictionary<string, object>();
            // The per-device record of sent gifts is written straight into Forever storage, keyed
            // by friend, with times in the format below.
            Storage.Get(StorageLifecycle.Forever).GetDictionary("giftController")["PlayerIndependentSendGifts"] = sent;
            Func<double, string> hoursAgo = h => DateTime.UtcNow.AddHours(-h).ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
            var x = new Friend("x", "x", new Dictionary<string, GameInfo>());
            var y = new Friend("y", "y", new Dictionary<string, GameInfo>());
            // x was sent a gift 23 hours ago and is refused; y has no entry and may get one.
            sent["x"] = hoursAgo(23);
            Assert.False(gifts.CanSendGift(x));
            Assert.True(gifts.CanSendGift(y));
            // After SetGiftVariables(5, 1), y is refused too while the 23-hour entry for x still
            // counts.
            gifts.SetGiftVariables(5, 1);
            Assert.False(gifts.CanSendGift(y));
            // At 24.01 hours x's entry has left the 24-hour window, so both may get a gift again.
            sent["x"] = hoursAgo(24.01);
            Assert.True(gifts.CanSendGift(x) && gifts.CanSendGift(y));
        }

        [Fact]
        public void GiftEntriesStoredAsAnotherCollectionAreStartedAnew()
        {
            string name;
            var game = NewPlayer("a", out name);
            // Each stored gift collection is replaced with the other kind of collection; the
            // controller must start them anew, so sending is allowed and a claim succeeds.
            var ssp = game.SSPStorages.Get("SSP_Gift_Storage").Contents;
            ssp["Claimed_Gifts"] = new Dictionary<string, object>();
            ssp["Sent_Gifts"] = new List<object>();
            Storage.Get(StorageLifecycle.Forever).GetDictionary("giftController")["PlayerIndependentSendGifts"] = new List<object>();
            Assert.True(game.Gifts.CanSendGift(new Friend("x", "x", new Dictionary<string, GameInfo>())));
            var gift = new Gift(Guid.NewGuid().ToString(), name, "cash", 5);
            Assert.Single(Wait(game.Gifts.ClaimGifts(new List<IGift> { gift })).Result);
        }

        [Fact]
        public void ScoreIsRankedAndTheBoardsAreFetchedGloballyAndPerCountry()
        {
            string name;
            var game = NewPlayer("a", out name);
            var boards = game.Leaderboards;
            string install = game.Playernames.InstallUuid;
            Func<string, int, ScoreRecord> record = (sagid, score) =>
            {
                var r = new ScoreRecord { Username = name, Sauid = game.Playernames.PlayerUuid, Sagid = sagid, GameUuid = "game", CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName, PrimaryScore = score };
                r.Signature = boards.SignRecord(r, "board secret");
                return r;
            };
            // A hundred other installs above the player, whose own record then ranks 101st.
            Wait(boards.UpdateScore(record("top0", 2000)));
            Enumerable.Range(1, 99).Select(i => boards.UpdateScore(record("top" + i, 2000 - i))).ToList().ForEach(r => Wait(r));
            Wait(boards.UpdateScore(record(install, 10)));
            Assert.Equal(new[] { 101, 101 }, new[] { boards.GlobalRank, boards.CountryRank });

            Wait(boards.UpdateLeaderboards());
            var me = new LeaderboardEntry { Sagid = install };
            // The top board holds 100 entries with top0 first; the local boards include the player
            // at 101, and the country one survives a restart.
            Assert.Equal(new[] { 100, 1 }, new[] { boards.GetGlobalTop().Count, boards.GetGlobalTop().GetRank(new LeaderboardEntry { Sagid = "top0" }) });
            Assert.Equal(100, boards.GetCountryTop().Count);
            Assert.Equal(101, boards.GetGlobalLocal().GetRank(me));
            Assert.Equal(101, boards.GetCountryLocal().GetRank(me));
            Assert.Equal(101, Restart().Leaderboards.GetCountryLocal().GetRank(me));
            Assert.Empty(Errors);
        }

        [Fact]
        public void RecordsAreSignedWithHmacSha256OfTheirFields()
        {
            var boards = StartDevice("a").Leaderboards;
            var r = new ScoreRecord { PrimaryScore = 5, SecondaryScore = 4, TertiaryScore = 3, QuaternaryScore = 2, CountryCode = "nl", GameUuid = "g", Sagid = "s" };
            foreach (var secret in new[] { "short", new string('k', 100) })
            {
                // The signed text is the four scores, country, game and sagid joined, then "2";
                // the 100-character secret is longer than the 64-byte HMAC-SHA256 block, so that
                // key is hashed first.
                var expected = new HMACSHA256(Encoding.ASCII.GetBytes(secret)).ComputeHash(Encoding.ASCII.GetBytes("5432nlgs2"));
                Assert.Equal(Convert.ToBase64String(expected), boards.SignRecord(r, secret));
            }
        }

        [Fact]
        public void BoardIsReorderedUpdatedAndShrunkAroundAPlayer()
        {
            Comparison<LeaderboardEntry> byScore = (x, y) => y.PrimaryScore.CompareTo(x.PrimaryScore);
            // Entries s0 to s19 score their own index, so sorting by descending score puts s19 at
            // rank 1 and s0 at rank 20.
            var entries = Enumerable.Range(0, 20).Select(i => new LeaderboardEntry("s" + i, "p" + i, i, 0, 0, 0, 0, false)).ToList();
            var board = new Leaderboard(20, 1, entries).ReOrder(byScore);
            Assert.Equal(new[] { 1, 20 }, new[] { board.GetRank(entries[19]), board.GetRank(entries[0]) });
            // "new" at 100 goes first and s5, raised to 50, second; the board stays at 20 entries,
            // so s0 falls off and its rank reads 0.
            board.UpdateRecord("new", "n", 100, 0, 0, 0, byScore);
            board.UpdateRecord("s5", "p5", 50, 0, 0, 0, byScore);
            Assert.Equal(new[] { "new", "s5", "s19" }, board.Records.Take(3).Select(e => e.Sagid));
            Assert.Equal(new[] { 20, 0 }, new[] { board.Count, board.GetRank(entries[0]) });

            // The order is new, s5, s19 down to s6, then s4 to s1, so s10 is 12th; keeping 3 on
            // each side leaves ranks 9 to 15, 7 entries, first rank 9.
            board.ShrinkBoardAround("s10", 3, byScore);
            Assert.Equal(new[] { 7, 9, 12 }, new[] { board.Count, board.FirstRank, board.GetRank(entries[10]) });
        }
    }
}
