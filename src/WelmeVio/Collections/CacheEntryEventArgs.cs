using System;

namespace WelmeVio.Collections
{
    public class CacheEntryEventArgs<K> : EventArgs
    {
        public CacheEntryEventArgs(K key)
        {
            Key = key;
        }

        /// <summary>
        /// Only the constructor sets the key, so it stays fixed after creation.
        /// </summary>
        public K Key { get; private set; }
    }
}
