/*
 * Accepts a date and time only when the date passes the inherited ISO-week weekday and week rules
 * and the time is in the stored OccurrenceTimes list. The constructor wraps the times array in
 * OccurrenceTimes, which IsValidTime, GetNextTime and ToString all use.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ISOWeekBasedOccuranceWithTime : ISOWeekBasedBase
	{
		[Setting]
		private OccurrenceTimes times;

		public ISOWeekBasedOccuranceWithTime(bool[] weekdays, bool[] weeks, TimeSpan[] times) : base(weekdays,weeks)
		{
			this.times = new OccurrenceTimes(times);
		}

		public ISOWeekBasedOccuranceWithTime(SerializationInfo info, StreamingContext context) : base(info, context)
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
		/// Gives TimeSpan.MinValue for a day that fails the inherited date rule, so no time is
		/// looked up in the list for that day.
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
			return string.Format("{0} at {1}", base.ToString(), times.ToString());
		}
	}
}
