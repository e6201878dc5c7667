/*
 * Implements a generic dictionary over one ArrayList of two-element object arrays, each holding a
 * key at index 0 and its value at index 1. Every lookup, containment test and removal walks that
 * list from the start and compares with object.Equals, so the cost grows with the count and the
 * first matching pair wins. Add appends without checking for an existing key. The indexer setter
 * removes the first match and then appends, which moves that key to the end of enumeration order.
 * Keys and Values build fresh lists on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Xml.Serialization;


namespace WelmeVio.Collections
{
    [Serializable()]
    public class SerializableDictionary<K, V> : IDictionary<K, V>
    {
        /// <summary>
        /// Sole state of the class: insertion-ordered pairs, each an object[] of key then value;
        /// every member reads or writes only this list.
        /// </summary>
        [WelmeVio.Settings.Setting()]
        private ArrayList data;

        #region Constructors
        public SerializableDictionary()
        {
            data = new ArrayList();
        }

        public SerializableDictionary(IDictionary dict)
        {
            data = new ArrayList();
            if (dict != null)
            {
                foreach (DictionaryEntry entry in dict)
                {
                    // Entries whose key or value is not of type K or V are skipped silently; since
                    // `is` is false for null, an entry with a null value is skipped too.
                    if ((entry.Key is K) && (entry.Value is V))
                    {
                        data.Add(new object[] { entry.Key, entry.Value });
                    }
                }
            }
        }

        public SerializableDictionary(IDictionary<K, V> dict)
        {
            data = new ArrayList();
            if (dict != null)
            {
                foreach (KeyValuePair<K, V> entry in dict)
                {
                    // Entries are copied in the source's enumeration order, with no duplicate
                    // check.
                    data.Add(new object[] { entry.Key, entry.Value });
                }
            }
        }
        #endregion


        #region IDictionary<TKey,TValue> Members
        public int Count
        {
            get { return data.Count; }
        }

        public ICollection<K> Keys
        {
            get
            {
                List<K> keys = new List<K>();
                foreach (object[] pair in data)
                {
                    keys.Add((K)pair[0]);
                }
                return keys;
            }
        }

        public ICollection<V> Values
        {
            get
            {
                List<V> values = new List<V>();
                foreach (object[] pair in data)
                {
                    values.Add((V)pair[1]);
                }
                return values;
            }
        }

        public V this[K key]
        {
            get
            {
                foreach (object[] pair in data)
                {
                    if (object.Equals(key, pair[0]))
                    {
                        return (V)pair[1];
                    }
                }
                // TryGetValue and the explicit Contains catch this exception to detect a missing
                // key.
                throw new KeyNotFoundException();
            }
            set
            {
                // Removing first keeps one pair per key when set through the indexer; the re-added
                // pair goes to the end, so with keys a, b, c, setting a reorders them b, c, a.
                if (this.ContainsKey(key))
                {
                    this.Remove(key);
                }
                this.Add(key, value);
            }
        }

        public void Add(K key, V value)
        {
            // Appends even if the key is already present; later lookups then still return the
            // earlier pair's value.
            data.Add(new object[] { key, value });
        }

        public void Clear()
        {
            data.Clear();
        }

        public bool ContainsKey(K key)
        {
            foreach (object[] pair in data)
            {
                if (object.Equals(key, pair[0]))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsValue(V value)
        {
            foreach (object[] pair in data)
            {
                if (object.Equals(value, pair[1]))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (object[] pair in data)
            {
                // ArrayList's enumerator throws if the list changes during iteration, so callers
                // cannot add or remove while looping.
                yield return new KeyValuePair<K, V>((K)pair[0], (V)pair[1]);
            }
        }

        public bool Remove(K key)
        {
            object[] item = null;
            foreach (object[] pair in data)
            {
                if (object.Equals(key, pair[0]))
                {
                    item = pair;
                    break;
                }
            }
            // Removal happens after the loop because changing the ArrayList inside the foreach
            // would make its enumerator throw; only the first matching pair is removed.
            if (item != null)
            {
                data.Remove(item);
                return true;
            }
            return false;
        }

        public bool TryGetValue(K key, out V value)
        {
            try
            {
                value = this[key];
                return true;
            }
            catch (KeyNotFoundException)
            {
                // A missing key yields default(V) and false instead of an exception.
                value = default(V);
                return false;
            }
        }
        #endregion


        #region ICollection<KeyValuePair<TKey,TValue>> Members
        void ICollection<KeyValuePair<K, V>>.Add(KeyValuePair<K, V> pair)
        {
            this.Add(pair.Key, pair.Value);
        }

        bool ICollection<KeyValuePair<K, V>>.Contains(KeyValuePair<K, V> pair)
        {
            try
            {
                V value = this[pair.Key];
                return object.Equals(pair.Value, value);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        void ICollection<KeyValuePair<K, V>>.CopyTo(KeyValuePair<K, V>[] array, int index)
        {
            // Copies through this class's enumerator into a list, whose CopyTo checks the array,
            // index and space.
            List<KeyValuePair<K, V>> pairs = new List<KeyValuePair<K, V>>(this);
            pairs.CopyTo(array, index);
        }

        bool ICollection<KeyValuePair<K, V>>.Remove(KeyValuePair<K, V> pair)
        {
            // Both calls scan the list; the pair is removed only when the first stored value for
            // that key equals the given value.
            if (this.ContainsKey(pair.Key) && object.Equals(this[pair.Key], pair.Value))
            {
                this.Remove(pair.Key);
                return true;
            }
            return false;
        }

        bool ICollection<KeyValuePair<K, V>>.IsReadOnly
        {
            // A new ArrayList is not read-only, so this reports false.
            get { return data.IsReadOnly; }
        }
        #endregion


        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
}
}
