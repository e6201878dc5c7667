/*
 * Monad helpers written against interfaces, with the concrete unit and bind supplied as type
 * parameters built with new(). MapM maps first and then sequences. Join binds with the identity
 * function.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Functional
{
    public static class Monad
    {
        public static M2 Sequence<U, B1, B2, M1, M2, T>(LinkedList<M1> seq)
            where U : IUnit<M2, LinkedList<T>>, new()
            where B1 : IBind<M1, T, M2, LinkedList<T>>, new()
            where B2 : IBind<M2, LinkedList<T>, M2, LinkedList<T>>, new()
            where M1 : IMonad<T>
            where M2 : IMonad<LinkedList<T>>
        {
            var u = new U();
            // Empty list gives unit of Nil. For [m1, m2], m1 is bound to x, the sequenced [m2] is
            // bound to xs, and the result is unit of x consed onto xs, so the input order is kept.
            return seq.Match(
                () => u.Unit(LinkedList<T>.Nil),
                (m, ms) => new B1().Bind(m, x => new B2().Bind(Sequence<U, B1, B2, M1, M2, T>(ms), xs => u.Unit(xs.Cons(x)))));
        }

        public static T Id<T>(T x)
        {
            return x;
        }

        public static M2 Join<B, M1, M2, T>(M1 m)
            where B : IBind<M1, M2, M2, T>, new()
            where M1 : IMonad<M2>
            where M2 : IMonad<T>
        {
            var b = new B();
            // Binding with Id returns each inner M2 as it is, removing one layer.
            return b.Bind(m, Id);
        }

        public static M2 MapM<U, B1, B2, M1, M2, T1, T2>(Func<T1, M1> f, LinkedList<T1> xs)
            where U : IUnit<M2, LinkedList<T2>>, new()
            where B1 : IBind<M1, T2, M2, LinkedList<T2>>, new()
            where B2 : IBind<M2, LinkedList<T2>, M2, LinkedList<T2>>, new()
            where M1 : IMonad<T2>
            where M2 : IMonad<LinkedList<T2>>
        {
            return Sequence<U, B1, B2, M1, M2, T2>(xs.Map(f));
        }

        public static void Test<T>() where T : class
        {
            LinkedList<Maybe<T>> x1 = LinkedList<Maybe<T>>.Nil;
            LinkedList<int> x2 = LinkedList<int>.Nil;
            Func<int, Maybe<T>> f = n => Maybe<T>.Nothing;
        }
    }
}
