/*
 * Gives each settings ScriptableObject type a static Instance. Instance loads the Resources asset
 * named after the type or, when none exists, makes a fresh in-memory instance whose
 * PlatformDependentSettings is built from GetKeys. GetSetting reads a key from those platform
 * settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix
{
    public abstract class SettingsObject<T> : ScriptableObject where T : SettingsObject<T>
    {
        private const string SettingsFolder = "Settings/Resources";
        private const string AssetExtension = ".asset";
        private static T _instance;
        public PlatformDependentSettings platformDependent;

        public static T Instance
        {
            get
            {
                // Loads on every access; the static field only holds the latest result.
                _instance = Resources.Load(typeof(T).Name) as T;
                if (_instance == null)
                {
                    _instance = ScriptableObject.CreateInstance<T>();
                    _instance.platformDependent = new PlatformDependentSettings(_instance.GetKeys());
                }

                return _instance;
            }
        }

        public abstract List<string> GetKeys();

        public string GetSetting(string key, string defaultValue = "")
        {
            var result = platformDependent.GetSetting(key);
            // Both null and empty count as missing; the default is returned with a warning.
            if (string.IsNullOrEmpty(result))
            {
                Debug.LogWarning(string.Format("{0}: Returning default value ('{1}') for setting '{2}'.", this.GetType(), defaultValue, key));
                return defaultValue;
            }
            return result;
        }
    }
}
