/*
 * Tracks gifts between friends: it sends gift messages through the message controller, reads
 * incoming gift messages, and remembers which gift IDs were claimed and whom the player gifted in
 * the last 24 hours. Claimed IDs and per-player sent records live in one SSP storage object
 * fetched lazily by key. A second sent-gift record sits in the dictionary passed to the
 * constructor, and a send is blocked if either store says so. Public methods wrap coroutines in
 * CloudRequest objects. Sending first pushes the gift storage to the server, then checks limits,
 * sends, and only then records the friend.
 */
using IXBERO.Cloud.Extensions;
using IXBERO.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace IXBERO.Cloud
{
    public class GiftController

    {
        public long GiftCurrencyAmount
        {
            get { return _giftCurrencyAmount; }
        }
        /// <summary>
        /// The list of gifts that the user has not yet claimed.
        /// </summary>
        public List<IGift> Gifts
        {
            get { return _gifts; }
        }
        /// <summary>
        /// Key under which the storage controller holds this controller's SSP storage;
        /// CurrentStorage and CoRefreshOutbox must use the same key.
        /// </summary>
        private const string GiftController_SSPStorageKey = "SSP_Gift_Storage";
        private const string SSP_Gift_ClaimedGiftsKey = "Claimed_Gifts";
        private const string Sent_Gifts_Key = "Sent_Gifts";
        public const string Gift_MessageType = "Gift";        
        private const int ExpireSentGiftsHours = 24;

        private SSPStorage _sspStorage;
        private ISSPStorageController _storageController;
        private IMessageController _messageController;
        private IPlayernameController _playernameController;
        /// <summary>
        /// Defaults used until SetGiftVariables replaces them; the send limit caps how many friends
        /// can be gifted within the 24-hour window.
        /// </summary>
        private long _giftCurrencyAmount = 5;
        private long _giftSendLimit = 5; //per day

        /// <summary>
        /// The caller's dictionary is kept by reference, so sent-gift entries written here count
        /// against the limit apart from the current player's SSP storage.
        /// </summary>
        private Dictionary<string, object> _playerIndependentStorage;

        /// <summary>
        /// Accessor to get the current SSPStorage dictionary.
        /// Required since this object is initialized before the SSPStorageController has loaded the player storage.
        /// </summary>
        private IDictionary<string, object> CurrentStorage
        {
            get
            {
                if (_sspStorage == null)
                {
                    _sspStorage = _storageController.Get(GiftController_SSPStorageKey);
                }

                return _sspStorage.Contents;
            }
        }

        private List<object> ClaimedGifts
        {
            get
            {
                // A missing or mistyped entry is replaced with an empty list, so the cast below
                // cannot fail; entries are GiftId strings held as objects.
                if (!CurrentStorage.ContainsKey(SSP_Gift_ClaimedGiftsKey) || !(CurrentStorage[SSP_Gift_ClaimedGiftsKey] is List<object>))
                {
                    CurrentStorage[SSP_Gift_ClaimedGiftsKey] = new List<object>();
                }

                return (List<object>)CurrentStorage[SSP_Gift_ClaimedGiftsKey];
            }
            set
            {
                CurrentStorage[SSP_Gift_ClaimedGiftsKey] = value;
            }
        }

        private const string PlayerIndependentSendGifts_Key = "PlayerIndependentSendGifts";

        
        private Dictionary<string, object> PlayerIndependentSentGifts
        {
            get
            {
                // Same repair as ClaimedGifts: a missing or mistyped entry becomes an empty
                // dictionary keyed by friend AccountUuid with timestamp strings as values.
                if (!_playerIndependentStorage.ContainsKey(PlayerIndependentSendGifts_Key) || !(_playerIndependentStorage[PlayerIndependentSendGifts_Key] is Dictionary<string, object>))
                {
                    _playerIndependentStorage[PlayerIndependentSendGifts_Key] = new Dictionary<string, object>();
                }

                return (Dictionary<string, object>)_playerIndependentStorage[PlayerIndependentSendGifts_Key];
            }
            set { 
                _playerIndependentStorage[PlayerIndependentSendGifts_Key] = value;
            }
        }

        /// <summary>
        /// Writes the same UTC timestamp to both stores so either one can block a repeat send.
        /// An entry the friend already has (two sends started together) takes the new time.
        /// </summary>
        private void AddSentGift(IFriend friend)
        {
            // The format must match the one RemoveOldSentGifts passes to ParseExact, which throws
            // on any other format.
            var sentGiftString = DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);

            SentGifts[friend.AccountUuid] = sentGiftString;
            PlayerIndependentSentGifts[friend.AccountUuid] = sentGiftString;
        }

        private Dictionary<string, object> SentGifts
        {
            get
            {
                if (!CurrentStorage.ContainsKey(Sent_Gifts_Key) || !(CurrentStorage[Sent_Gifts_Key] is Dictionary<string, object>))
                {
                    CurrentStorage[Sent_Gifts_Key] = new Dictionary<string, object>();
                }

                return (Dictionary<string, object>)CurrentStorage[Sent_Gifts_Key];
            }
            set
            {
                CurrentStorage[Sent_Gifts_Key] = value;
            }
        }

        private List<IGift> _gifts = new List<IGift>();

        public GiftController(ISSPStorageController storageController, IMessageController messageController, IPlayernameController playernameController, Dictionary<string, object> playerIndependentStorage) 
        {
            _storageController = storageController;
            _messageController = messageController;
            _playernameController = playernameController;
            _playerIndependentStorage = playerIndependentStorage;
        }

        public void SetGiftVariables(long currencyAmount, long sendLimit)
        {
            _giftCurrencyAmount = currencyAmount;
            _giftSendLimit = sendLimit;
        }

        /// <summary>
        /// Requests the gifts sent to the player.
        /// </summary>
        /// <returns>A CloudRequest containing a list of new IGift objects, or a single GiftErrors error.</returns>
        public CloudRequest<IList<IGift>, GiftErrors?> Inbox()
        {
            return new CloudRequest<IList<IGift>, GiftErrors?>(CoInbox());
        }
        /// <summary>
        /// Refreshes the list of gifts sent to your friends.
        /// </summary>
        public CloudRequest<GiftErrors?> RefreshOutbox()
        {
            return new CloudRequest<GiftErrors?>(CoRefreshOutbox());
        }

        /// <summary>
        /// Marks the given gifts as claimed and stores the newly claimed ones on the server.
        /// </summary>
        public CloudRequest<IList<IGift>, MessageErrors?> ClaimGifts(IList<IGift> allGifts)
        {
            List<IGift> newlyClaimedGifts = new List<IGift>();

            // IDs are added as they are found, so two gifts with the same GiftId in allGifts yield
            // only one newly claimed gift. Reading ClaimedGifts here also loads _sspStorage, which
            // CoClaimGifts then pushes.
            foreach (IGift gift in allGifts)
            {
                if (!ClaimedGifts.Contains(gift.GiftId))
                {
                    newlyClaimedGifts.Add(gift);
                    ClaimedGifts.Add(gift.GiftId);
                }
            }

            // With nothing new to claim there is no server round trip, and the caller still gets a
            // request that completes with an empty list.
            if (newlyClaimedGifts.Count > 0)
            {
                return new CloudRequest<IList<IGift>, MessageErrors?>(CoClaimGifts(newlyClaimedGifts));
            } else
            {
                return new CloudRequest<IList<IGift>, MessageErrors?>(DontCoClaimGifts());
            }
        }

        public CloudRequest<GiftErrors?> SendGift(IGift gift, IFriend friend)
        {
            return new CloudRequest<GiftErrors?>(CoSendGift(gift, friend));
        }

        /// <summary>
        /// Expired entries are pruned first so the counts below reflect only the last 24 hours.
        /// With a limit of 5, five live entries in either store block every send, and any entry for
        /// this friend blocks a repeat.
        /// </summary>
        public bool CanSendGift(IFriend friend)
        {
            RemoveOldSentGifts();

            if (SentGifts.Count >= _giftSendLimit || PlayerIndependentSentGifts.Count >= _giftSendLimit)
            {
                return false;
            }

            if (SentGifts.ContainsKey(friend.AccountUuid) || PlayerIndependentSentGifts.ContainsKey(friend.AccountUuid))
            {
                return false;
            }

            return true;
        }

        #region Coroutines
        private IEnumerator CoSendGift(IGift gift, IFriend friend)
        {
            // The gift storage is synced to the server first, and a sync error is reported as this
            // request's error, mapped to GiftErrors.
            var refreshCall = RefreshOutbox();
            yield return refreshCall;

            if (refreshCall.Error != null)
            {
                yield return new YieldError<GiftErrors?>(refreshCall.Error);
            }

             // Checked after the sync: a full quota or an existing entry for this friend is
             // reported as MaxReached.
             if (!CanSendGift(friend))
            {
                yield return new YieldError<GiftErrors?>(GiftErrors.MaxReached);
            }

            // The gift's stored form travels as the message data, tagged with Gift_MessageType so
            // CoInbox can ask for gift messages only.
            var sendCall = _messageController.SendMessage(new Message(friend.AccountUuid, Gift_MessageType, gift.ToStorage()));
            yield return sendCall;

            if (sendCall.Error != null)
            {
                yield return new YieldError<GiftErrors?>(MapErrorType(sendCall.Error.Value));
            }

            // Recorded only after the send result has been checked, so the friend counts against
            // the limit once the message is out.
            AddSentGift(friend);
        }

        private void RemoveOldSentGifts()
        {
            
            // Drops entries whose timestamp is 24 hours or more old: a gift sent at 10:00 UTC is
            // still present at 09:59 the next day (23.98 hours) and gone at 10:00. Parsed values
            // carry no time zone kind, but subtracting them from UtcNow works because both sides
            // are UTC clock times.
            SentGifts.RemoveAll(kvp =>
            {
                var parsed = DateTime.ParseExact((string)kvp.Value, "MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                return (DateTime.UtcNow - parsed).TotalHours >= ExpireSentGiftsHours;
            });

            PlayerIndependentSentGifts.RemoveAll(kvp =>
            {
                var parsed = DateTime.ParseExact((string)kvp.Value, "MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                return (DateTime.UtcNow - parsed).TotalHours >= ExpireSentGiftsHours;
            });

        }

        /// <summary>
        /// Waits for the user to request their gifts.
        /// Returns those gifts, but only claims them if the game calls ClaimGifts().
        /// </summary>
        private IEnumerator CoInbox()
        {
            // Only messages of the gift type are requested; an inbox error is converted from
            // MessageErrors to GiftErrors.
            var inboxCall = _messageController.Inbox(Gift_MessageType);
            yield return inboxCall;

            if (inboxCall.Error != null)
            {
                yield return new YieldError<GiftErrors?>(MapErrorType(inboxCall.Error.Value));

            }

            // The Gifts list is cleared and refilled in place, so the list returned below is the
            // same object the Gifts property exposes, and it changes again on the next call.
            Gifts.Clear();

            foreach (IReceivedMessage message in inboxCall.Result)
            {
                // The constructor values are overwritten when FromStorage reads the message data.
                Gift gift = new Gift("", "", "", -1);

                gift.FromStorage(message.Data);

                bool alreadyClaimed = ClaimedGifts.Contains(gift.GiftId);
                // Gifts sent from this install are skipped, as are IDs already in ClaimedGifts;
                // nothing is marked as claimed here.
                bool sentFromMe = message.FromInstallUuid == _playernameController.InstallUuid;

                if (!alreadyClaimed && !sentFromMe)
                {
                    Gifts.Add(gift);
                }                
            }

            yield return new YieldResult<IList<IGift>>(Gifts);
        }

        /// <summary>
        /// Sends the gift storage to the server.
        /// </summary>
        private IEnumerator CoRefreshOutbox()
        {
            // Fetches the storage by key from the controller rather than the cached _sspStorage,
            // then pushes it; no local state changes.
            var storageCall = _storageController.Get(GiftController_SSPStorageKey).TrySendToServer();
            yield return storageCall;


            if (storageCall.Error != null)
            {
                yield return new YieldError<GiftErrors?>(MapErrorType(storageCall.Error.Value));
            }
        }


        /// <summary>
        /// Returns an empty list of claimed gifts.
        /// </summary>
        private IEnumerator DontCoClaimGifts()
        {
            yield return new YieldResult<IList<IGift>>(new List<IGift>());            
        }


        /// <summary>
        /// Removes the newlyClaimedGifts IDs from the local list of ClaimedGifts if the server returns an error.
        /// </summary>
        private IEnumerator CoClaimGifts(List<IGift> newlyClaimedGifts)
        {
            // ClaimGifts added these IDs to ClaimedGifts before this push; if it fails, every ID
            // that matches a newly claimed gift is removed again so a later ClaimGifts can retry
            // them.
            var sendCall = _sspStorage.TrySendToServer();
            yield return sendCall;

            if (sendCall.Error != null)
            {
                ClaimedGifts.RemoveAll(element => newlyClaimedGifts.Find(giftEl => giftEl.GiftId == (string)element) != null);
                yield return new YieldError<MessageErrors?>(MessageErrors.GeneralError);
            }

            yield return new YieldResult<IList<IGift>>(newlyClaimedGifts);
        }
        private IEnumerator CoClaimGift(IGift gift)
        {

            // Single-gift form: it adds the ID, pushes storage, and takes the ID back out if the
            // push fails.
            if (ClaimedGifts.Contains(gift.GiftId))
            {
                yield return new YieldError<GiftErrors?>(GiftErrors.AlreadyClaimed);
            } else
            {
                ClaimedGifts.Add(gift.GiftId);
                var sendCall = _sspStorage.TrySendToServer();
                yield return sendCall;

                if (sendCall.Error != null)
                {
                    ClaimedGifts.Remove(gift.GiftId);
                    yield return new YieldError<GiftErrors?>(GiftErrors.GeneralError);
                }
            }
        }
        #endregion

        /// <summary>
        /// Any MessageErrors value without its own case becomes GeneralError.
        /// </summary>
        private GiftErrors MapErrorType(MessageErrors input)
        {
            switch (input)
            {
                case MessageErrors.ConcurrencyError:
                    return GiftErrors.ConcurrencyError;
                case MessageErrors.GeneralError:
                    return GiftErrors.GeneralError;
                case MessageErrors.NoInternet:
                    return GiftErrors.NoInternet;
                case MessageErrors.PlayernamesNotLoggedIn:
                    return GiftErrors.PlayernamesNotLoggedIn;
                default:
                    return GiftErrors.GeneralError;
            }
        }
    }
}
