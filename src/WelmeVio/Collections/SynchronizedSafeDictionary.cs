/*
 * Binds the synchronized dictionary wrapper to SafeDictionary without adding members.
 */
using System;

namespace WelmeVio.Collections
{
    [Serializable()]
    public class SynchronizedSafeDictionary<K, V> : SynchronizedDictionary<SafeDictionary<K, V>, K, V>
    {
        public SynchronizedSafeDictionary(SafeDictionary<K, V> inner) : base(inner)
        {
        }
    }
}
