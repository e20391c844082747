/*
 * A List that Storage can keep: ToStorage copies its items into a List<object> under "items", and
 * FromStorage refills the list from that key.
 */
namespace IXBERO.Storage
{
    using System.Collections.Generic;

    public class StorableList<GenericValue> : List<GenericValue>, IStorable
    {
        private const string ItemsKey = "items";

        public void FromStorage(IDictionary<string, object> dict)
        {
            // Stored list replaces contents; boxed values must match GenericValue exactly.
            base.Clear();
            object items;
            // A missing key, or a value of another type, leaves the list empty.
            if (dict.TryGetValue(ItemsKey, out items) && items is List<object>)
            {
                foreach (object item in (List<object>) items)
                {
                    base.Add((GenericValue) item);
                }
            }
        }

        public IDictionary<string, object> ToStorage()
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            List<object> items = new List<object>();
            foreach (GenericValue item in this)
            {
                // Items are boxed as they are; Storage.Encode must accept each one, or encoding
                // throws.
                items.Add(item);
            }
            dictionary.Add(ItemsKey, items);
            return dictionary;
        }
    }
}
