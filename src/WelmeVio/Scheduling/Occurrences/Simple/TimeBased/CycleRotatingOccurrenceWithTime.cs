using System;
using System.Runtime.Serialization;
using WelmeVio.Scheduling.Occurrences.Simple.DateBased;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple.TimeBased
{
	/// <summary>
	/// Adds times of day to a rotating slot of a schedule.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class CycleRotatingOccurrenceWithTime : CycleRotatingOccurrence
	{
		[Setting] private OccurrenceTimes times;

		public CycleRotatingOccurrenceWithTime( Occurrence schedule, Occurrence rotation, DateTime startDate, int poolSize, int slot, TimeSpan[] times )
			: base( schedule, rotation, startDate, poolSize, slot )
		{
			this.times = new OccurrenceTimes( times );
		}

		public CycleRotatingOccurrenceWithTime( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public override bool IsDateOnly
		{
			get { return false; }
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			return times.IsValidTime( time ) && IsValidDate( date );
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			// TimeSpan.MinValue means the date is not one of this slot's.
			if ( IsValidDate( date ) )
				return times.GetNextTime( start );
			return TimeSpan.MinValue;
		}

		public override string ToString()
		{
			return string.Format( "{0} at {1}", base.ToString(), times.ToString() );
		}
	}
}
