/*
 * Hands out semaphore slots in the order callers asked for them. Each WaitAsync call queues its
 * own completion source and starts one wait on the inner SemaphoreSlim. Whichever wait gets in
 * completes the oldest queued source still open, not necessarily its own. A counter shared by
 * WaitAndDequeue, Release and Dispose tracks the slots that have been taken.
 */
using WelmeVio.Config;
using WelmeVio.Functional;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Async
{
    public class FifoSemaphore : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Waiters in arrival order; sources canceled before their turn get skipped when dequeued.
        /// </summary>
        private readonly ConcurrentQueue<AutoCancelTaskCompletionSource<Unit>> _queue = new ConcurrentQueue<AutoCancelTaskCompletionSource<Unit>>();

        private int _semaphoreEntranceCount;
        private static readonly TimeSpan _waitTime;

        static FifoSemaphore()
        {
            _waitTime = TimeSpan.FromSeconds(ConfigHelper.GetPropertyAsInt(string.Empty, "FifoSemaphoreWaitTimeSec", 10));
        }

        public FifoSemaphore(int initialCount)
        {
            _semaphore = new SemaphoreSlim(initialCount);
        }

        public FifoSemaphore(int initialCount, int maxCount)
        {
            _semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        public async Task<bool> WaitAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var tcs = new AutoCancelTaskCompletionSource<Unit>())
            {
                _queue.Enqueue(tcs);
                // This is started before tcs is awaited, so every call adds one inner wait; its
                // result tells whether that wait took a slot, with failures turned into false.
                Task<bool> waitAndDequeueTask = WaitAndDequeue(cancellationToken).IgnoreExceptions((Exception _) => false);
                using (cancellationToken.Register(() => tcs.TrySetCanceled()))
                {
                    try
                    {
                        await tcs.Task;
                    }
                    catch (OperationCanceledException)
                    {
                        // The inner wait may already hold a slot although this caller gave up, so
                        // the slot is handed back.
                        if (await waitAndDequeueTask)
                        {
                            Release();
                        }
                        throw;
                    }
                }
                return await waitAndDequeueTask;
            }    
        }

        private async Task<bool> WaitAndDequeue(CancellationToken cancellationToken)
        {
            if (await this._semaphore.WaitAsync(Timeout.Infinite, cancellationToken))
            {
                Interlocked.Increment(ref _semaphoreEntranceCount);
                // Canceled sources refuse the result and the loop moves on, so each entry wakes at
                // most one live waiter.
                while (_queue.TryDequeue(out var tcs))
                {
                    if (tcs.TrySetResult(Unit.Instance))
                    {
                        break;
                    }
                }
                return true;
            }
            return false;
        }
        
        public void Release()
        {
            // After Dispose sets the count to 0, a late Release drops it to -1 and leaves the
            // inner semaphore alone.
            if (Interlocked.Decrement(ref this._semaphoreEntranceCount) >= 0)
            {
                this._semaphore.Release();
            }
        }

        public async Task<IDisposable> UseAsync(CancellationToken cancellationToken = default)
        {
            var waitTask = this.WaitAsync(cancellationToken);
            await waitTask.AwaitWithPeriodicGC(_waitTime);
            // False means the inner wait was canceled or failed.
            if (!await waitTask)
            {
                throw new OperationCanceledException(cancellationToken);
            }
            return FinalizableDisposable.Create(() => Release());
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _semaphoreEntranceCount, 0);
            _queue.DisposeAll();
            _semaphore.Dispose();
        }
    }
}
