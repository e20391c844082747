using System.Collections;
using System.Collections.Generic;

namespace IXBERO.Cloud.Boomlagoon.JSON
{
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly Dictionary<string, JSONValue> _values = new Dictionary<string, JSONValue>();

        /// <summary>
        /// A key added again replaces the earlier value.
        /// </summary>
        public void Add(string key, JSONValue value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public JSONValue GetValue(string key)
        {
            JSONValue value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Null when the key is absent or holds no string.
        /// </summary>
        public string GetString(string key)
        {
            JSONValue value = GetValue(key);
            return value != null && value.Type == JSONValueType.String ? value.Str : null;
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
