using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine.Models {
    /// <summary>
    /// Keeps the list sorted with the comparer after every Enqueue, so Dequeue returns whichever
    /// item the comparer ranks first. List.Sort is unstable, so items that compare equal may not
    /// leave in insertion order.
    /// </summary>
    public class PriorityQueue<V> : ICollection
    {
        private List<V> list;
        private IComparer<V> comparer;

        public PriorityQueue(IComparer<V> comparer)
        {
            list = new List<V>();
            this.comparer = comparer;
        }

        public void Enqueue(V value)
        {
            list.Add(value);
            list.Sort(comparer);
        }

        public V Dequeue()
        {
            // An empty queue throws rather than returning default(V).
            if(list.Count == 0) {
                throw new Exception("Queue is empty!");
            }
            V val = list[0];
            list.RemoveAt(0);
            return val;
        }

        public void Remove(V element)
        {
            list.Remove(element);
        }

        public void  CopyTo(System.Array array, int index)
        {
            ((ICollection) list).CopyTo(array, index);
        }

        // count is the number of items in the queue
        public int Count {
            get {
                return list.Count;
            }
        }

        public object SyncRoot {
            get {
                return ((ICollection) list).SyncRoot;
            }
        }

        public bool IsSynchronized {
            get {
                return false;
            }
        }

        // Returns an enumerator that allow us to look through each value in
        // the queue. Just like list.
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        // the list that is storing the values, this shouldn't be accessed
        // from the outside. Use GetEnumerator to look at values inside of the
        // queue
        public List<V> List {
            // Items added through this list stay unsorted until the next Enqueue.
            get {
                return list;
            }
        }
    }
}
