/*
 * Static factories and LINQ operators for LazyTask<T>. Each Create overload hands a delegate, task
 * or plain value to the matching LazyTask<T> constructor. Select and SelectMany wrap an async
 * delegate that awaits the source and then applies the caller's functions, which lets C# query
 * syntax compose these values.
 */
namespace WelmeVio.Async
{
    using System;
    using System.Threading.Tasks;

    public static class LazyTask
    {
        public static LazyTask<T> Create<T>(Func<Task<T>> f)
        {
            return new LazyTask<T>(f);
        }

        public static LazyTask<T> Create<T>(Func<T> f)
        {
            return new LazyTask<T>(f);
        }

        public static LazyTask<T> Create<T>(Task<T> t)
        {
            return new LazyTask<T>(t);
        }

        public static LazyTask<T> Create<T>(T t)
        {
            return new LazyTask<T>(t);
        }

        public static LazyTask<T> ToLazyTask<T>(this Lazy<Task<T>> lt)
        {
            // Lazy.Value is read inside the delegate, so the Lazy is forced only when that
            // delegate runs, not here.
            return LazyTask.Create(() => lt.Value);
        }

        public static LazyTask<U> Select<T, U>(this LazyTask<T> lt, Func<T, U> f)
        {
            return LazyTask.Create(async () => f(await lt));
        }

        public static LazyTask<U> SelectMany<T, U>(this LazyTask<T> lt, Func<T, LazyTask<U>> f)
        {
            return LazyTask.Create(async () =>
            {
                var t = await lt;
                var u = await f(t);
                return u;
            });
        }

        public static LazyTask<V> SelectMany<T, U, V>(this LazyTask<T> lt, Func<T, LazyTask<U>> f, Func<T, U, V> g)
        {
            return LazyTask.Create(async () =>
            {
                // This two-selector form serves query expressions with two from clauses; g
                // receives both the outer and the inner result.
                var t = await lt;
                var u = await f(t);
                return g(t, u);
            });
        }
    }
}
