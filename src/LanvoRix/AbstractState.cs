/*
 * Keeps a MonoBehaviour singleton's saved state inside a Storage root entry named by
 * GetStorageKey. The entry is split into a "dictionary" part for key/value pairs, read and written
 * through GetValue and SetValue, and a "fields" part that mirrors instance fields marked with
 * PersistentAttribute. Awake picks the Storage for GetLifecycle and calls loadState. loadState
 * either reuses the saved entry and copies it into the marked fields, or builds an empty entry and
 * lets the subclass fill it in OnNewGameState. In both cases syncToStorage is hooked to the
 * storage's OnSync event, so each sync copies the fields back by reflection.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Storage;
using System.Reflection;


namespace LanvoRix
{
    /// <summary>
    /// Subclasses supply GetStorageKey, GetLifecycle and OnNewGameState; all three run from Awake,
    /// so they must not depend on setup done later.
    /// </summary>
    public abstract class AbstractState<T> : SingletonMonobehaviour<T> where T : AbstractState<T>
    {
        #region DefaultEvents

        public delegate void ValueChangedHandler(string key, object oldValue, object newValue);

        public delegate void AnyValueChangedHandler();

        public event ValueChangedHandler ValueChangedEvent;
        public event AnyValueChangedHandler AnyValueChangedEvent;

        /// <summary>
        /// Invokes the per-key handler first and then the any-value handler, skipping each one that
        /// has no subscribers; SetValue reaches this through OnValueChanged.
        /// </summary>
        public void FireValueChangedHandler(string key, object oldValue, object newValue)
        {
            if (ValueChangedEvent != null)
            {
                ValueChangedEvent(key, oldValue, newValue);
            }

            if (AnyValueChangedEvent != null)
            {
                AnyValueChangedEvent();
            }

        }

        /// <summary>
        /// Raises only AnyValueChangedEvent, with no key or values.
        /// </summary>
        public void FireAnyValueChangedEvent()
        {
            if (AnyValueChangedEvent != null)
            {
                AnyValueChangedEvent();
            }
        }
        #endregion

        /// <summary>
        /// Root entry for this state; loadState either takes the object already in storage.Root or
        /// places a new one there, so writes to it and its sub-dictionaries are writes to the
        /// stored entry.
        /// </summary>
        private Dictionary<string, object> persistent;

        /// <summary>
        /// Cache of persistent["dictionary"], the store behind GetValue and SetValue.
        /// </summary>
        private Dictionary<string, object> persistentDictionary;
        /// <summary>
        /// Cache of persistent["fields"], mapping a field name to the value last copied from or
        /// into that field.
        /// </summary>
        private Dictionary<string, object> persistentFields;
        /// <summary>
        /// Filled by reflectOnPersistentFields on the first sync and reused afterwards.
        /// </summary>
        private List<RuntimeFieldHandle> persistentFieldHandles;

        private const String DictionaryKey = "dictionary";
        private const String FieldsKey = "fields";

        private Storage storage;
        /// <summary>
        /// True only while OnNewGameState runs; SetValue then writes without comparing or raising
        /// events.
        /// </summary>
        protected bool isNewState;
        protected abstract void OnNewGameState();

        public static FieldInfo GetFieldFromHandle(RuntimeFieldHandle handle)
        {
            return FieldInfo.GetFieldFromHandle(handle);
        }

        // Expose a getter to access the otherwise private nested persistent dictionary.
        protected Dictionary<string, object> Persistent
        {
            get
            {
                // Builds the cache on first use, adding an empty "dictionary" entry to persistent
                // if none exists.
                if (persistentDictionary == null)
                {
                    if (!persistent.ContainsKey(DictionaryKey))
                    {
                        persistent.Add(DictionaryKey, new Dictionary<string, object>());
                    }
                    persistentDictionary = (Dictionary<string, object>)persistent[DictionaryKey];
                }
                return persistentDictionary;
            }
        }

        /// <summary>
        /// storage must be assigned before loadState, which reads storage.Root and subscribes to
        /// storage.OnSync.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            storage = Storage.Get(GetLifecycle());
            loadState();
        }

        protected virtual void Start()
        {

        }

        /// <summary>
        /// Unhooks syncToStorage so storage no longer reads fields from the destroyed instance, and
        /// drops ValueChangedEvent subscribers; the null check covers the case where Awake never
        /// assigned storage.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ValueChangedEvent = null;
            if (storage != null)
            {
                storage.OnSync -= syncToStorage;
            }
        }

        // Overload with type
        public virtual V GetValue<V>(string key, V defaultvalue)
        {
            // Falls back to the default both when the key is missing and when the stored object is
            // not a V; for example, a stored boxed int 3 read with GetValue<long>("k", 0L) returns
            // 0, since a boxed int is not a long.
            V retVal = defaultvalue;
            object outVal;
            if (Persistent.TryGetValue(key, out outVal) && outVal is V)
            {
                retVal = (V)outVal;
            }
            return retVal;
        }

        public virtual object GetValue(string key)
        {
            // A missing key returns null here, which looks the same as a stored null.
            return GetValue(key, null);
        }

        public virtual object GetValue(string key, object defaultValue)
        {
            object value;

            // Unlike the generic overload there is no type check, and a stored null is returned as
            // null even when a default is given.
            if (!(Persistent.TryGetValue(key, out value)))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Outside OnNewGameState, writes only when object.Equals says the value differs, then
        /// raises the change events; a missing key counts as an old value of null. Example: with
        /// "coins" holding 5, SetValue("coins", 5) does nothing, and SetValue("coins", 6) stores 6
        /// and raises ValueChangedEvent("coins", 5, 6) and then AnyValueChangedEvent. Setting null
        /// on a missing key stores nothing.
        /// </summary>
        public virtual void SetValue(string key, object value)
        {
            if (isNewState)
            {
                Persistent[key] = value;
                return;
            }

            object oldValue;
            if (!(Persistent.TryGetValue(key, out oldValue)))
            {
                oldValue = null;
            }

            if (!(object.Equals(oldValue, value)))
            {
                Persistent[key] = value;

                // Fire ValueChanged Event
                OnValueChanged(key, oldValue, value);
            }
        }

        /// <summary>
        /// Override point; an override that skips the base call suppresses both events.
        /// </summary>
        protected virtual void OnValueChanged(string key, object oldValue, object newValue)
        {
            FireValueChangedHandler(key, oldValue, newValue);
        }

        // Routines

        private void loadState()
        {
            // Saved entry: the sub-dictionaries are created if absent and cached, then
            // syncToFields overwrites the marked fields with saved values before the OnSync hook
            // is added.
            if (storage.Root.ContainsKey(GetStorageKey()))
            {
                persistent = (Dictionary<string, object>)storage.Root[GetStorageKey()];
                if (!persistent.ContainsKey(DictionaryKey))
                {
                    persistent[DictionaryKey] = new Dictionary<string, object>();
                }
                persistentDictionary = (Dictionary<string, object>)persistent[DictionaryKey];

                if (!persistent.ContainsKey(FieldsKey))
                {
                    persistent[FieldsKey] = new Dictionary<string, object>();
                }
                persistentFields = (Dictionary<string, object>)persistent[FieldsKey];

                syncToFields();
                storage.OnSync += syncToStorage;
            }
            else
            {
                // New entry: persistent is placed in storage.Root before OnNewGameState, so
                // SetValue calls made there land in the stored entry; fields keep their
                // initializer values since there is nothing to copy in.
                persistent = new Dictionary<string, object>();

                persistentFields = new Dictionary<string, object>();
                persistent[FieldsKey] = persistentFields;

                persistentDictionary = new Dictionary<string, object>();
                persistent[DictionaryKey] = persistentDictionary;

                storage.Root[GetStorageKey()] = persistent;

                storage.OnSync += syncToStorage;

                // The flag brackets OnNewGameState so initial values are written silently, with no
                // change events.
                isNewState = true;
                OnNewGameState();
                isNewState = false;
            }
        }

        #region Reflection

        /// <summary>
        /// Collects handles, not FieldInfo objects, for public and non-public instance fields of
        /// the runtime type that carry PersistentAttribute directly (inherit false);
        /// FlattenHierarchy affects only static members, so private fields declared in a base class
        /// are not returned.
        /// </summary>
        private void reflectOnPersistentFields()
        {
            // Gather handle for persistent field accessors via reflection.
            persistentFieldHandles = new List<RuntimeFieldHandle>();
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            FieldInfo[] fields = this.GetType().GetFields(flags);
            foreach (FieldInfo fi in fields)
            {
                if (fi.IsDefined(typeof(PersistentAttribute), false))
                {
                    persistentFieldHandles.Add(fi.GetFieldHandle());
                }
            }
        }

        #endregion

        #region GetFieldsDictionary
        /// <summary>
        /// Returns the cached fields dictionary; it creates a "fields" entry only when both the
        /// cache is null and persistent has no such entry.
        /// </summary>
        private Dictionary<string, object> getFieldsDictionary()
        {
            if (persistentFields == null && !persistent.ContainsKey(FieldsKey))
            {
                persistent.Add(FieldsKey, new Dictionary<string, object>());
                persistentFields = (Dictionary<string, object>)persistent[FieldsKey];
            }
            return persistentFields;
        }
        #endregion

        #region Save_Load_Sync
        /// <summary>
        /// Runs on each storage OnSync and copies every marked field's current value into the
        /// fields dictionary under the field's name, replacing what was there; a reference-type
        /// field shares its object with storage.
        /// </summary>
        private void syncToStorage()
        {
            if (persistentFieldHandles == null)
            {
                reflectOnPersistentFields();
            }

            if (persistent != null)
            {
                Dictionary<string, object> fieldsDict = getFieldsDictionary();
                foreach (RuntimeFieldHandle handle in persistentFieldHandles)
                {
                    FieldInfo fi = GetFieldFromHandle(handle);
                    fieldsDict[fi.Name] = fi.GetValue(this);
                }
            }
        }

        /// <summary>
        /// Reverse of syncToStorage, called once from loadState. It assigns saved values to marked
        /// fields by name, and a field with no saved entry keeps its current value. A saved value
        /// whose type does not fit the field makes FieldInfo.SetValue throw ArgumentException, and
        /// renaming a field leaves its old saved value unread.
        /// </summary>
        private void syncToFields()
        {
            if (persistentFieldHandles == null)
            {
                reflectOnPersistentFields();
            }

            if (persistent != null)
            {
                Dictionary<string, object> fieldsDict = getFieldsDictionary();

                foreach (RuntimeFieldHandle handle in persistentFieldHandles)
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
        /// Names the entry in storage.Root; two states returning the same key share one entry.
        /// </summary>
        protected abstract string GetStorageKey();
        /// <summary>
        /// Selects which Storage instance Storage.Get returns in Awake.
        /// </summary>
        protected abstract StorageLifecycle GetLifecycle();
    }
}
