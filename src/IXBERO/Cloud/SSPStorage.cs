/*
 * Keeps a key-value dictionary in step with a server-side message store, treating the first inbox
 * message under the storage key as the server copy. Sending creates that message when none exists
 * and updates it otherwise. On a concurrency conflict the local dictionary is overwritten with the
 * server's version before the conflict is reported. The dictionary passed to the constructor is
 * changed in place, so other holders of it see these changes.
 */
using System.Collections.Generic;
using IXBERO.Cloud.Boomlagoon.JSON;

namespace IXBERO.Cloud
{
    public class SSPStorage
    {
        private IMessageController _messageController;
        private IPlayernameController _playernames;
        private Dictionary<string, object> _storage;
        private string _storageKey;

        /// <summary>
        /// The setter copies entries into the existing dictionary instead of swapping the
        /// reference, so the instance the caller passed in stays the one in use.
        /// </summary>
        public Dictionary<string, object> Contents
        {
            get { return _storage; }
            private set
            {
                Dictionary<string, object> c = Contents;
                c.Clear();
                foreach (KeyValuePair<string, object> pair in value)
                {
                    c.Add(pair.Key, pair.Value);
                }
            }
        }

        public SSPStorage(string storageKey, Dictionary<string, object> storage, IMessageController messageController, IPlayernameController playernameController)
        {
            _storageKey = storageKey;
            _messageController = messageController;
            _playernames = playernameController;

            _storage = storage;
        }

        public CloudRequest<MessageErrors?> TrySendToServer()
        {
            return new CloudRequest<MessageErrors?>(CoTrySendToServer());
        }

        private System.Collections.IEnumerator CoTrySendToServer()
        {
            // Lists the messages under the storage key; the first one, if any, is taken as the
            // server copy.
            var inboxCall = _messageController.Inbox(_storageKey);
            yield return inboxCall;
            if (inboxCall.Error != null)
            {
                yield return new YieldError<MessageErrors?>(inboxCall.Error);
            }

            if (inboxCall.Result.Count == 0)
            {
                // No server copy exists yet, so a new message tagged with the player's UUID is
                // created from the local contents.
                var newMessageCall = _messageController.SendMessage(new Message(_playernames.PlayerUuid, _storageKey, Contents));
                yield return newMessageCall;
                if (newMessageCall.Error != null)
                {
                    yield return new YieldError<MessageErrors?>(newMessageCall.Error);
                }
            }
            else
            {
                var storageMessage = inboxCall.Result[0];
                var newMessageCall = _messageController.UpdateMessage(storageMessage, Contents);
                yield return newMessageCall;
                if (newMessageCall.Error != null)
                {
                    // A concurrency error means the server copy changed after it was read; the
                    // newer version is fetched and replaces the local contents, and the call still
                    // ends with ConcurrencyError, leaving any retry to the caller.
                    if (newMessageCall.Error == MessageErrors.ConcurrencyError)
                    {
                        var fetchNewVersionCall = _messageController.GetMessage(storageMessage);
                        yield return fetchNewVersionCall;
                        if (fetchNewVersionCall.Error != null)
                        {
                            yield return new YieldError<MessageErrors?>(fetchNewVersionCall.Error);
                        }

                        Contents.Clear();
                        foreach (var item in fetchNewVersionCall.Result.Data)
                        {
                            Contents.Add(item.Key, item.Value);
                        }
                        yield return new YieldError<MessageErrors?>(MessageErrors.ConcurrencyError);
                    }
                    else
                    {
                        yield return new YieldError<MessageErrors?>(newMessageCall.Error);
                    }
                }
            }
        }
    }
}
