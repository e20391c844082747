/*
 * Reads typed values out of any IDictionary, falling back to a default supplied by the caller, and
 * removes the entries that match a predicate. Each getter looks the key up once with TryGetValue,
 * and a missing key returns the default without any conversion. A value that is present goes
 * through the matching System.Convert call with the invariant culture, so "1.5" is read the same
 * under every locale. A conversion that throws is logged to the Unity console and the default is
 * returned, so conversion errors never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IXBERO.Core {
    public static class IDictionaryExtensions {
        /// <summary>
        /// No conversion happens here, so a stored null comes back as null; the default is used
        /// only when the key is absent.
        /// </summary>
        public static TValue Get<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                return value;
            } else {
                return defaultValue;
            }
        }
        public static string GetString<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, string defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                string toReturn = defaultValue;
                try {
                    toReturn = Convert.ToString (value, CultureInfo.InvariantCulture);
                } catch (Exception e) { UnityEngine.Debug.LogException (e); }
                return toReturn;
            } else {
                return defaultValue;
            }
        }
        public static int GetInt<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, int defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                int toReturn = defaultValue;
                try {
                    // The result depends on the runtime type of the value. The string "12" gives
                    // 12, and a double 2.5 rounds to 2. A long of 3000000000 throws
                    // OverflowException, which is logged and yields defaultValue.
                    toReturn = Convert.ToInt32 (value, CultureInfo.InvariantCulture);
                } catch (Exception e) { UnityEngine.Debug.LogException (e); }
                return toReturn;
            } else {
                return defaultValue;
            }
        }
        public static long GetLong<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, long defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                long toReturn = defaultValue;
                try {
                    toReturn = Convert.ToInt64 (value, CultureInfo.InvariantCulture);
                } catch (Exception e) { UnityEngine.Debug.LogException (e); }
                return toReturn;
            } else {
                return defaultValue;
            }
        }

        public static float GetFloat<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, float defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                // Returning from inside the try lets a failed conversion fall through to the
                // shared default below, which behaves the same as the integer getters.
                try { return Convert.ToSingle (value, CultureInfo.InvariantCulture); } catch (Exception e) { UnityEngine.Debug.LogException (e); }
            }
            return defaultValue;
        }
        public static decimal GetDecimal<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, decimal defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                try { return Convert.ToDecimal (value, CultureInfo.InvariantCulture); } catch (Exception e) { UnityEngine.Debug.LogException (e); }
            }
            return defaultValue;
        }
        public static double GetDouble<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, double defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                try { return Convert.ToDouble (value, CultureInfo.InvariantCulture); } catch (Exception e) { UnityEngine.Debug.LogException (e); }
            }
            return defaultValue;
        }
        public static bool GetBoolean<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, bool defaultValue) {
            if (dictionary.TryGetValue (key, out TValue value)) {
                bool toReturn = defaultValue;
                try {
                    // A string must read "true" or "false" in any letter case. The string "1"
                    // throws FormatException and yields the default, but a numeric 1 converts to
                    // true.
                    toReturn = Convert.ToBoolean (value, CultureInfo.InvariantCulture);
                } catch (Exception e) { UnityEngine.Debug.LogException (e); }
                return toReturn;
            } else {
                return defaultValue;
            }
        }
        public static void RemoveAll<Key, Value> (this IDictionary<Key, Value> dict, Func<KeyValuePair<Key, Value>, bool> predicate) {
            // Keys are gathered first and removed in a second pass, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            var junkKeys = new List<Key> ();
            foreach (var keyValue in dict) {
                if (predicate.Invoke (keyValue)) {
                    junkKeys.Add (keyValue.Key);
                }
            }
            foreach (var junkKey in junkKeys) {
                dict.Remove (junkKey);
            }
        }
    }
}
