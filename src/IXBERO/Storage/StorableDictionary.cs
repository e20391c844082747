/*
 * A string-keyed dictionary that saves itself as a plain string-to-object dictionary through
 * IStorable and loads itself back from one.
 */
namespace IXBERO.Storage
{
    using System.Collections.Generic;

    public class StorableDictionary<GenericValue> : Dictionary<string, GenericValue>, IStorable
    {
        public void FromStorage(IDictionary<string, object> dict)
        {
            // Clearing first means loading replaces the existing entries rather than merging with
            // them.
            base.Clear();
            foreach (KeyValuePair<string, object> pair in dict)
            {
                // The cast throws if a stored value is not a GenericValue.
                base.Add(pair.Key, (GenericValue) pair.Value);
            }
        }

        public IDictionary<string, object> ToStorage()
        {
            // A new dictionary is built on each call, so adding or removing its entries leaves
            // this instance unchanged.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            using (Dictionary<string, GenericValue>.Enumerator enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, GenericValue> current = enumerator.Current;
                    dictionary.Add(current.Key, current.Value);
                }
            }
            return dictionary;
        }
    }
}
