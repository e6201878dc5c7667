/*
 * Extends the item-based specification to times of day held as TimeSpan, with zero allowed as an
 * item. Subclasses map a time to an item and back. IsValidTime and GetNextTime combine that
 * mapping with the inherited selection. A regular selection measures its cycle from Start, which
 * must be set before such a selection is queried, or ArgumentException is thrown.
 */
using System;
using System.Collections;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public abstract class TimeSpecification: Specification, IGetNextTimeEquals, IGetNextTime
	{
		public TimeSpan Start=TimeSpan.MinValue;

		protected TimeSpecification() {}

		protected override sealed bool AllowZero { get { return true; } }

		public abstract int ItemFromTime(TimeSpan time);
		protected abstract TimeSpan TimeFromItem(int item, TimeSpan time);
		protected virtual bool IsLast(TimeSpan time) { return ItemFromTime(time)==MaxItem(); }

		public bool IsValidTime(TimeSpan time) {
			if (time<Start) return false;
			if (this is ICollection) 	{ foreach (TimeSpecification s in this as ICollection) if (s.IsValidTime(time)) return true; return false; }
			
			if (ContainsAndIsLast(time)) return true;
			return Contains(ItemFromTime(time),ItemStartForTime(time));
		}

		/// <summary>
		/// Scans down from MaxItem to the highest item that TimeFromItem yields for Start. If that
		/// time is before time, the start item is reduced modulo the frequency; example: start item
		/// 7 with frequency 5 gives 2.
		/// </summary>
		private int ItemStartForTime(TimeSpan time) {
			if (!(selection is Selections.RegularSelection)) return -1;
			if (Start==TimeSpan.MinValue) throw new ArgumentException();
			if (time < Start) return -1;
			int itemOfStart=ItemFromTime(Start);
			bool have=false; int item=MaxItem(); TimeSpan t=time;
			while (!have) {
				t=TimeFromItem(item--,Start);
				if (t!=TimeSpan.MinValue) have=true;
			}
			if (t<time) {
				int frequency=((Selections.RegularSelection)selection).Frequency;
				return itemOfStart%frequency;
			}
			return itemOfStart;
		}

		/// <summary>
		/// If the next time equals start itself, the search is repeated from one minute later; for
		/// example, 10:00 retries from 10:01.
		/// </summary>
		public TimeSpan GetNextTime(TimeSpan start, bool includeStart) {
			if (includeStart && IsValidTime(start)) return start;
			TimeSpan next=GetNextTime(start);
			if (next==start) return GetNextTime(start.Add(new TimeSpan(0,1,0)));
			return next;
		}

		public TimeSpan GetNextTime(TimeSpan time) {
			if (this is ICollection) {
				TimeSpan bestResult=TimeSpan.MaxValue;
				TimeSpan r;
				foreach (TimeSpecification s in this as ICollection) {
					r=s.GetNextTime(time);
					// A member's result is kept only if the collection as a whole also accepts it,
					// and the earliest such result wins.
					if (r!=TimeSpan.MinValue && IsValidTime(r) && r<bestResult) bestResult=r;
				}
				if (bestResult==TimeSpan.MaxValue) return TimeSpan.MinValue; 
				return bestResult;
			}
		
			int next=GetNext(ItemFromTime(time),ItemStartForTime(time));
			if (next==-1) return TimeSpan.MinValue;
			return TimeFromItem(next,time);
		}
		
		public bool AreEqual(TimeSpan time1, TimeSpan time2) {
			return ItemFromTime(time1)==ItemFromTime(time2);
		}
		
		/// <summary>
		/// Matches when the selection contains item -1, which InitializeSingle can store, and
		/// IsLast holds for time.
		/// </summary>
		protected bool ContainsAndIsLast(TimeSpan time) { return selection.Contains(-1,int.MaxValue) && IsLast(time); }
	}
}
