/*
 * Lazy list combinators over IEnumerable<T>, in the style of functional list operations. Most
 * methods are iterators, so no work happens until the result is enumerated, and each new
 * enumeration runs the source again. Match splits a sequence into its head and the remaining tail,
 * and CrossProduct recurses through it together with crossProd. Repeat, Cycle and Iterate never
 * end on their own, so callers bound them with Take or TakeWhile.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Functional
{
    public static class Enumerable<T>
    {
        public static IEnumerable<T> Empty
        {
            get
            {
                yield break;
            }
        }

        public static IEnumerable<T> Cons(T x, IEnumerable<T> ys)
        {
            yield return x;
            foreach (T x_ in ys) yield return x_;
        }

        public static bool IsEmpty(IEnumerable<T> xs)
        {
            // Pulls at most one element, so it also works on infinite sequences.
            foreach (T x in xs) return false;
            return true;
        }

        public static IEnumerable<T> Singleton(T x)
        {
            yield return x;
        }

        public static U Match<U>(IEnumerable<T> xs, U nil, Func<T, IEnumerable<T>, U> cons)
        {
            return Enumerable<T>.Match(xs, () => nil, cons);
        }

        static IEnumerable<T> fromEnumerator(IEnumerator<T> e)
        {
            while (e.MoveNext())
                yield return e.Current;
        }

        /// <summary>
        /// The tail passed to cons reads from this same enumerator, so it yields the remaining
        /// items only on its first enumeration.
        /// </summary>
        public static U Match<U>(IEnumerable<T> xs, Func<U> nil, Func<T, IEnumerable<T>, U> cons)
        {
            var e = xs.GetEnumerator();
            return e.MoveNext()
                ? cons(e.Current, fromEnumerator(e))
                : nil();
        }

        public static IEnumerable<T> Concat<U>(IEnumerable<U> xss)
            where U : IEnumerable<T>
        {
            foreach (var xs in xss)
                foreach (var x in xs)
                    yield return x;
        }

        public static IEnumerable<T> Append(IEnumerable<T> xs, IEnumerable<T> ys)
        {
            foreach (var x in xs) yield return x;
            foreach (var y in ys) yield return y;
        }

        public static IEnumerable<U> Map<U>(Func<T, U> f, IEnumerable<T> xs)
        {
            foreach (var x in xs) yield return f(x);
        }

        public static IEnumerable<U> ConcatMap<U>(Func<T, IEnumerable<U>> f, IEnumerable<T> xs)
        {
            return Enumerable<U>.Concat(Enumerable<T>.Map(f, xs));
        }

        public static U Foldl<U>(Func<U, T, U> f, U a, IEnumerable<T> xs)
        {
            foreach (T x in xs) a = f(a, x);
            return a;
        }

        public static int Length(IEnumerable<T> xs)
        {
            return Enumerable<T>.Foldl((n, x) => n + 1, 0, xs);
        }

        public static IEnumerable<T> Reverse(IEnumerable<T> xs)
        {
            // Each step wraps the accumulator in another Cons, so [1,2,3] becomes Cons(3, Cons(2,
            // Cons(1, Empty))), which yields 3, 2, 1.
            return Enumerable<T>.Foldl((ys, x) => Enumerable<T>.Cons(x, ys), Enumerable<T>.Empty, xs);
        }

        public static IEnumerable<T> Filter(Func<T, bool> f, IEnumerable<T> xs)
        {
            foreach (var x in xs)
                if (f(x)) yield return x;
        }

        public static IEnumerable<T> TakeWhile(Func<T, bool> f, IEnumerable<T> xs)
        {
            foreach (var x in xs)
                if (f(x))
                    yield return x;
                else
                    yield break;
        }

        public static IEnumerable<T> Take(int n, IEnumerable<T> xs)
        {
            // The counter is set inside the iterator, so each enumeration starts again from n. For
            // n = 2 the predicate sees i as 2, then 1, then 0, which ends the sequence after two
            // items. Zero or a negative n gives an empty result.
            int i = n;
            foreach (var y in Enumerable<T>.TakeWhile(x => i-- > 0, xs)) yield return y;
        }

        public static IEnumerable<T> DropWhile(Func<T, bool> f, IEnumerable<T> xs)
        {
            bool dropping = true;
            foreach (var x in xs)
            {
                if (dropping)
                    if (f(x))
                        continue;
                    else
                        dropping = false;
                yield return x;
            }
        }

        public static IEnumerable<T> Drop(int n, IEnumerable<T> xs)
        {
            // For n = 2 over a, b, c, the items a and b are dropped and c passes. After the first
            // kept item, DropWhile stops calling the predicate.
            int i = n;
            foreach (var y in Enumerable<T>.DropWhile(x => i-- > 0, xs)) yield return y;
        }

        public static IEnumerable<T> Repeat(T x)
        {
            while (true) yield return x;
        }

        public static IEnumerable<T> Cycle(IEnumerable<T> xs)
        {
            // Without this check, an empty source would loop forever without yielding anything.
            if (Enumerable<T>.IsEmpty(xs)) yield break;
            while (true)
                foreach (T x in xs) yield return x;
        }

        public static IEnumerable<T> Iterate(Func<T, T> f, T x)
        {
            while (true)
            {
                yield return x;
                // Yields x, f(x), f(f(x)) and so on.
                x = f(x);
            }
        }

        public static IEnumerable<V> ZipWith<U, V>(Func<T, U, V> f, IEnumerable<T> xs, IEnumerable<U> ys)
        {
            var ex = xs.GetEnumerator();
            var ey = ys.GetEnumerator();
            // Stops at the shorter sequence. Because ex is advanced first, ey is not advanced once
            // xs runs out.
            while (ex.MoveNext() && ey.MoveNext())
                yield return f(ex.Current, ey.Current);
        }

        private static KeyValuePair<T, U> zipPair<U>(T x, U y)
        {
            return new KeyValuePair<T, U>(x, y);
        }

        public static IEnumerable<KeyValuePair<T, U>> Zip<U>(IEnumerable<T> xs, IEnumerable<U> ys)
        {
            return Enumerable<T>.ZipWith<U, KeyValuePair<T, U>>(zipPair, xs, ys);
        }
        static IEnumerable<IEnumerable<T>> crossProd<X>(X xs, IEnumerable<X> yss)
            where X : IEnumerable<T>
        {
            // Each combination of the remaining sequences gets each item of xs prepended, so the
            // first sequence varies fastest. For [[1,2],[3,4]] the output is [1,3], [2,3], [1,4],
            // [2,4].
            foreach (var ys in Enumerable<T>.CrossProduct(yss))
                foreach (var x in xs)
                    yield return Cons(x, ys);
        }
        public static IEnumerable<IEnumerable<T>> CrossProduct<X>(IEnumerable<X> xss) 
            where X : IEnumerable<T>
        {
            // With no sequences the result is a single empty combination. If any inner sequence is
            // empty, there are no combinations at all.
            return Enumerable<X>.Match(xss, Enumerable<IEnumerable<T>>.Singleton(Empty), crossProd);
        }
    }
}
