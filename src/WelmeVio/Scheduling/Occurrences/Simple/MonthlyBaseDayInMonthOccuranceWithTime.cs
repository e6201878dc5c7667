/*
 * Adds times of day to the inherited day-of-month and month rule: IsValidTime needs both the time
 * match and the inherited date check to pass. GetNextTime searches the OccurrenceTimes list only
 * on dates that pass, and IsDateOnly reports false so callers know times matter.
 */
using System;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class MonthlyBaseDayInMonthOccuranceWithTime : MonthlyBasedDayInMonthOccurance
	{
		[Setting]
		private OccurrenceTimes times;

		public MonthlyBaseDayInMonthOccuranceWithTime(bool[] days, bool[] months, TimeSpan[] times) : base(days,months)
		{
			this.times = new OccurrenceTimes(times);
		}

		public MonthlyBaseDayInMonthOccuranceWithTime(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override bool IsDateOnly
		{
			get { return false; }
		}

		/// <summary>
		/// The time check runs first, and because of the &amp;&amp; a failing time skips the date
		/// check.
		/// </summary>
		public override bool IsValidTime(DateTime date, TimeSpan time)
		{
			return times.IsValidTime(time) && IsValidDate(date);
		}

		public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
		{
			if (IsValidDate(date))
			{
				return times.GetNextTime(start);
			}
			else
			{
				// Returns TimeSpan.MinValue when the date itself does not qualify, so no time is
				// searched for that day.
				return TimeSpan.MinValue;
			}
		}

        public override string ToString()
        {
            return $"{base.ToString()} at {times.ToString()}";
        }
    }
}
