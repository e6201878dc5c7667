/*
 * MonadPlus helpers that combine values left to right with MPlus, and a guard built on the empty
 * value.
 */
using System.Collections.Generic;

namespace WelmeVio.Functional
{
    public static class MonadPlus
    {
        public static M MSum3<M, T>(M m1, M m2, M m3)
            where M : IMonadPlus<M, T>, new()
        {
            return m1.MPlus(m2).MPlus(m3);
        }

        public static M MSum<M, T>(IEnumerable<M> ms)
            where M : IMonadPlus<M, T>, new()
        {
            // new M() serves as the starting empty value, so an empty sequence returns it
            // unchanged.
            M m = new M();
            foreach (var x in ms)
            {
                m = m.MPlus(x);
            }
            return m;
        }

        public static M Guard<U, M>(bool b)
            where U : IUnit<M, Unit>, new()
            where M : IMonadPlus<M, Unit>, new()
        {
            // False gives the empty M, true gives unit of Unit.Instance.
            if (!b)
                return new M();
            else
            {
                var u = new U();
                return u.Unit(Unit.Instance);
            }
        }
    }
}
