/*
 * Restricts the inherited rule of weekdays, weeks and months to set times of day. The date is
 * judged by the base IsValidDate and the time by OccurrenceTimes, which is built from the
 * constructor's times array, and a date and time pass only when both do.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedMonthlyWeekdayOccuranceWithTime : WeekBasedMonthlyWeekdaysOccurance
	{
		[Setting]
		private OccurrenceTimes times;

		public WeekBasedMonthlyWeekdayOccuranceWithTime(bool[] weekdays, bool[] weeks, bool[] months, TimeSpan[] times) 
			: base(weekdays, weeks, months)
		{
			this.times = new OccurrenceTimes(times);
		}

		public WeekBasedMonthlyWeekdayOccuranceWithTime(SerializationInfo info, StreamingContext context) : base(info, context)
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

		/// <summary>
		/// The next time is searched only on a date the inherited rule accepts, and
		/// TimeSpan.MinValue is returned otherwise.
		/// </summary>
		public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
		{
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
