/*
 * Keeps a bounded key-to-value cache that evicts least recently used entries. Each value is
 * wrapped in a CacheItem and stored twice: in a hash table by key, and in a sorted list by access
 * time, so index 0 of the sorted list is always the least recently touched item. Reads through the
 * indexer move an item to the newest time. Adds first evict down to the hard limit, then drop
 * expired entries while the count is at or above the preferred size. Every access time is made
 * unique by stepping one millisecond, because the sorted list cannot hold duplicate keys.
 */
using System;
using System.Collections;

namespace WelmeVio.Collections
{
    [Serializable()]
    public class Cache : IDictionary
    {
        /// <summary>
        /// Hard cap: when Count has reached it, an add evicts the oldest items first.
        /// </summary>
        public readonly int MaxItemCount;
        /// <summary>
        /// Fraction of MaxItemCount at or above which expired items are pruned; see
        /// PreferredItemCount.
        /// </summary>
        public readonly double PreferredUsagePercentage;
        /// <summary>
        /// How long after its last access an item counts as expired; expired items are only pruned
        /// during an add.
        /// </summary>
        public readonly TimeSpan LifetimeLimit;

        /// <summary>
        /// Static defaults used by the shorter constructors; changing them affects only caches
        /// built afterwards.
        /// </summary>
        public static int DefaultMaxItemCount = 100;
        public static double DefaultPreferredUsagePercentage = .5;
        public static TimeSpan DefaultLifetimeLimit = new TimeSpan(0, 1, 0);

        public int PreferredItemCount
        {
            get
            {
                // Truncates toward zero, e.g. 100 * 0.5 gives 50 and 3 * 0.2 gives 0, which is
                // raised to 1.
                int value = (int)(MaxItemCount * PreferredUsagePercentage);
                // The floor of 1 keeps the expiry loop in MakeRoomForMore from reading OldestItem
                // on an empty cache.
                if (value < 1)
                {
                    value = 1;
                }
                return (value);
            }
        }

        /// <summary>
        /// Key to CacheItem.
        /// </summary>
        private Hashtable dataItems;
        /// <summary>
        /// Access time to CacheItem in ascending order, so index 0 is the least recently used
        /// entry; every change must keep it in step with dataItems.
        /// </summary>
        private SortedList itemsAccessTime;

        public CacheItem OldestItem
        {
            get
            {
                if (Count == 0)
                {
                    return (null);
                }

                return ((CacheItem)itemsAccessTime.GetByIndex(0));
            }
        }

        public Cache() :
            this(DefaultMaxItemCount, DefaultPreferredUsagePercentage, DefaultLifetimeLimit)
        {
        }

        public Cache(int maxItemCount) :
            this(maxItemCount, DefaultPreferredUsagePercentage, DefaultLifetimeLimit)
        {
        }

        public Cache(int maxItemCount, double preferredUsagePercentage) :
            this(maxItemCount, preferredUsagePercentage, DefaultLifetimeLimit)
        {
        }

        /// <summary>
        /// Guards compound updates across both tables; the synchronized wrappers alone only cover
        /// single calls.
        /// </summary>
        private object lockMe = new object();

        public Cache(int maxItemCount, double preferredUsagePercentage, TimeSpan lifetimeLimit)
        {
            this.MaxItemCount = maxItemCount;
            this.PreferredUsagePercentage = preferredUsagePercentage;
            this.LifetimeLimit = lifetimeLimit;

            Hashtable hTable = new Hashtable();
            this.dataItems = Hashtable.Synchronized(hTable);

            SortedList sList = new SortedList();
            this.itemsAccessTime = SortedList.Synchronized(sList);
        }

        public object this[object key]
        {
            get
            {
                lock (lockMe)
                {
                    // A hit refreshes the item's access time, moving it to the newest end; a miss
                    // and a stored null both return null.
                    if (this.dataItems.ContainsKey(key) == true)
                    {
                        CacheItem item = (CacheItem)this.dataItems[key];
                        RefreshItemExpiry(item);
                        return (item.Data);
                    }
                    return (null);
                }
            }
            set
            {
                lock (lockMe)
                {
                    // Replacing a key removes the old item from both tables first, so the hash
                    // table add does not meet a duplicate key.
                    if (this.dataItems.ContainsKey(key) == true)
                    {
                        CacheItem itemToRemove = (CacheItem)this.dataItems[key];
                        RemoveItem(itemToRemove);
                    }

                    CacheItem item = CacheItem.CreateWithUniqueAccessTime(key, value, itemsAccessTime);
                    AddItem(item);
                }
            }
        }

        /// <summary>
        /// Adds with a caller-given access time. When full, the entry is accepted only if that time
        /// is later than the oldest item's, which AddItem then evicts; otherwise nothing changes
        /// and false is returned.
        /// </summary>
        public bool AddIfHasRoom(object key, object value, DateTime initialAccessTime)
        {
            lock (lockMe)
            {
                bool added = false;

                if (Count < MaxItemCount)
                {
                    added = true;
                }
                else
                {
                    CacheItem oldestItem = (CacheItem)this.itemsAccessTime.GetByIndex(0);
                    if (oldestItem.AccessTime < initialAccessTime)
                    {
                        added = true;
                    }
                }

                if (added)
                {
                    CacheItem item = CacheItem.CreateWithUniqueAccessTime(key, value, itemsAccessTime, initialAccessTime);
                    AddItem(item);
                }

                return (added);
            }
        }

        /// <summary>
        /// Enumerates the hash table, so entry values are CacheItem objects rather than the stored
        /// data; enumerating does not refresh access times.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return (this.dataItems.GetEnumerator());
        }

        public void CopyTo(Array array, int index)
        {
            this.dataItems.CopyTo(array, index);
        }

        public int Count
        {
            get
            {
                return (this.dataItems.Count);
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return (this.dataItems.IsSynchronized);
            }
        }

        /// <summary>
        /// Exposes the same lock the cache uses internally, so callers locking on it exclude the
        /// cache's own updates.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return (this.lockMe);
            }
        }

        /// <summary>
        /// Unlike the indexer setter, this does not remove an existing item for the key first.
        /// </summary>
        public void Add(object key, object value)
        {
            lock (lockMe)
            {
                CacheItem item = CacheItem.CreateWithUniqueAccessTime(key, value, itemsAccessTime);
                AddItem(item);
            }
        }

        public void Clear()
        {
            lock (lockMe)
            {
                this.dataItems.Clear();
                this.itemsAccessTime.Clear();
            }
        }

        /// <summary>
        /// Checks presence without refreshing the access time.
        /// </summary>
        public bool Contains(object key)
        {
            return (this.dataItems.Contains(key));
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return ((IDictionary)this.dataItems).GetEnumerator();
        }

        public bool IsFixedSize
        {
            get
            {
                return (this.dataItems.IsFixedSize);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return (this.dataItems.IsReadOnly);
            }
        }

        public ICollection Keys
        {
            get
            {
                return (this.dataItems.Keys);
            }
        }

        public void Remove(object key)
        {
            lock (lockMe)
            {
                // Hashtable returns null for a missing key, so removing an absent key does
                // nothing.
                CacheItem item = (CacheItem)this.dataItems[key];
                if (item != null)
                {
                    RemoveItem(item);
                }
            }
        }

        /// <summary>
        /// Returns CacheItem wrappers, not the raw data.
        /// </summary>
        public ICollection Values
        {
            get
            {
                return (this.dataItems.Values);
            }
        }

        private void AddItem(CacheItem item)
        {
            // Evicts before adding, so the new item is never itself a candidate for eviction.
            MakeRoomForMore();
            this.dataItems.Add(item.Key, item);
            this.itemsAccessTime.Add(item.AccessTime, item);
        }

        private void MakeRoomForMore()
        {
            // Drops least recently used items until there is room for one more; e.g. with
            // MaxItemCount 100 and 100 items, one is removed.
            while (Count >= MaxItemCount)
            {
                CacheItem oldestItem = (CacheItem)this.itemsAccessTime.GetByIndex(0);

                this.dataItems.Remove(oldestItem.Key);
                this.itemsAccessTime.Remove(oldestItem.AccessTime);
            }

            // Then prunes expired items, oldest first, while the count is at least
            // PreferredItemCount. E.g. with limits 100 and 50 and one minute, 70 items of which 30
            // were last touched over a minute ago shrink to 49, leaving 50 after the add.
            while ((Count >= PreferredItemCount) && (this.OldestItem.AccessTime.Add(this.LifetimeLimit) < DateTimeEx.Now))
            {
                RemoveItem(this.OldestItem);
            }
        }

        private void RefreshItemExpiry(CacheItem item)
        {
            // The old time must be removed while it is still the item's key; refreshing first
            // would leave a stale entry in the sorted list.
            this.itemsAccessTime.Remove(item.AccessTime);
            // Computed after the removal, so the item's own old slot does not push its new time
            // forward.
            item.RefreshToUniqueAccessTime(this.itemsAccessTime);
            this.itemsAccessTime.Add(item.AccessTime, item);
        }

        private void RemoveItem(CacheItem item)
        {
            // Removes by access time, so an item's time must only change through RefreshItemExpiry
            // while the item is listed.
            this.itemsAccessTime.Remove(item.AccessTime);
            this.dataItems.Remove(item.Key);
        }
    }

    /// <summary>
    /// Pairs a key and its data with the access time that orders it in Cache; the time changes only
    /// through the Refresh methods.
    /// </summary>
    [Serializable()]
    public class CacheItem
    {
        private DateTime accessTime;

        public DateTime AccessTime
        {
            get
            {
                return (this.accessTime);
            }
        }

        public readonly object Key;
        public readonly object Data;

        public CacheItem(object key, object data) :
            this(key, data, DateTimeEx.Now)
        {
        }

        private CacheItem(object key, object data, DateTime accessTime)
        {
            this.accessTime = accessTime;

            Key = key;
            Data = data;
        }

        /// <summary>
        /// Sets the current time without checking for collisions with other items.
        /// </summary>
        internal DateTime Refresh()
        {
            this.accessTime = DateTimeEx.Now;
            return (this.accessTime);
        }

        internal DateTime RefreshToUniqueAccessTime(IDictionary dictionary)
        {
            this.accessTime = GetUniqueAccessTimeForDateTime(dictionary, DateTimeEx.Now);
            return (this.accessTime);
        }

        internal static CacheItem CreateWithUniqueAccessTime(object key,
            object data, IDictionary dictionary, DateTime dateTime)
        {
            return (new CacheItem(key, data, GetUniqueAccessTimeForDateTime(dictionary, dateTime)));
        }

        internal static CacheItem CreateWithUniqueAccessTime(object key,
            object data, IDictionary dictionary)
        {
            return (new CacheItem(key, data, GetUniqueAccessTimeForDateTime(dictionary, DateTimeEx.Now)));
        }

        /// <summary>
        /// Steps forward one millisecond at a time until the time is not a key of dictionary; e.g.
        /// if T and T plus 1 ms are taken, T plus 2 ms is returned.
        /// </summary>
        private static DateTime GetUniqueAccessTimeForDateTime(IDictionary dictionary, DateTime dateTime)
        {
            DateTime uniqueTime = dateTime;

            while (dictionary.Contains(uniqueTime) == true)
            {
                uniqueTime = uniqueTime.AddMilliseconds(1);
            }

            return (uniqueTime);
        }
    }
}
