/*
 * Map overloads: plain sequences are mapped here, while IFunctor values hand the function to their
 * own Map.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Functional
{
    public static class Functor
    {
        public static IEnumerable<U> Map<T, U>(Func<T, U> f, IEnumerable<T> xs)
        {
            // Deferred by the iterator: f runs only as the result is enumerated, once per element
            // per enumeration.
            foreach (var x in xs)
                yield return f(x);
        }

        public static IFunctor<U> Map<T, U>(Func<T, U> f, IFunctor<T> xs)
        {
            return xs.Map(f);
        }
    }
}
