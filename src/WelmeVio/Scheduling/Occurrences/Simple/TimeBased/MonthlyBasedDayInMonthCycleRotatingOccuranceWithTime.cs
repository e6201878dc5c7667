using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple.TimeBased
{
	/// <summary>
	/// Chosen days of chosen months, shared out over a pool of slots; the rotation moves on at the
	/// rotation days of the rotation months.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime : CycleRotatingOccurrenceWithTime
	{
		public MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime( bool[] days, bool[] months,
			DateTime startDate, int poolSize, int slot, TimeSpan[] times,
			bool[] rotationMonths, bool[] rotationDays )
			: base( new MonthlyBasedDayInMonthOccurance( days, months ),
					new MonthlyBasedDayInMonthOccurance( rotationDays, rotationMonths ),
					startDate, poolSize, slot, times )
		{
		}

		public MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}
	}
}
