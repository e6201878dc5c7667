/*
 * Wraps an ICollection<T> so each ICollection<T> operation runs inside a lock on the inner
 * collection's SyncRoot, with Count and enumeration inherited from SynchronizedEnumerable. Each
 * call holds the lock only for its own duration, so a check followed by a change, such as Contains
 * then Add, needs the caller to lock SyncRoot around both.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    /// <summary>Provides a thread-safe collection container.</summary>
    [Serializable()]
    public class SynchronizedCollection<C, T> : SynchronizedEnumerable<C, T>, ICollection<T>
        where C : ICollection<T>, ICollection
    {
        public SynchronizedCollection(C inner) : base(inner) { }

        public bool IsReadOnly
        {
            get { lock (SyncRoot) { return inner.IsReadOnly; } }
        }

        public void Add(T item)
        {
            lock (SyncRoot) { inner.Add(item); }
        }

        public void Clear()
        {
            lock (SyncRoot) { inner.Clear(); }
        }

        public bool Contains(T item)
        {
            lock (SyncRoot) { return inner.Contains(item); }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot) { inner.CopyTo(array, arrayIndex); }
        }

        public bool Remove(T item)
        {
            lock (SyncRoot) { return inner.Remove(item); }
        }
    }
}
