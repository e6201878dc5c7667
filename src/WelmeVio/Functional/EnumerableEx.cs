using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.Functional
{
    /// <summary>
    /// Extensions over IEnumerable used across the product.
    /// </summary>
    public static class EnumerableEx
    {
        /// <summary>
        /// Runs a on every element, at once and in order.
        /// </summary>
        public static void ForAll<T>(this IEnumerable<T> xs, Action<T> a)
        {
            foreach (var x in xs)
                a(x);
        }

        /// <summary>
        /// Disposes every element, in order.
        /// </summary>
        public static void DisposeAll<T>(this IEnumerable<T> xs) where T : IDisposable
        {
            foreach (var x in xs)
                x.Dispose();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> xs)
        {
            return !xs.Any();
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> xs)
        {
            return xs == null || !xs.Any();
        }

        /// <summary>
        /// Puts sep between the elements, never before the first or after the last.
        /// </summary>
        public static IEnumerable<T> Intersperse<T>(this IEnumerable<T> xs, T sep)
        {
            bool first = true;
            foreach (var x in xs)
            {
                if (!first)
                    yield return sep;
                first = false;
                yield return x;
            }
        }

        /// <summary>
        /// Endless: x again and again.
        /// </summary>
        public static IEnumerable<T> Repeat<T>(T x)
        {
            return Enumerable<T>.Repeat(x);
        }

        public static IEnumerable<T> Singleton<T>(this T x)
        {
            return Enumerable<T>.Singleton(x);
        }

        /// <summary>
        /// Pairs the elements of xs and ys in order; stops at the end of the shorter one.
        /// </summary>
        public static IEnumerable<Tuple<T, U>> Zip<T, U>(this IEnumerable<T> xs, IEnumerable<U> ys)
        {
            return xs.Zip(ys, Tuple.Create);
        }

        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> xss)
        {
            return xss.SelectMany(xs => xs);
        }

        /// <summary>
        /// Keeps the first element of each key, in order; lazy.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> xs, Func<T, TKey> keySelector)
        {
            var keys = new HashSet<TKey>();
            foreach (var x in xs)
                if (keys.Add(keySelector(x)))
                    yield return x;
        }

        /// <summary>
        /// Each element is read from xs once, when first needed, and kept.
        /// </summary>
        public static LazyList<T> ToLazyList<T>(this IEnumerable<T> xs)
        {
            return new LazyList<T>(xs);
        }

        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static ulong Sum(IEnumerable<ulong> xs)
        {
            ulong sum = 0;
            foreach (var x in xs)
                sum += x;
            return sum;
        }
    }
}
