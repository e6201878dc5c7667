/*
 * Wraps a Queue<T> so that each operation locks SyncRoot before forwarding to it. The enumerable
 * constructor copies the items into a new queue.
 */
using System.Collections.Generic;

namespace WelmeVio.Collections
{
    [System.Serializable()]
    public class SynchronizedQueue<T> : SynchronizedEnumerable<Queue<T>, T>
    {
        public SynchronizedQueue(Queue<T> q) : base(q)
        {
        }

        public SynchronizedQueue(IEnumerable<T> collection) : this(new Queue<T>(collection))
        {
        }

        public void Clear()
        {
            lock (SyncRoot)
                inner.Clear();
        }

        public bool Contains(T item)
        {
            lock (SyncRoot)
                return inner.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot)
                inner.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Dequeue and Peek on an empty queue throw InvalidOperationException from Queue&lt;T&gt;.
        /// A count check followed by a take spans two locks, so hold SyncRoot around both.
        /// </summary>
        public T Dequeue()
        {
            lock (SyncRoot)
                return inner.Dequeue();
        }

        public void Enqueue(T item)
        {
            lock (SyncRoot)
                inner.Enqueue(item);
        }

        public T Peek()
        {
            lock (SyncRoot)
                return inner.Peek();
        }

        public T[] ToArray()
        {
            lock (SyncRoot)
                return inner.ToArray();
        }
    }
}
