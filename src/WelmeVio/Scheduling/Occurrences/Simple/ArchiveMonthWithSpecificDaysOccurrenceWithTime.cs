/*
 * Adds times of day to the specific-days monthly rule. A moment matches when its time is one of
 * the stored times and its date passes IsValidDate. GetNextTime returns the first stored time
 * after start only on a valid date, and TimeSpan.MinValue otherwise. OnDeserialization builds a
 * one-entry times list from the older single time when no list was stored.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ArchiveMonthWithSpecificDaysOccurrenceWithTime : ArchiveMonthWithSpecificDaysOccurrence
	{
		[ObsoleteSetting] private TimeSpan time;
		[Setting] private OccurrenceTimes times;

		public ArchiveMonthWithSpecificDaysOccurrenceWithTime( bool[] activeDays,
			bool[] activeMonths, bool[] activeDaysInMonth, int lastDayOfMonth, bool useFirst, TimeSpan[] times ) : base( activeDays, activeMonths, activeDaysInMonth, lastDayOfMonth, useFirst )
		{
			this.times = new OccurrenceTimes( times );
		}

		public ArchiveMonthWithSpecificDaysOccurrenceWithTime( SerializationInfo info,
			StreamingContext context ) : base( info, context )
		{
		}

		public override bool IsDateOnly
		{
			get
			{
				return false;
			}
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			// Checks the stored times before the date rule, so the date is tested only for listed
			// times.
			return times.IsValidTime( time ) && IsValidDate( date );
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			if ( IsValidDate( date ) )
				return times.GetNextTime( start );
			return TimeSpan.MinValue;
		}

		public override string ToString()
		{
			return string.Format( "{0} at {1}", base.ToString(), times.ToString() );
		}

		public override void OnDeserialization( object sender )
		{
			base.OnDeserialization( sender );
			if (times == null)
			{
				this.times = new OccurrenceTimes(new TimeSpan[] { this.time });
			}
		}
	}
}
