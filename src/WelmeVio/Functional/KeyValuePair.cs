/*
 * Converts between tuples and key/value pairs, maps keys or values pair by pair, and builds
 * dictionaries. The sequence methods go through Select or a query expression, so nothing runs
 * until the result is enumerated. Only ToDictionary walks its input at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
    public static class KeyValuePair
    {
        public static KeyValuePair<K, V> Create<K, V>(K key, V value)
        {
            return new KeyValuePair<K, V>(key, value);
        }

        public static KeyValuePair<K, V> ToKeyValuePair<K, V>(this Tuple<K, V> tuple)
        {
            return Create(tuple.Item1, tuple.Item2);
        }

        public static Tuple<K, V> ToTuple<K, V>(this KeyValuePair<K, V> kvp)
        {
            return Tuple.Create(kvp.Key, kvp.Value);
        }

        public static IEnumerable<KeyValuePair<K, V>> ToKeyValuePairs<K, V>(this IEnumerable<Tuple<K, V>> tuples)
        {
            return tuples.Select(ToKeyValuePair);
        }

        public static IEnumerable<Tuple<K, V>> ToTuples<K, V>(this IEnumerable<KeyValuePair<K, V>> kvps)
        {
            return kvps.Select(ToTuple);
        }

        public static IEnumerable<KeyValuePair<TKey, TNewValue>> MapValues<TKey, TOldValue, TNewValue>(this IEnumerable<KeyValuePair<TKey, TOldValue>> pairs, Func<TOldValue, TNewValue> f)
        {
            // Keys pass through unchanged, so distinct keys stay distinct.
            return from pair in pairs select Create(pair.Key, f(pair.Value));
        }

        public static IEnumerable<KeyValuePair<TNewKey, TValue>> MapKeys<TOldKey, TNewKey, TValue>(this IEnumerable<KeyValuePair<TOldKey, TValue>> pairs, Func<TOldKey, TNewKey> f)
        {
            // New keys can collide, e.g. keys 1 and -1 through Math.Abs both become 1. The pairs
            // stay separate here and only merge if passed to ToDictionary.
            return from pair in pairs select Create(f(pair.Key), pair.Value);
        }

        public static Dictionary<K, V> ToDictionary<K, V>(this IEnumerable<KeyValuePair<K, V>> pairs)
        {
            var tree = new Dictionary<K, V>();
            foreach (var pair in pairs)
            {
                // Indexer assignment rather than Add, so a duplicate key does not throw and the
                // later pair wins, e.g. (a,1) then (a,2) gives a→2.
                tree[pair.Key] = pair.Value;
            }
            return tree;
        }
    }
}
