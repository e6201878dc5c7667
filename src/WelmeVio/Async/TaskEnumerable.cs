/*
 * Extension methods that let a Task<IEnumerable<T>> be used like a LINQ sequence, including in
 * query syntax through Select, SelectMany, Where and OrderBy. Each operator awaits the source task
 * and then applies a plain LINQ call, or fans out async work per element and gathers the results.
 * Adapters at the end turn such a task into an observable or into an ordinary IEnumerable whose
 * enumerator defers to the task's result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;

using WelmeVio.Functional;

namespace WelmeVio.Async
{
    public static class TaskEnumerable
    {
        /// <summary>
        /// Each GetEnumerator call builds a new Enumerator over the same task, so separate
        /// enumerations get separate underlying enumerators from the one awaited sequence.
        /// </summary>
        private class Enumerable<T> : IEnumerable<T>, IEnumerable
        {
            private readonly Task<IEnumerable<T>> txs;

            public Enumerable(Task<IEnumerable<T>> txs)
            {
                this.txs = txs;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return TaskEnumerable.GetEnumerator(txs);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class Enumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Every member, Dispose included, goes through Result, so even disposing an unused
            /// enumerator needs the source task's sequence.
            /// </summary>
            private readonly LazyTask<IEnumerator<T>> enumerator;

            public Enumerator(Task<IEnumerable<T>> txs)
            {
                enumerator = new LazyTask<IEnumerator<T>>(async () => (await txs).GetEnumerator());
            }

            public T Current
            {
                get
                {
                    return enumerator.Result.Current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public void Dispose()
            {
                enumerator.Result.Dispose();
            }

            public bool MoveNext()
            {
                return enumerator.Result.MoveNext();
            }

            public void Reset()
            {
                enumerator.Result.Reset();
            }
        }

        public static async Task<IEnumerable<U>> Select<T, U>(this Task<IEnumerable<T>> txs, Func<T, U> f)
        {
            return (await txs).Select(f);
        }

        public static async Task<IEnumerable<T>> Flatten<T>(this Task<IEnumerable<Task<IEnumerable<T>>>> t)
        {
            // WhenAll runs all inner tasks at once and keeps their results in the order of the
            // inner tasks, not the order they finish; inner results [1,2] and [3] flatten to
            // 1,2,3.
            return (await Task.WhenAll(await t)).Flatten();
        }

        public static async Task<IEnumerable<U>> SelectMany<T, U>(this Task<IEnumerable<T>> txs, Func<T, Task<IEnumerable<U>>> f)
        {
            // Select is enumerated by WhenAll, so f is called for every element up front and all
            // returned tasks run concurrently.
            return (await Task.WhenAll((await txs).Select(f))).Flatten();
        }

        public static Task<IEnumerable<V>> SelectMany<T, U, V>(this Task<IEnumerable<T>> txs, Func<T, Task<IEnumerable<U>>> f, Func<T, U, V> g)
        {
            // Pairs each element t with every u from f(t) through g, which is the shape query
            // syntax needs for a second from clause.
            return txs.SelectMany(t => f(t).Select(u => g(t, u)));
        }

        public static Task<IEnumerable<TSource>> OrderBy<TSource, TKey>(this Task<IEnumerable<TSource>> txs, Func<TSource, TKey> keySelector)
        {
            return txs.Select(xs => xs.OrderBy(keySelector).AsEnumerable());
        }

        public static Task<IEnumerable<TSource>> OrderByDescending<TSource, TKey>(this Task<IEnumerable<TSource>> txs, Func<TSource, TKey> keySelector)
        {
            return txs.Select(xs => xs.OrderByDescending(keySelector).AsEnumerable());
        }

        public static async Task<IEnumerable<TSource>> ThenBy<TSource, TKey>(this Task<IEnumerable<TSource>> txs, Func<TSource, TKey> keySelector)
        {
            // Precondition: the awaited sequence must be an IOrderedEnumerable, as an OrderBy or
            // OrderByDescending produces; otherwise the cast throws.
            return ((IOrderedEnumerable<TSource>)(await txs)).ThenBy(keySelector).AsEnumerable();
        }

        public static async Task<IEnumerable<TSource>> ThenByDescending<TSource, TKey>(this Task<IEnumerable<TSource>> txs, Func<TSource, TKey> keySelector)
        {
            return ((IOrderedEnumerable<TSource>)(await txs)).ThenByDescending(keySelector).AsEnumerable();
        }

        public static async Task<IEnumerable<T>> Where<T>(this Task<IEnumerable<T>> txs, Func<T, bool> selector)
        {
            return (await txs).Where(selector);
        }

        public static Task<IEnumerable<T>> WhereAsync<T>(this Task<IEnumerable<T>> txs, Func<T, Task<bool>> asyncSelector)
        {
            // Each element becomes a sequence that holds x only when the predicate result is true,
            // so the predicates run concurrently and kept elements stay in source order.
            return txs.SelectMany(async x => Maybe.When(await asyncSelector(x), x).AsEnumerable());
        }

        public static async Task<IEnumerable<T>> DistinctBy<T, TKey>(this Task<IEnumerable<T>> txs, Func<T, TKey> selector)
        {
            return (await txs).DistinctBy(selector);
        }

        public static Task<IEnumerable<T>> DistinctByAsync<T, TKey>(this Task<IEnumerable<T>> txs, Func<T, Task<TKey>> asyncSelector)
        {
            // One key set is shared by every predicate call made for this returned task.
            var keys = new HashSet<TKey>();
            // The lock is needed because selectors may finish on different threads at the same
            // time. HashSet.Add returns false for a key already seen, so for duplicate keys the
            // element whose key arrives first is kept, which is not always the first in sequence
            // order.
            return txs.WhereAsync(async x => { var key = await asyncSelector(x); lock (keys) { return keys.Add(key); } }).Memoise();
        }

        public static async Task<IEnumerable<T>> Memoise<T>(this Task<IEnumerable<T>> txs)
        {
            return (await txs).ToLazyList().AsEnumerable();
        }

        public static Task<IEnumerable<T>> ToTaskEnumerable<T>(this IEnumerable<T> xs)
        {
            return Task.FromResult(xs);
        }

        public static Task<IEnumerable<T>> FromResult<T>(T x)
        {
            return x.Singleton().ToTaskEnumerable();
        }

        public static Task<IEnumerable<T>> FromEmpty<T>()
        {
            return Enumerable.Empty<T>().ToTaskEnumerable();
        }

        public static Task<IEnumerable<T>> Do<T>(this Task<IEnumerable<T>> txs, Action<T> action)
        {
            return txs.Do(xs => xs.ForAll(action));
        }

        public static IObservable<T> TaskEnumerableToObservable<T>(this Task<IEnumerable<T>> txs)
        {
            // The one inner observable is subscribed through Concat, so elements are pushed in
            // sequence order after the task completes, and a faulted task arrives as OnError.
            return txs.Select(xs => xs.ToObservable()).ToObservable().Concat();
        }

        public static IEnumerable<T> ToEnumerable<T>(this Task<IEnumerable<T>> txs)
        {
            return new Enumerable<T>(txs);
        }

        public static IEnumerator<T> GetEnumerator<T>(this Task<IEnumerable<T>> txs)
        {
            return new Enumerator<T>(txs);
        }
    }
}
