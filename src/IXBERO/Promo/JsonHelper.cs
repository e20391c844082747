/*
 * Lets Unity's JsonUtility, which only reads objects, parse a bare JSON array by wrapping it as
 * the array field of Wrapper.
 */
using UnityEngine;
using System;

namespace IXBERO.Promo
{
    public class JsonHelper
    {
        public static T[] getJsonArray<T>(string json)
        {
            string newJson = "{ \"array\": " + json + "}";
            Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(newJson);
            return wrapper.array;
        }

        [Serializable]
        private class Wrapper<T>
        {
            public T[] array;
        }
    }
}
