/*
 * Extends the synchronized collection with the IDictionary<K,V> members, each forwarding to the
 * inner dictionary under a lock on its SyncRoot, while pair-based Add, Remove, Contains and CopyTo
 * come from SynchronizedCollection. The two-parameter class fixes the container to
 * Dictionary<K,V>, which meets the ICollection constraint.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    [Serializable()]
    public class SynchronizedDictionary<C, K, V> : SynchronizedCollection<C, KeyValuePair<K,V>>,
        IDictionary<K,V>
        where C : IDictionary<K,V>, ICollection
    {
        public SynchronizedDictionary(C inner) : base(inner)
        { }

        public bool ContainsKey(K key)
        {
            lock (SyncRoot) { return inner.ContainsKey(key); }
        }

        public void Add(K key, V value)
        {
            lock (SyncRoot) { inner.Add(key, value); }
        }

        public bool Remove(K key)
        {
            lock (SyncRoot) { return inner.Remove(key); }
        }

        public bool TryGetValue(K key, out V value)
        {
            lock (SyncRoot) { return inner.TryGetValue(key, out value); }
        }

        public V this[K key]
        {
            get
            {
                lock (SyncRoot) { return inner[key]; }
            }
            set
            {
                lock (SyncRoot) { inner[key] = value; }
            }
        }

        public ICollection<K> Keys
        {
            // Returns the inner dictionary's own key collection; the lock covers only fetching it,
            // so reading it afterward happens outside the lock.
            get { lock (SyncRoot) { return inner.Keys; } }
        }

        public ICollection<V> Values
        {
            get { lock (SyncRoot) { return inner.Values; } }
        }
    }

    [Serializable()]
    public class SynchronizedDictionary<K, V> : SynchronizedDictionary<Dictionary<K, V>, K, V>
    {
        public SynchronizedDictionary(Dictionary<K, V> inner) : base(inner) { }
    }
}
