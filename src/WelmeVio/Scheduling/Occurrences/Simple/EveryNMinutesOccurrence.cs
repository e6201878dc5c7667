/*
 * Matches whole minutes whose count from midnight is a multiple of n, on every date; GetNextTime
 * steps to the next such minute.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class EveryNMinutesOccurrence : Occurrence
	{
		[Setting] private int n;

		public EveryNMinutesOccurrence( int n )
		{
			this.n = n;
		}

		public EveryNMinutesOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			if ( time.Seconds == 0 && time.Milliseconds == 0 && (int)time.TotalMinutes % n == 0 )
				return true;
			return false;
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			if ( start >= new TimeSpan( 23, 59, 0 ) )
				return TimeSpan.MinValue;

			// Rounds down to a multiple of n and adds n. Example: with n = 15, start 10:07 is
			// minute 607, giving 40, then 41, then 615, which is 10:15.
			int minutes = (int)start.TotalMinutes;

			minutes = minutes / n;
			minutes++;
			minutes = minutes * n;

			// Minute 1440 or later falls on the next day, so none is left today.
			if ( minutes < 1440 )
				return new TimeSpan( 0, minutes, 0 );

			return TimeSpan.MinValue;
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
			return start.Date.AddDays( 1 );
		}
	}
}
