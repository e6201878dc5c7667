/*
 * Extension methods let a Task holding a Maybe be mapped, chained and flattened as one value, so
 * C# query syntax works over async optional results. Each operator awaits the outer task and then
 * uses Maybe's Select or Match, with a Nothing case answered by FromNothing.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Async
{
    using Functional;

    public static class TaskMaybe
    {
        async static public Task<Maybe<U>> Select<T, U>(this Task<Maybe<T>> txs, Func<T, U> f)
            => (await txs).Select(f);

        /// <summary>
        /// Awaits the outer Maybe, then awaits the nested task only when a value exists.
        /// </summary>
        async static public Task<Maybe<T>> Flatten<T>(this Task<Maybe<Task<Maybe<T>>>> t)
            => await (await t).Match(() => FromNothing<T>(), x => x);

        async static public Task<Maybe<U>> SelectMany<T, U>(this Task<Maybe<T>> txs, Func<T, Task<Maybe<U>>> f)
            => await (await txs).Select(f).Match(() => FromNothing<U>(), x => x);

        /// <summary>
        /// Projection g gets both the original value and the inner result, the shape two from
        /// clauses need.
        /// </summary>
        static public Task<Maybe<V>> SelectMany<T, U, V>(this Task<Maybe<T>> txs, Func<T, Task<Maybe<U>>> f, Func<T, U, V> g)
            => txs.SelectMany(t => f(t).Select(u => g(t, u)));

        static public async Task<IEnumerable<T>> AsTaskEnumerable<T>(this Task<Maybe<T>> txs)
            => (await txs).AsEnumerable();

        /// <summary>
        /// Async only to wrap m in a completed task.
        /// </summary>
        static public async Task<Maybe<T>> ToTaskMaybe<T>(this Maybe<T> m)
            => m;

        static public Task<Maybe<T>> ToTaskMaybe<T>(this Maybe<Task<T>> mt)
            => mt.Match(() => FromNothing<T>(), async t => Maybe.Create(await t));

        static public Task<Maybe<T>> FromResult<T>(T x)
            => Maybe<T>.Just(x).ToTaskMaybe();

        static public Task<Maybe<T>> FromNothing<T>()
            => Maybe<T>.Nothing.ToTaskMaybe();

        static public Task<Maybe<T>> Do<T>(this Task<Maybe<T>> tm, Action<T> action)
            => tm.Do(xs => xs.Do(action));
    }
}
