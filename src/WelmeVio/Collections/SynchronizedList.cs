/*
 * Adds IList<T> members to the synchronized collection wrapper. Each member locks SyncRoot and
 * forwards to the wrapped inner list, so index-based reads and writes run one at a time with other
 * locked calls. The one-parameter form fixes the list type to List<T> and adds ToArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    [Serializable()]
    public class SynchronizedList<C, T> : SynchronizedCollection<C, T>, IList<T>
        where C : IList<T>, ICollection
    {
        public SynchronizedList(C inner) : base(inner)
        {
        }

        public int IndexOf(T item)
        {
            lock (SyncRoot)
                return inner.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            lock (SyncRoot)
                inner.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            lock (SyncRoot)
                inner.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                lock (SyncRoot)
                    return inner[index];
            }
            set
            {
                lock (SyncRoot)
                    inner[index] = value;
            }
        }
    }

    [Serializable()]
    public class SynchronizedList<T> : SynchronizedList<List<T>, T>
    {
        public SynchronizedList(List<T> inner) : base(inner)
        {
        }

        /// <summary>
        /// Copies under the lock, giving a snapshot that later changes do not affect.
        /// </summary>
        public T[] ToArray()
        {
            lock (SyncRoot)
                return inner.ToArray();
        }
    }
}
