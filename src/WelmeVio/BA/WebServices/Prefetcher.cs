/*
 * Runs queued background actions on a fixed set of below-normal-priority threads and drops work
 * that waited too long. Enqueue stamps each action with the current UTC time and puts it in a
 * bounded buffer, and each thread's Loop takes items from it, skips stale ones and runs the rest.
 * The constructor only creates the threads, so Start must be called before anything runs, and
 * Dispose aborts the threads before disposing the shared buffer.
 */
using System;
using System.Threading;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
{
    /// <summary>
    /// Separate thread-pool for filling caches of data ahead of when it's
    /// needed.
    /// </summary>
    public class Prefetcher : IDisposable
    {
        private MBuffer<Tuple<DateTime, Action>> queue;
        private Thread[] threads;
        private TimeSpan maxAge;

        public Prefetcher(int numThreads, int maxQueueLength, TimeSpan maxAge)
        {
            this.maxAge = maxAge;
            queue = new MBuffer<Tuple<DateTime, Action>>(maxQueueLength);
            threads = new Thread[numThreads];
            for (int i = 0; i < numThreads; ++i)
            {
                threads[i] = new Thread(Loop);
                threads[i].Priority = ThreadPriority.BelowNormal;
                threads[i].IsBackground = true;
            }
        }

        private void Loop()
        {
            while (true)
            {
                var item = queue.Take();
                // Age runs from enqueue time to dequeue time; with a maxAge of 30 seconds, an item
                // taken 45 seconds after Enqueue is skipped.
                if (DateTime.UtcNow - item.Item1 > maxAge)
                {
                    // Discard this item.  It's too old.
                    continue;
                }

                // Exceptions from an action are swallowed so that one failing action does not end
                // the worker thread.
                try
                {
                    item.Item2();
                }
                catch
                {
                }

                Thread.Yield();
            }
        }

        public bool Enqueue(Action a)
        {
            // Passes on the result of TryPut, so callers can tell when the item was not queued.
            return queue.TryPut(Tuple.Create(DateTime.UtcNow, a));
        }

        public void Start()
        {
            foreach (var t in threads)
            {
                t.Start();
            }
        }

        public void Abort()
        {
            foreach (var t in threads)
            {
                t.Abort();
            }
        }

        public void Dispose()
        {
            Abort();
            queue.Dispose();
        }
    }
}
