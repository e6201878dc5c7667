/*
 * Orders CStyleMatch objects by their Start offset for sorting non-generic collections, and puts
 * nulls first.
 */
using System;
using System.Collections;

namespace WelmeVio.Text.CStyleExpressions
{
    [Serializable()]
    public class CStyleMatchComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null)
            {
                if (y == null)
                    return (0);
                return (-1);
            }
            else if (y == null)
            {
                return (1);
            }

            // A non-null argument of any other type throws InvalidCastException here.
            return (((CStyleMatch)x).Start.CompareTo(((CStyleMatch)y).Start));
        }
    }
}
