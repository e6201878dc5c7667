/*
 * Binds the synchronized dictionary wrapper to SortedList<K, V> and adds a locked value lookup and
 * first-item access.
 */
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    [System.Serializable()]
    public class SynchronizedSortedList<K, V> : SynchronizedDictionary<SortedList<K, V>, K, V>
    {
        public SynchronizedSortedList(SortedList<K, V> inner) : base(inner)
        {
        }

        public bool ContainsValue(V item)
        {
            lock (SyncRoot)
                return inner.ContainsValue(item);
        }

        /// <summary>
        /// Returns the value of the first pair GetEnumerator yields, holding the lock throughout;
        /// an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public V GetFirstItem()
        {
            lock (SyncRoot)
            {
                var e = GetEnumerator();
                if (e.MoveNext())
                {
                    KeyValuePair<K, V> kvp = e.Current;
                    return (kvp.Value);
                }
                else
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
