using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple.TimeBased
{
	/// <summary>
	/// Chosen weekdays in chosen weeks and months, shared out over a pool of slots; the rotation
	/// moves on at the rotation months, weeks and weekdays.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime : CycleRotatingOccurrenceWithTime
	{
		public WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime( bool[] weekdays, bool[] weeks, bool[] months,
			DateTime startDate, int poolSize, int slot, TimeSpan[] times,
			bool[] rotationMonths, bool[] rotationWeeks, bool[] rotationWeekdays )
			: base( new WeekBasedMonthlyWeekdaysOccurance( weekdays, weeks, months ),
					new WeekBasedMonthlyWeekdaysOccurance( rotationWeekdays, rotationWeeks, rotationMonths ),
					startDate, poolSize, slot, times )
		{
		}

		public WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}
	}
}
