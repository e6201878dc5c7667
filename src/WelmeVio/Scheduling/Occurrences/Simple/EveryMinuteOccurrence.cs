/*
 * Matches every whole minute of every date, counted from midnight.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class EveryMinuteOccurrence : Occurrence
	{
		public EveryMinuteOccurrence()
		{
		}

		public EveryMinuteOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			// Any time with nonzero seconds or milliseconds fails, whatever the date.
			if ( time.Seconds == 0 && time.Milliseconds == 0 )
				return true;
			return false;
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			// From 23:59 on there is no later minute in the same day.
			if ( start >= new TimeSpan( 23, 59, 0 ) )
				return TimeSpan.MinValue;

			// Drops the seconds and adds a minute: 10:15:30 gives 10:16:00.
			TimeSpan retval = new TimeSpan( start.Hours,
											start.Minutes,
											0 ).Add( new TimeSpan( 0, 1, 0 ) );

			return retval;
		}

		public override bool IsDateOnly
		{
			get
			{
				return false;
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			return true;
		}

		public override DateTime GetNextDate( DateTime start )
		{
			// The next date is the following midnight.
			return start.Date.AddDays( 1 );
		}
	}
}
