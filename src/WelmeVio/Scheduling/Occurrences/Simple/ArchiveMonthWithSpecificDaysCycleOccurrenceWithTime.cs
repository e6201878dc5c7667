/*
 * Adds times of day to the cyclic specific-days monthly rule. IsValidTime needs the time to be
 * among the stored times and the date to pass IsValidDate. GetNextTime returns the next stored
 * time on a valid date, or TimeSpan.MinValue otherwise. OnDeserialization runs the base step, then
 * builds the times list from the older single time when the data held only that.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ArchiveMonthWithSpecificDaysCycleOccurrenceWithTime : ArchiveMonthWithSpecificDaysCycleOccurrence
	{
		[ObsoleteSetting] private TimeSpan time;
		[Setting] private OccurrenceTimes times;

		public ArchiveMonthWithSpecificDaysCycleOccurrenceWithTime( bool[] activeDays,
			bool[] activeMonths, bool[] activeDaysInMonth, int lastDayOfMonth, bool useFirst, DateTime startDate, int cycleLength,
			int offset, TimeSpan[] times ) :
			base( activeDays, activeMonths, activeDaysInMonth, lastDayOfMonth, useFirst, startDate, cycleLength, offset )
		{
			this.times = new OccurrenceTimes( times );
		}

		public ArchiveMonthWithSpecificDaysCycleOccurrenceWithTime( SerializationInfo info,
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
			return times.IsValidTime( time ) && IsValidDate( date );
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			// TimeSpan.MinValue signals no further run on this date, whether the date fails or no
			// stored time is later than start.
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

			if ( this.times == null )
			{
				this.times = new OccurrenceTimes( new TimeSpan[] { this.time } );
			}
		}
	}
}
