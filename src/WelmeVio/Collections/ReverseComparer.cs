/*
 * Provides comparers that invert an ordering by negating the inner result. The non-generic one
 * wraps a Comparer for the current culture; the generic one wraps Comparer<T>.Default. Passing
 * either to a sorted collection yields descending order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace WelmeVio.Collections
{
    [Serializable()]
    public class ReverseComparer : IComparer
    {
        private Comparer comparer;

        public ReverseComparer()
        {
            this.comparer = new Comparer(CultureInfo.CurrentCulture);
        }

        public int Compare(Object x, Object y)
        {
            int result = this.comparer.Compare(x, y);

            return (-1 * result);
        }
    }

    public class ReverseComparer<T> : Comparer<T>
    {
        private Comparer<T> reverse;

        public ReverseComparer()
        {
            this.reverse = Comparer<T>.Default;
        }

        public override int Compare(T x, T y)
        {
            int result = this.reverse.Compare(x, y);

            return (-1 * result);
        }
    }
}
