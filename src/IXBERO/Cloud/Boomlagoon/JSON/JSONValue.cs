/*
 * Converts between JSON data in two forms. FromObject turns the plain dictionaries, lists,
 * strings, doubles and booleans that Json.Decode yields into a tree of JSONValue, JSONObject and
 * JSONArray. ToString goes the other way: it turns the tree back into those plain objects and
 * hands them to Json.Encode. Input that FromObject does not recognise becomes a Null value.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud.Boomlagoon.JSON
{
    /// <summary>
    /// One JSON value of the type Type names; the members for the other types stay empty.
    /// ToString gives the value as JSON text.
    /// </summary>
    public class JSONValue
    {
        public JSONValueType Type { get; private set; }
        public string Str { get; private set; }
        public double Number { get; private set; }
        public bool Boolean { get; private set; }
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }

        /// <summary>
        /// Only FromObject uses this constructor, to make a Null value for input it does not
        /// recognise, such as null or a boxed integer.
        /// </summary>
        private JSONValue()
        {
            Type = JSONValueType.Null;
        }

        public JSONValue(string str)
        {
            Type = JSONValueType.String;
            Str = str;
        }

        public JSONValue(double number)
        {
            Type = JSONValueType.Number;
            Number = number;
        }

        public JSONValue(bool boolean)
        {
            Type = JSONValueType.Boolean;
            Boolean = boolean;
        }

        public JSONValue(JSONObject obj)
        {
            Type = JSONValueType.Object;
            Obj = obj;
        }

        public JSONValue(JSONArray array)
        {
            Type = JSONValueType.Array;
            Array = array;
        }

        /// <summary>
        /// Lets a string be passed wherever a JSONValue is expected, as in obj.Add("name", "x"). A
        /// null string still becomes a String value whose Str is null.
        /// </summary>
        public static implicit operator JSONValue(string str)
        {
            return new JSONValue(str);
        }

        /// <summary>
        /// Builds the value from what Json.Decode gives.
        /// </summary>
        internal static JSONValue FromObject(object value)
        {
            // Numbers must arrive as boxed doubles. An int or long input matches none of these
            // checks and ends up as Null instead of a Number.
            if (value is string)
            {
                return new JSONValue((string)value);
            }
            if (value is double)
            {
                return new JSONValue((double)value);
            }
            if (value is bool)
            {
                return new JSONValue((bool)value);
            }
            if (value is Dictionary<string, object>)
            {
                var obj = new JSONObject();
                // Nested objects and lists convert recursively, so a decoded tree of any depth
                // becomes a single JSONValue tree.
                foreach (var pair in (Dictionary<string, object>)value)
                {
                    obj.Add(pair.Key, FromObject(pair.Value));
                }
                return new JSONValue(obj);
            }
            if (value is List<object>)
            {
                var array = new JSONArray();
                foreach (var item in (List<object>)value)
                {
                    array.Add(FromObject(item));
                }
                return new JSONValue(array);
            }
            return new JSONValue();
        }

        /// <summary>
        /// The reverse of FromObject: it rebuilds plain dictionaries, lists and boxed values in the
        /// shapes Json.Encode writes. Null and any other type give null.
        /// </summary>
        private object ToObject()
        {
            switch (Type)
            {
                case JSONValueType.String:
                    return Str;
                case JSONValueType.Number:
                    return Number;
                case JSONValueType.Boolean:
                    return Boolean;
                case JSONValueType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var pair in Obj)
                    {
                        // JSONObject.Add accepts a null value. That entry is kept as null here
                        // instead of being called into.
                        dict[pair.Key] = pair.Value == null ? null : pair.Value.ToObject();
                    }
                    return dict;
                case JSONValueType.Array:
                    var list = new List<object>();
                    foreach (var item in Array)
                    {
                        list.Add(item == null ? null : item.ToObject());
                    }
                    return list;
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            return Json.Encode(ToObject());
        }
    }
}
