/*
 * Extends List<T> so that mutations raise events: add, remove, insert and clear operations fire
 * Updated after the base list changes, and the indexer setter fires Changed with the index
 * written. These members hide List<T>'s with new instead of overriding, so calls made through a
 * List<T> or IList<T> reference go straight to the base list and fire nothing.
 */
using System;
using System.Collections.Generic;

namespace Engine.Models {
    public class ObservableList<T> : List<T>
    {
        public event Action<int> Changed;
        public event Action Updated;

        // Adds something to the list and fires the Updated event.
        public new void Add(T item)
        {
            base.Add(item);
            // Fired after the base call, so handlers see the new contents.
            FireUpdated();
        }
        public new void Remove(T item)
        {
            // Updated fires even when the item was not found and nothing changed.
            base.Remove(item);
            FireUpdated();
        }
        public new void AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
            FireUpdated();
        }
        public new void RemoveRange(int index, int count)
        {
            // An invalid range throws from the base call, so no event fires.
            base.RemoveRange(index, count);
            FireUpdated();
        }
        public new void Clear()
        {
            base.Clear();
            FireUpdated();
        }
        public new void Insert(int index, T item)
        {
            base.Insert(index, item);
            FireUpdated();
        }
        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            base.InsertRange(index, collection);
            FireUpdated();
        }
        public new void RemoveAll(Predicate<T> match)
        {
            // Fires even when no element matched.
            base.RemoveAll(match);
            FireUpdated();
        }

        // Sets the item at a specific index and fires the change event.
        public new T this[int index] {
            get {
                // Reading raises no event.
                return base[index];
            }
            set {
                base[index] = value;
                // Only index writes raise Changed; the other mutations raise Updated instead.
                FireChanged(index);
            }
        }

        // Fires the Changed event.
        protected void FireChanged(int index)
        {
            // With no subscribers nothing is invoked; handlers run synchronously on the caller's
            // thread.
            if(Changed != null) {
                Changed(index);
            }
        }

        // Fires the Updated event.
        protected void FireUpdated()
        {
            if(Updated != null) {
                Updated();
            }
        }
    }
}
