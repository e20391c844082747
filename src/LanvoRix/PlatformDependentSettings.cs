/*
 * Looks up string settings by key for the running platform. Entries are stored as key, platform
 * and value in a serializable list, and GetSetting prefers an entry for Application.platform over
 * one marked Default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The values of a settings object's keys for each platform; a platform without its own value
    /// for a key uses the value given for all platforms ("Default").
    /// </summary>
    [Serializable]
    public class PlatformDependentSettings
    {
        public const string DefaultPlatform = "Default";

        public List<Setting> settings = new List<Setting>();

        public PlatformDependentSettings()
        {
        }

        /// <summary>
        /// Gives each key one Default entry with an empty value, so GetSetting returns "" rather
        /// than null for it.
        /// </summary>
        public PlatformDependentSettings(List<string> keys)
        {
            foreach (string key in keys)
            {
                settings.Add(new Setting { key = key, platform = DefaultPlatform, value = "" });
            }
        }

        public string GetSetting(string key)
        {
            string platform = Application.platform.ToString();
            string fallback = null;
            foreach (Setting setting in settings)
            {
                if (setting.key != key)
                {
                    continue;
                }
                if (setting.platform == platform)
                {
                    return setting.value;
                }
                if (setting.platform == DefaultPlatform)
                {
                    fallback = setting.value;
                }
            }
            // Null when no entry has the key. Among duplicates, the first matching platform entry
            // wins, but the last Default entry does.
            return fallback;
        }

        [Serializable]
        public class Setting
        {
            public string key;
            public string platform;
            public string value;
        }
    }
}
