/*
 * Stores a plain singleton's state inside a Storage root entry named by GetStorageKey, with a
 * "dictionary" part behind GetValue and SetValue and a "fields" part mirroring fields marked with
 * PersistentAttribute. The protected constructor runs when Singleton<T>.Instance first creates the
 * object. It picks the Storage for GetLifecycle and calls LoadState, which restores saved fields
 * or builds a new entry and runs OnNewGameState. SyncToStorage is hooked to the storage's OnSync
 * event and copies marked fields back by reflection on every sync.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;

namespace LanvoRix
{
    public abstract class StatefulSingleton<T> : Singleton<T> where T : StatefulSingleton<T>, new()
    {
        /// <summary>
        /// The two sub-entry names match those AbstractState uses, giving both the same saved
        /// layout.
        /// </summary>
        const string DictionaryKey = "dictionary";
        const string FieldsKey = "fields";

        /// <summary>
        /// Root entry taken from or placed in _storage.Root under GetStorageKey; changes to it and
        /// its sub-dictionaries are changes to that stored entry.
        /// </summary>
        Dictionary<string, object> _persistent;
        Dictionary<string, object> _persistentDictionary;
        Dictionary<string, object> _persistentFields;
        /// <summary>
        /// Built on the first sync by ReflectOnPersistentFields and reused afterwards.
        /// </summary>
        List<RuntimeFieldHandle> _persistentFieldHandles;

        public static FieldInfo GetFieldFromHandle(RuntimeFieldHandle handle)
        {
            return FieldInfo.GetFieldFromHandle(handle);
        }

        Storage _storage;
        /// <summary>
        /// True only while OnNewGameState runs, so its SetValue calls store values without events.
        /// </summary>
        protected bool _isNewState;
        protected abstract void OnNewGameState();

        /// <summary>
        /// GetStorageKey, GetLifecycle and OnNewGameState run here, in the base constructor.
        /// Derived field initializers have already run but the derived constructor body has not, so
        /// anything that body assigns is set after loading and overrides restored values.
        /// </summary>
        protected StatefulSingleton()
        {
            _storage = Storage.Get(GetLifecycle());
            LoadState();
        }

        #region EventHandling
        public delegate void ValueChangedHandler(string key, object oldValue, object newValue);
        public delegate void AnyValueChangedHandler();

        public event ValueChangedHandler ValueChangedEvent;
        public event AnyValueChangedHandler AnyValueChangedEvent;

        public void FireValueChangedHandler(string key, object oldValue, object newValue)
        {
            if (ValueChangedEvent != null)
                ValueChangedEvent(key, oldValue, newValue);
            
            if (AnyValueChangedEvent != null)
                AnyValueChangedEvent();
        }

        public void FireAnyValueChangedEvent()
        {
            if (AnyValueChangedEvent != null)
                AnyValueChangedEvent();
        }
        #endregion

        // Expose a public getter to access the otherwise private nested persistent dictionary.
        public Dictionary<String, object> Persistent
        {
            // Public here, so outside code can read and write the dictionary directly; such writes
            // bypass SetValue and raise no events.
            get
            {
                // Creates and caches the "dictionary" entry on first use if the cache is empty.
                if (_persistentDictionary == null)
                {
                    if (!_persistent.ContainsKey(DictionaryKey))
                    {
                        _persistent.Add(DictionaryKey, new Dictionary<String, object>());
                    }
                    _persistentDictionary = (Dictionary<String, object>)_persistent[DictionaryKey];
                }
                return _persistentDictionary;
            }
        }

        public virtual object GetValue(String key)
        {
            // A missing key returns null, the same as a stored null.
            return GetValue(key, null);
        }

        public virtual object GetValue(String key, object defaultValue)
        {
            object value;

            // A stored null is returned as null, not replaced by the default.
            if (!Persistent.TryGetValue(key, out value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Example: with "level" missing, SetValue("level", 1) stores 1 and raises
        /// ValueChangedEvent("level", null, 1); repeating the call changes nothing, since
        /// object.Equals of two boxed 1s is true.
        /// </summary>
        public virtual void SetValue(String key, object value)
        {
            if (_isNewState)
            {
                Persistent[key] = value;
                return;
            }

            object oldValue;
            if (!Persistent.TryGetValue(key, out oldValue))
            {
                oldValue = null;
            }

            if (!Object.Equals(oldValue, value))
            {
                Persistent[key] = value;

                // Fire ValueChanged Event
                OnValueChanged(key, oldValue, value);
            }
        }

        protected virtual void OnValueChanged(string key, object oldValue, object newValue)
        {
            FireValueChangedHandler(key, oldValue, newValue);
        }

        // Routines

        private void LoadState()
        {
            // Saved entry: the sub-dictionaries are ensured and cached, and SyncToFields copies
            // saved values into marked fields before the OnSync hook is added.
            if (_storage.Root.ContainsKey(GetStorageKey()))
            {
                _persistent = (Dictionary<string, object>)_storage.Root[GetStorageKey()];
                if (!_persistent.ContainsKey(DictionaryKey))
                {
                    _persistent[DictionaryKey] = new Dictionary<String, object>();
                }
                _persistentDictionary = (Dictionary<string, object>)_persistent[DictionaryKey];

                if (!_persistent.ContainsKey(FieldsKey))
                {
                    _persistent[FieldsKey] = new Dictionary<String, object>();
                }
                _persistentFields = (Dictionary<string, object>)_persistent[FieldsKey];

                SyncToFields();
                _storage.OnSync += SyncToStorage;
            }
            else
            {
                // New entry: it goes into _storage.Root before OnNewGameState, so values the
                // subclass sets there are stored; marked fields keep their initializer values.
                _persistent = new Dictionary<string, object>();
                
                _persistentFields = new Dictionary<string, object>();
                _persistent[FieldsKey] = _persistentFields;

                _persistentDictionary = new Dictionary<string, object>();
                _persistent[DictionaryKey] = _persistentDictionary;

                _storage.Root[GetStorageKey()] = _persistent;

                _storage.OnSync += SyncToStorage;

                _isNewState = true;
                OnNewGameState();
                _isNewState = false;
            }
        }

        #region Reflection

        /// <summary>
        /// Only fields of the runtime type carrying PersistentAttribute directly are kept;
        /// FlattenHierarchy affects static members only, so private fields declared in a base class
        /// are not returned.
        /// </summary>
        private void ReflectOnPersistentFields()
        {
            // Gather handle for persistent field accessors via reflection.
            _persistentFieldHandles = new List<RuntimeFieldHandle>();
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            FieldInfo[] fields = this.GetType().GetFields(flags);
            foreach (FieldInfo fi in fields)
            {
                if (fi.IsDefined(typeof(PersistentAttribute), false))
                {
                    _persistentFieldHandles.Add(fi.GetFieldHandle());
                }
            }
        }

        #endregion

        #region GetFieldsDictionary
        /// <summary>
        /// Returns the cached fields dictionary, creating a "fields" entry only when both the cache
        /// is null and persistent has none.
        /// </summary>
        private Dictionary<string, object> GetFieldsDictionary()
        {
            if (_persistentFields == null && !_persistent.ContainsKey(FieldsKey))
            {
                _persistent.Add(FieldsKey, new Dictionary<String, object>());
                _persistentFields = (Dictionary<string, object>)_persistent[FieldsKey];
            }
            return _persistentFields;
        }
        #endregion

        #region Save_Load_Sync
        /// <summary>
        /// On each storage OnSync, writes every marked field's current value into the fields
        /// dictionary under the field's name.
        /// </summary>
        private void SyncToStorage()
        {
            if (_persistentFieldHandles == null)
            {
                ReflectOnPersistentFields();
            }

            if (_persistent != null)
            {
                Dictionary<string, object> fieldsDict = GetFieldsDictionary();
                foreach (RuntimeFieldHandle handle in _persistentFieldHandles)
                {
                    FieldInfo fi = GetFieldFromHandle(handle);
                    fieldsDict[fi.Name] = fi.GetValue(this);
                }
            }
        }

        /// <summary>
        /// Called once from LoadState; a field with no saved value keeps its current one, and a
        /// stored value of an unfitting type makes FieldInfo.SetValue throw ArgumentException.
        /// </summary>
        private void SyncToFields()
        {
            if (_persistentFieldHandles == null)
            {
                ReflectOnPersistentFields();
            }

            if (_persistent != null)
            {
                Dictionary<string, object> fieldsDict = GetFieldsDictionary();

                foreach (RuntimeFieldHandle handle in _persistentFieldHandles)
                {
                    FieldInfo fi = GetFieldFromHandle(handle);
                    if (fieldsDict.ContainsKey(fi.Name))
                    {
                        fi.SetValue(this, fieldsDict[fi.Name]);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Called from the constructor; instances using the same key share one stored entry.
        /// </summary>
        protected abstract string GetStorageKey();
        protected abstract StorageLifecycle GetLifecycle();
    }
}
