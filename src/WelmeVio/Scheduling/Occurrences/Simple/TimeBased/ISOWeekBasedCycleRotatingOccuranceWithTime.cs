using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple.TimeBased
{
	/// <summary>
	/// Chosen weekdays in chosen ISO weeks, shared out over a pool of slots; the rotation moves on
	/// at the rotation weekdays of the rotation ISO weeks.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ISOWeekBasedCycleRotatingOccuranceWithTime : CycleRotatingOccurrenceWithTime
	{
		public ISOWeekBasedCycleRotatingOccuranceWithTime( bool[] weekdays, bool[] isoWeeks,
			DateTime startDate, int poolSize, int slot, TimeSpan[] times,
			bool[] rotationISOWeeks, bool[] rotationWeekdays )
			: base( new ISOWeekBasedBase( weekdays, isoWeeks ),
					new ISOWeekBasedBase( rotationWeekdays, rotationISOWeeks ),
					startDate, poolSize, slot, times )
		{
		}

		public ISOWeekBasedCycleRotatingOccuranceWithTime( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}
	}
}
