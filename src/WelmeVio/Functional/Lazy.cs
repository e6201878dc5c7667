/*
 * Factory and query operators for Lazy<T>, so LINQ query syntax can compose deferred values.
 * Select, SelectMany and Flatten each build a new Lazy whose factory reads the inputs' Value only
 * when the result's Value is read. Force reads Value now and returns the same instance.
 */
using System;

namespace WelmeVio.Functional
{
    public static class Lazy
    {
        public static Lazy<T> Create<T>(Func<T> f)
        {
            return new Lazy<T>(f);
        }

        public static Lazy<T> Create<T>(T t)
        {
            return Create(() => t);
        }

        public static Lazy<T2> Select<T1, T2>(this Lazy<T1> x, Func<T1, T2> f)
        {
            return Create(() => f(x.Value));
        }

        public static Lazy<T2> SelectMany<T1, T2>(this Lazy<T1> x, Func<T1, Lazy<T2>> f)
        {
            return Create(() => f(x.Value).Value);
        }

        public static Lazy<T3> SelectMany<T1, T2, T3>(this Lazy<T1> x, Func<T1, Lazy<T2>> f, Func<T1, T2, T3> g)
        {
            return Create(() => g(x.Value, f(x.Value).Value));
        }

        public static Lazy<T> Flatten<T>(this Lazy<Lazy<T>> x)
        {
            return Create(() => x.Value.Value);
        }

        public static Lazy<T> Force<T>(this Lazy<T> lx)
        {
            var _ = lx.Value;
            return lx;
        }
    }
}
