using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// A single run at one date and time.
	/// </summary>
	[Serializable]
	[ClassSetting( ClassSectionType.NoSection )]
	public class OneShotDateTimeOccurrence : Occurrence
	{
		[Setting] private DateTime theDateTime;
	    /// <summary>
	    /// dayStart is the logical day start: a run at or before it belongs to the previous backup day.
	    /// </summary>
	    [Setting] private TimeSpan dayStart;

		public OneShotDateTimeOccurrence() {}

		public OneShotDateTimeOccurrence( DateTime dateTime ) : this(dateTime, TimeSpan.Zero ) {}

        public OneShotDateTimeOccurrence( DateTime dateTime, TimeSpan dayStart )
		{
			theDateTime = dateTime;
		    this.dayStart = dayStart;
		}

		public OneShotDateTimeOccurrence( SerializationInfo info, StreamingContext context )
			: base( info, context ) {}

		public DateTime DateTime
		{
			get { return theDateTime; }
			set { theDateTime = value; }
		}

		public override bool IsDateOnly
		{
			get { return false; }
		}

		public override bool IsValidDate( DateTime date )
		{
		    // The run's own calendar date, as GetNextDate, IsValidTime and the schemes' day walks
		    // take it; dayStart only names the logical day the run belongs to.
		    return date.Date == theDateTime.Date;
		}

		public override DateTime GetNextDate( DateTime start )
		{
			DateTime tomorrow = start.Date.AddDays( 1 );
			// Returns MinValue once the day after start is later than the run; otherwise it
			// returns the run's calendar date.
			if ( tomorrow > theDateTime )
				return DateTime.MinValue;
			return theDateTime.Date;
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			if ( !IsValidDate( date ) )
				return false;

			// Only the exact stored time of day matches.
			return time == theDateTime.TimeOfDay;
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			if ( !IsValidDate( date ) )
				return TimeSpan.MinValue;
			// Returns the stored time only while it is still after start.
			if ( start < theDateTime.TimeOfDay )
				return theDateTime.TimeOfDay;
			return TimeSpan.MinValue;
		}

		public override string ToString()
		{
			return "Single occurrence at " +
			       theDateTime.ToString( DateTimeFormats.Formats.LongDateTime );
		}
	}
}
