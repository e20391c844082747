/*
 * Forwards each call to the IXBERO.Core helpers. The string and long readers fix the default
 * themselves, so callers pass only the key. ApiRequest reads the server's error envelope through
 * GetString and GetLong.
 */
using System;
using System.Collections.Generic;

namespace IXBERO.Cloud.Extensions
{
    /// <summary>
    /// The cloud code's short forms of IXBERO.Core.IDictionaryExtensions: a missing key gives ""
    /// or 0.
    /// </summary>
    public static class IDictionaryExtensions
    {
        public static string GetString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return IXBERO.Core.IDictionaryExtensions.GetString(dictionary, key, "");
        }

        public static long GetLong<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return IXBERO.Core.IDictionaryExtensions.GetLong(dictionary, key, 0L);
        }

        /// <summary>
        /// Unlike the two readers above, this one lets the caller choose the default value.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return IXBERO.Core.IDictionaryExtensions.Get(dictionary, key, defaultValue);
        }

        /// <summary>
        /// The predicate sees whole key-value pairs, so entries can be dropped by key, by value or
        /// by both.
        /// </summary>
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            IXBERO.Core.IDictionaryExtensions.RemoveAll(dictionary, predicate);
        }
    }
}
