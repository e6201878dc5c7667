/*
 * Selects every item from Start to End, both included. GetNext steps forward one item at a time
 * and returns -1 once End is reached.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification.Selections
{
	[Serializable]
	public class RangeSelection : Selection
	{
		public readonly int Start;
		public readonly int End;

		public RangeSelection(int start, int end)
		{
			if (start < 0)
				throw new ArgumentException("Start cannot be less than 0 for a RangeSelection", "start");
			if (end <= 0)
				throw new ArgumentException("Start cannot be less than 0 for a RangeSelection", "start");
			this.Start = start;
			this.End = end;
		}

		/// <summary>
		/// The start argument is ignored; membership depends only on the fixed bounds.
		/// </summary>
		public override bool Contains(int item, int start)
		{
			return item >= this.Start && item <= this.End;
		}

		public override string ToString()
		{
			return "from " + this.Start.ToString() + " to " + this.End.ToString();
		}

		/// <summary>
		/// With Start 2 and End 5: item 0 gives 2, item 3 gives 4, and item 5 gives -1.
		/// </summary>
		public override int GetNext(int item, int start)
		{
			if (item < this.Start)
				return this.Start;
			if (item >= this.End)
				return -1;
			return item+1;
		}
	}
}
