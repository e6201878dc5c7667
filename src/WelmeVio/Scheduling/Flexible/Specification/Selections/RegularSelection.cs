/*
 * Selects every Frequency-th item, counted from a start value that the caller passes on each call,
 * so one instance works for any starting point.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification.Selections
{
	[Serializable]
	public class RegularSelection : Selection
	{
		public readonly int Frequency;

		/// <summary>
		/// A frequency of 0 fails this check.
		/// </summary>
		public RegularSelection(int frequency)
		{
			if (frequency <= 0)
				throw new ArgumentException("Frequency must be greater than 0 for a RegularSelection.", "frequency");
			this.Frequency = frequency;
		}

		public override bool Contains(int item, int start)
		{
			return item >= start && (item - start) % this.Frequency == 0;
		}

		public override string ToString()
		{
			return "every " + this.Frequency.ToString();
		}

		/// <summary>
		/// Rounds down to the last hit at or before item, then adds one step. With start 1,
		/// Frequency 3 and item 5 this gives (4/3+1)*3+1 = 7.
		/// </summary>
		public override int GetNext(int item, int start)
		{
			if (item < start)
				return start;
			int division = (item - start) / this.Frequency + 1;
			return (division * this.Frequency) + start;
		}
	}
}
