/*
 * Extension methods that binary-search a list assumed sorted by the comparer. They return the
 * index of a match, or the bitwise complement of the insertion point when there is none. The two
 * shorter overloads route through the delegate-based one.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
	public static class BinarySearchAlgorithm
	{
		public static int BinarySearch<TItem, TSearch>(this IList<TItem> list, TSearch value, Func<TSearch, TItem, int> comparer)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (comparer == null)
				throw new ArgumentNullException("comparer");

			var lower = 0;
			var upper = list.Count - 1;

			while (lower <= upper)
			{
				int middle = lower + (upper - lower) / 2;
				int comparisonResult = comparer(value, list[middle]);
				if (comparisonResult < 0)
					upper = middle - 1;
				else if (comparisonResult > 0)
					lower = middle + 1;
				else
					return middle;
			}

			// The result is negative, so it is never confused with a match: searching 5 in {1,3,7}
			// ends with lower at 2 and returns -3, and ~(-3) gives back 2.
			return ~lower;
		}

		public static int BinarySearch<TItem>(this IList<TItem> list, TItem value)
		{
			return BinarySearch(list, value, Comparer<TItem>.Default);
		}

		public static int BinarySearch<TItem>(this IList<TItem> list, TItem value, IComparer<TItem> comparer)
		{
			return list.BinarySearch(value, comparer.Compare);
		}
	}
}
