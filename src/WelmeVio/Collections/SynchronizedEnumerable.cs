/*
 * Holds an inner collection and exposes its enumeration and non-generic ICollection members, using
 * the inner collection's SyncRoot as the shared lock for this class and its subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    /// <summary>Provides a thread-safe enumerable collection container.</summary>
    [Serializable()]
    public class SynchronizedEnumerable<C, T> : IEnumerable<T>, ICollection
        where C : IEnumerable<T>, ICollection
    {
        protected C inner;

        #region Constructor

        public SynchronizedEnumerable(C inner)
        {
            this.inner = inner;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The lock is held only while the enumerator is created; iterating it happens outside
            // the lock.
            lock (SyncRoot) { return inner.GetEnumerator(); }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection Members

        public int Count
        {
            get { lock (SyncRoot) { return inner.Count; } }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            // Derived classes lock this same object, so code that locks the inner collection's
            // SyncRoot directly is serialized with them.
            get { return ((ICollection)inner).SyncRoot; }
        }

        void ICollection.CopyTo(Array array, int arrayIndex)
        {
            lock(SyncRoot) { ((ICollection)inner).CopyTo(array, arrayIndex); }
        }

        #endregion
    }
}
