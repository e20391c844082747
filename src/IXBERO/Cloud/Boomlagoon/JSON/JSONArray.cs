/*
 * An ordered list of JSON values that can only be appended to. Enumeration walks the values front
 * to back, which is how JSONValue writes arrays back out.
 */
using System.Collections;
using System.Collections.Generic;

namespace IXBERO.Cloud.Boomlagoon.JSON
{
    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> _values = new List<JSONValue>();

        public void Add(JSONValue value)
        {
            _values.Add(value);
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
