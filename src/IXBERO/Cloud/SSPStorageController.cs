/*
 * Caches one SSPStorage per key, each over a dictionary held inside the shared storage dictionary,
 * so both see the same live object. The first Get for a key creates or repairs that entry; later
 * calls return the cached instance.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud
{
    /// <summary>
    /// Hands out one SSPStorage per key, each over its own dictionary under that key in the given
    /// storage, synced through the message controller.
    /// </summary>
    public class SSPStorageController : ISSPStorageController
    {
        private IMessageController _messageController;
        private IPlayernameController _playernames;
        private Dictionary<string, object> _storage;
        /// <summary>
        /// No entry is ever removed, so each key's SSPStorage lives as long as the controller.
        /// </summary>
        private Dictionary<string, SSPStorage> _sspStorages = new Dictionary<string, SSPStorage>();

        public SSPStorageController(IMessageController messageController, IPlayernameController playernames, Dictionary<string, object> storage)
        {
            _messageController = messageController;
            _playernames = playernames;
            _storage = storage;
        }

        public SSPStorage Get(string storageKey)
        {
            if (!_sspStorages.ContainsKey(storageKey))
            {
                // A missing entry, or one holding any other type, is replaced with an empty
                // dictionary, and the old value is lost.
                if (!(_storage.ContainsKey(storageKey) && _storage[storageKey] is Dictionary<string, object>))
                {
                    _storage[storageKey] = new Dictionary<string, object>();
                }
                _sspStorages[storageKey] = new SSPStorage(storageKey, (Dictionary<string, object>)_storage[storageKey], _messageController, _playernames);
            }
            return _sspStorages[storageKey];
        }
    }
}
