/*
 * Combines the inherited week-based days-in-month cycle with a list of times of day. The first
 * five constructor arguments, including startDate, cycleLength and offset, go straight to the base
 * rule, and only the times array is kept here in OccurrenceTimes. Checks and searches for a time
 * apply only on dates that the cycle accepts.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedDaysInMonthCycleOccurrenceWithTime : WeekBasedDaysInMonthCycleOccurrence
	{
		[Setting]
		private OccurrenceTimes times;

		public WeekBasedDaysInMonthCycleOccurrenceWithTime(bool[] weekdays, bool[] weeks, DateTime startDate, int cycleLength,int offset, TimeSpan[] times)
			: base(weekdays, weeks,startDate,cycleLength,offset)
		{
			this.times = new OccurrenceTimes(times);
		}

		public WeekBasedDaysInMonthCycleOccurrenceWithTime(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override bool IsDateOnly
		{
			get { return false; }
		}

		public override bool IsValidTime(DateTime date, TimeSpan time)
		{
			return times.IsValidTime(time) && IsValidDate(date);
		}

		public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
		{
			// Any date outside the cycle yields TimeSpan.MinValue rather than a time from the
			// list.
			if (IsValidDate(date))
			{
				return times.GetNextTime(start);
			}
			else
			{
				return TimeSpan.MinValue;
			}
		}

		public override string ToString()
		{
            return $"{base.ToString()} at {times.ToString()}";
        }
	}
}
