using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// Keeps its object's data in the storage dictionary under StorageKey: Serialize sends
    /// "OnSerialize" with it to the object's components, Deserialize sends "OnDeserialize" and then
    /// "OnDeserialized". While enabled it also serializes whenever the storage is saved.
    /// </summary>
    public class Serializing : MonoBehaviour
    {
        public string StorageKey;
        public StorageLifecycle StorageLifecycle = StorageLifecycle.Game;

        private Storage _syncedStorage;

        private void OnEnable()
        {
            _syncedStorage = Storage.Get(StorageLifecycle);
            _syncedStorage.OnSync += OnSync;
        }

        private void OnDisable()
        {
            if (_syncedStorage != null)
            {
                _syncedStorage.OnSync -= OnSync;
                _syncedStorage = null;
            }
        }

        private void OnSync()
        {
            if (!string.IsNullOrEmpty(StorageKey))
            {
                Serialize();
            }
        }

        public void Serialize()
        {
            SendMessage("OnSerialize", Values, SendMessageOptions.DontRequireReceiver);
        }

        public void Deserialize()
        {
            SendMessage("OnDeserialize", Values, SendMessageOptions.DontRequireReceiver);
            SendMessage("OnDeserialized", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Drops the stored data; the object saves nothing more until it gets a new key.
        /// </summary>
        public void Delete()
        {
            if (StorageKey != null)
            {
                Storage.Get(StorageLifecycle).Root.Remove(StorageKey);
            }
            StorageKey = null;
        }

        /// <summary>
        /// Moves the stored data to newKey, replacing whatever was kept there.
        /// </summary>
        public void Rename(string newKey)
        {
            Dictionary<string, object> root = Storage.Get(StorageLifecycle).Root;
            object values;
            if (StorageKey != null && root.TryGetValue(StorageKey, out values))
            {
                root.Remove(StorageKey);
                root[newKey] = values;
            }
            StorageKey = newKey;
        }

        private Dictionary<string, object> Values
        {
            get { return Storage.Get(StorageLifecycle).GetDictionary(StorageKey); }
        }
    }
}
