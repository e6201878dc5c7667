namespace WelmeVio.Async
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;

    public static class ObservableEx
    {
        /// <summary>
        /// Each factory runs only after the previous task has finished, and every new subscription
        /// runs them all again. A faulting task ends the sequence with its exception.
        /// </summary>
        public static IObservable<T> Sequence<T>(this IEnumerable<Func<Task<T>>> fs)
        {
            return Observable.Create<T>(
                async obs =>
                {
                    foreach (var f in fs)
                    {
                        obs.OnNext(await f());
                    }

                    obs.OnCompleted();
                });
        }

        public static IObservable<T> WithRetry<T, E>(
            this Func<IObservable<T>> f,
            int                       numTries,
            TimeSpan                  retryInterval,
            double                    backoffMultiplier,
            BehaviorSubject<TimeSpan> timeoutBehavior,
            IObserver<RetryEventArgs> observer)
            where E: Exception
        {
            return f.WithRetryImpl<T, E>(numTries, retryInterval, backoffMultiplier, timeoutBehavior.Value, timeoutBehavior, observer);
        }

        private static IObservable<T> WithRetryImpl<T, E>(
            this Func<IObservable<T>> f,
            int                       numTries,
            TimeSpan                  retryInterval,
            double                    backoffMultiplier,
            TimeSpan                  timeout,
            BehaviorSubject<TimeSpan> timeoutBehavior,
            IObserver<RetryEventArgs> observer)
            where E: Exception
        {
            // Rx Timeout limits the wait for the first item and the gap between items. It does not
            // limit the total run time.
            return f().Timeout(timeout)
	                 .Catch<T, Exception>(
	                     e =>
	                     {
	                         // Timeouts are retried even when they are not of type E. The longer
	                         // timeout is published so that later calls sharing the subject start
	                         // with it. The subject only ever grows.
	                         if (e is TimeoutException)
	                         {
	                             if (timeout > timeoutBehavior.Value)
	                             {
	                                 timeoutBehavior.OnNext(timeout);
	                             }
                             }
                             else if (!(e is E))
                             {
                                 return Observable.Throw<T>(e);
                             }

                             // numTries counts every attempt, including the first. For example, 3
                             // means one try and at most two retries, and 1 or less fails on the
                             // first error.
                             var tries = numTries - 1;

	                         if (tries <= 0)
	                         {
	                             // The last failure is kept as the inner exception.
	                             return Observable.Throw<T>(new MaximumRetriesException(e));
	                         }

	                         // The event carries the number of attempts left and the delay about
	                         // to be waited.
	                         observer.OnNext(new RetryEventArgs(tries, e, retryInterval));

	                         // Both delay and timeout grow by the multiplier. For example, with a
	                         // 1s interval, a 10s timeout and a multiplier of 2, the retries wait
	                         // 1s, 2s, 4s with timeouts of 20s, 40s, 80s. Items emitted before a
	                         // failure were already passed on, so a retried stream can repeat
	                         // them. The factory is called now, and only the subscription waits.
	                         return f.WithRetryImpl<T, E>(tries, retryInterval.MultiplyBy(backoffMultiplier), backoffMultiplier, timeout.MultiplyBy(backoffMultiplier), timeoutBehavior, observer)
		                             .DelaySubscription(retryInterval);
	                     });
	    }

	    public static Task DoManyAsync<T>(this IObservable<T> observable, CancellationToken cancellationToken, params Func<IObservable<T>, CancellationToken, Task>[] doers)
	    {
	        return observable.DoManyAsync<T>(cancellationToken, doers.AsEnumerable());
	    }

	    public static Task DoManyAsync<T>(this IObservable<T> observable, CancellationToken cancellationToken, IEnumerable<Func<IObservable<T>, CancellationToken, Task>> doers)
	    {
	        cancellationToken.ThrowIfCancellationRequested();
            var connectable = observable.Publish();
	        // ToArray runs every doer before Connect. Doers must subscribe before returning, or
	        // they miss the first items.
	        var doerTasks = doers.Select(f => f(connectable.AsObservable(), cancellationToken)).ToArray();
	        // One shared subscription to the source feeds all doers. It is released after all doer
	        // tasks end.
	        var disposable = connectable.Connect();
	        return Task.WhenAll(doerTasks).Finally(() => disposable.Dispose());
	    }

	    public static IObservable<TAccumulate> ScanStartingWithSeed<TSource, TAccumulate>(this IObservable<TSource> source, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> accumulator)
	    {
	        // The seed is emitted first, so an empty source still yields one value. For example,
	        // seed 0 summing 1, 2 gives 0, 1, 3.
	        return source.Scan(seed, accumulator).StartWith(seed);
	    }

        public static Task ForEachTaskAsync<T>(this IObservable<T> xs, Func<T, Task> f)
	    {
	        return xs.ForEachTaskAsync((x, ct) => f(x));
	    }

        public static Task ForEachTaskAsync<T>(this IObservable<T> xs, Func<T, CancellationToken, Task> f)
        {
            return xs.ForEachTaskAsync(f, CancellationToken.None);
        }

        public static async Task ForEachTaskAsync<T>(this IObservable<T> xs, Func<T, CancellationToken, Task> f, CancellationToken cancellationToken)
	    {
	        // Each item starts its own task as it arrives, without waiting for earlier tasks.
	        // Completion waits for the source and all tasks, and any failure faults the whole
	        // call.
	        await xs.SelectMany(
	            x =>
	            {
	                return Observable.FromAsync(async ct =>
                    {
                        // Either disposing the subscription or the caller's token cancels the work
                        // for this item.
                        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancellationToken))
                        {
                            cts.Token.ThrowIfCancellationRequested();
                            await f(x, cts.Token);
                        }
                    });
	            })
	            .LastOrDefaultAsync();
	    }

        /// <summary>
        /// This is intended to be used in conjunction with <see cref="ToSemaphoreControlledObservable{T}"/> as a way to
        /// consume <see cref="Resource{T}"/>.
        /// </summary>
        public static Task UsingEachResourceAsync<T>(this IObservable<Resource<T>> xs, Func<T, CancellationToken, Task> f, CancellationToken cancellationToken)
        {
            return xs.ForEachTaskAsync(async (resource, ct) =>
            {
                // The resource is disposed only after f's task completes or fails.
                using (resource)
                {
                    await f(resource.Value, ct);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Returns an <see cref="IObservable{T}"/> that will not produce its next item in its sequence until a token from the specified semaphore has been acquired.
        /// </summary>
        /// <remarks>This is intended to be used in conjunction with <see cref="ForEachTaskAsync{T}(System.IObservable{T},System.Func{T,System.Threading.CancellationToken,System.Threading.Tasks.Task},System.Threading.CancellationToken)"/> as a sequence-aware mechanism for throttling describing the lifetime of a resource.</remarks>
        public static IObservable<Resource<T>> ToSemaphoreControlledObservable<T>(this IEnumerable<T> xs, SemaphoreSlim semaphore)
        {
            return Observable.Create<Resource<T>>(async (obs, ct) =>
                {
                    foreach (var x in xs)
                    {
                        // Each item waits for a semaphore slot before it is emitted, and the
                        // enumerable is only advanced as slots free up. Disposing the subscription
                        // cancels the wait.
                        var token = await semaphore.UseAsync(ct);
                        obs.OnNext(Resource.Create(x, token));
                    }
                });
        }

        public static IConnectableObservable<T> BufferUntilSubscribed<T>(this IObservable<T> source, IScheduler scheduler)
        {
            return new BufferUntilSubscribedObservable<T>(source, scheduler);
        }

        /// <remarks>
        /// This uses Scheduler.Immediate as the default scheduler to prevent thread hopping and the case where buffered
        /// items are emitted on the same thread as the node unlocking the mutex and closing the pending transaction
        /// that is in the middle of pushing an updated model. This allows the scheduler to be used for testing without
        /// specifying the scheduler, which sets the immediate scheduler as the default.
        /// </remarks>
        public static IConnectableObservable<T> BufferUntilSubscribed<T>(this IObservable<T> source)
        {
            return new BufferUntilSubscribedObservable<T>(source, Scheduler.Immediate);
        }

        /// <remarks>
        /// Rx's Concat operator doesn't work with hot sequences that are waiting for initialization in order to continue.
        /// Concat subscribes to a subsequent inner sequence only after the the current inner sequence completes. Subsequent
        /// inner sequences that broadcast initialization signals won't broadcast until the current inner sequence completes,
        /// and thus prevent successive inner sequences from being subscribed to in the first place.
        /// This Concat is useful for hot sequences that depend on initialization signals to continue producing their values.
        /// <example>
        /// HotConcat(SequenceReceivedSignalSynchronization.CreateWaitSignalObservable(transaction.SendingNode, TransactionResponseCode.Success), responses.Where(r => r.RequestId == transaction.RequestId));
        /// </example>
        /// </remarks>
        public static IObservable<T> HotConcat<T>(params IObservable<T>[] sources)
        {
            var buffered = sources.Select(s => s.BufferUntilSubscribed()).ToArray();
            var subscriptions = new CompositeDisposable(buffered.Select(s => s.Connect()).ToArray());

            return Observable.Create<T>(observer =>
            {
                var disposable = new SingleAssignmentDisposable();
                // Disposing any one subscription also disposes the connections made above, which
                // all subscribers share.
                var composite = new CompositeDisposable(subscriptions, disposable);
                disposable.Disposable = buffered.Concat().Subscribe(observer);
                return composite;
            });
        }
	}
}
