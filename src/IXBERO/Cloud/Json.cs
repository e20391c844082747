/*
 * Converts JSON text to plain .NET values and back. Decode parses the text with JsonDocument and
 * walks the element tree through Plain, which copies it into dictionaries, lists, strings,
 * doubles, bools and nulls before the document is disposed. A success flag passed by ref tells a
 * parse failure apart from a decoded JSON null, since both return null. Encode runs a value
 * through Write into a Utf8JsonWriter over a memory stream, recursing through dictionaries and
 * enumerables. Write returning false at any depth makes Encode give null instead of partial text.
 * Number types are not kept: any number decodes as a double.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace IXBERO.Cloud
{
    /// <summary>
    /// JSON text to and from plain values: Dictionary&lt;string, object&gt;, List&lt;object&gt;,
    /// string, bool, null, and double for every decoded number.
    /// </summary>
    public static class Json
    {
        public static object Decode(string json, ref bool success)
        {
            // Cleared first, so the null-input return and the parse-failure return both report
            // failure.
            success = false;
            if (json == null)
            {
                return null;
            }
            try
            {
                // Plain copies everything out into plain objects, so nothing that depends on the
                // disposed document is returned.
                using (var document = JsonDocument.Parse(json))
                {
                    var value = Plain(document.RootElement);
                    // A JSON null literal also returns null, but with success set to true.
                    success = true;
                    return value;
                }
            }
            catch (JsonException)
            {
                // Only JsonException is caught, so malformed text gives null with success false;
                // other exception types propagate to the caller.
                return null;
            }
        }

        /// <summary>
        /// Null when the value holds anything but dictionaries, lists, text, numbers, bools and
        /// nulls, or a number JSON cannot hold (NaN, infinity).
        /// </summary>
        public static string Encode(object json)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream))
            {
                if (!Write(writer, json))
                {
                    return null;
                }
            }
            // ToArray runs after the using block, because disposing the writer flushes its
            // buffered bytes into the stream.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static object Plain(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                    {
                        // The indexer lets a repeated property name overwrite the earlier value,
                        // so the last one wins.
                        dict[property.Name] = Plain(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(Plain(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // Every number becomes a boxed double, e.g. 3 decodes as 3.0, so callers must
                    // unbox as double; integers beyond 2^53 lose precision.
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    // JSON null lands here.
                    return null;
            }
        }

        /// <summary>
        /// Returns false for any value it cannot write; the caller then stops and abandons the
        /// writer.
        /// </summary>
        private static bool Write(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    return true;
                // Must come before the IEnumerable case, since a string is enumerable and would
                // otherwise be written as an array of chars.
                case string s:
                    writer.WriteStringValue(s);
                    return true;
                case bool b:
                    writer.WriteBooleanValue(b);
                    return true;
                // A float is widened to double first, e.g. 0.1f is written as 0.10000000149011612.
                case double _:
                case float _:
                    var d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    // NaN and infinities have no JSON form; returning false makes Encode return
                    // null.
                    if (double.IsNaN(d) || double.IsInfinity(d))
                    {
                        return false;
                    }
                    writer.WriteNumberValue(d);
                    return true;
                // A decimal is written as it is, keeping its digits.
                case decimal m:
                    writer.WriteNumberValue(m);
                    return true;
                // ulong has its own case, because values above long.MaxValue would overflow
                // Convert.ToInt64 below.
                case ulong u:
                    writer.WriteNumberValue(u);
                    return true;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                    // Every remaining integer type fits in a long, e.g. uint 4294967295 becomes
                    // long 4294967295.
                    writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return true;
                // Must come before the IEnumerable case, since a dictionary is also enumerable and
                // would otherwise be written as an array of entries.
                case IDictionary dict:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        // Keys become text with the invariant culture, e.g. an int key 5 becomes
                        // the property name "5".
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        if (!Write(writer, entry.Value))
                        {
                            // Failing partway leaves the object open in the writer; Encode
                            // discards the stream.
                            return false;
                        }
                    }
                    writer.WriteEndObject();
                    return true;
                // Any other enumerable, such as a List<object> or an array, becomes a JSON array.
                case IEnumerable list:
                    writer.WriteStartArray();
                    foreach (var item in list)
                    {
                        if (!Write(writer, item))
                        {
                            return false;
                        }
                    }
                    writer.WriteEndArray();
                    return true;
                // Anything else, e.g. a char or a DateTime, makes the whole encode fail.
                default:
                    return false;
            }
        }
    }
}
