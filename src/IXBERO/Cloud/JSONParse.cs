using IXBERO.Cloud.Boomlagoon.JSON;

namespace IXBERO.Cloud
{
    /// <summary>
    /// Each reader returns the default when the key is absent or the value has another JSON type;
    /// no conversion is tried, so "5" sent as text gives the default from IntField.
    /// </summary>
    public class JSONParse
    {
        /// <summary>
        /// Helper method to get a strongly typed value from the JSON object
        /// </summary>
        /// <param name="json">The JSON object from which to get the value</param>
        /// <param name="key">The key to use to look up the parameter value</param>
        /// <param name="defaultValue">The value to use if no value can be found matching the given key</param>
        /// <returns>The value corresponding with key as an int, or the default value if key can not be found</returns>
        public static int IntField(JSONObject json, string key, int defaultValue)
        {
            // json must not be null, since GetValue is called on it directly; only a missing key
            // or a type mismatch falls back.
            JSONValue value = json.GetValue(key);
            if (value == null || value.Type != JSONValueType.Number)
            {
                return defaultValue;
            }

            // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
            return (int) value.Number;
        }

        /// <summary>
        /// Helper method to get a strongly typed value from the JSON object
        /// </summary>
        /// <param name="json">The JSON object from which to get the value</param>
        /// <param name="key">The key to use to look up the parameter value</param>
        /// <param name="defaultValue">The value to use if no value can be found matching the given key</param>
        /// <returns>The value corresponding with key as a string, or the default value if key can not be found</returns>
        public static string StringField(JSONObject json, string key, string defaultValue = "")
        {
            JSONValue value = json.GetValue(key);
            // Only a String value is returned; a number or a JSON null under the key yields the
            // default.
            if (value == null || value.Type != JSONValueType.String)
            {
                return defaultValue;
            }

            return value.Str;
        }

        /// <summary>
        /// Helper method to get a strongly typed value from the JSON object
        /// </summary>
        /// <param name="json">The JSON object from which to get the value</param>
        /// <param name="key">The key to use to look up the parameter value</param>
        /// <param name="defaultValue">The value to use if no value can be found matching the given key</param>
        /// <returns>The value corresponding with key as a double, or the default value if key can not be found</returns>
        public static double DoubleField(JSONObject json, string key, double defaultValue)
        {
            JSONValue value = json.GetValue(key);
            if (value == null || value.Type != JSONValueType.Number)
            {
                return defaultValue;
            }

            // The number is returned as stored, with no rounding.
            return value.Number;
        }

        /// <summary>
        /// Helper method to get a strongly typed value from the JSON object
        /// </summary>
        /// <param name="json">The JSON object from which to get the value</param>
        /// <param name="key">The key to use to look up the parameter value</param>
        /// <param name="defaultValue">The value to use if no value can be found matching the given key</param>
        /// <returns>The value corresponding with key as a long, or the default value if key can not be found</returns>
        public static long LongField(JSONObject json, string key, long defaultValue)
        {
            JSONValue value = json.GetValue(key);
            if (value == null || value.Type != JSONValueType.Number)
            {
                return defaultValue;
            }

            // The value arrives as a double, so whole numbers past 2^53 lose exactness:
            // 9007199254740993 reads as 9007199254740992.
            return (long) value.Number;
        }

        /// <summary>
        /// Helper method to get a strongly typed value from the JSON object
        /// </summary>
        /// <param name="json">The JSON object from which to get the value</param>
        /// <param name="key">The key to use to look up the parameter value</param>
        /// <param name="defaultValue">The value to use if no value can be found matching the given key</param>
        /// <returns>The value corresponding with key as a bool, or the default value if key can not be found</returns>
        public static bool BoolField(JSONObject json, string key, bool defaultValue = false)
        {
            JSONValue value = json.GetValue(key);
            // Only a true JSON boolean counts; "true" as text or 1 gives the default.
            if (value == null || value.Type != JSONValueType.Boolean)
            {
                return defaultValue;
            }

            return value.Boolean;
        }
    }
}
