/*
 * Runs on active weekdays at fixed steps from startTime up to endTime inclusive. GetNextTime
 * computes the next step after a given time. IsValidTime walks those steps from startTime through
 * GetNextTime until TimeSpan.MinValue, testing each for an exact match.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedNearCDPOccurrence : WeekBasedOccurrence
	{
		[Setting] private TimeSpan startTime;
		[Setting] private TimeSpan endTime;
		[Setting] private TimeSpan timeBetweenOccurrences;

		public WeekBasedNearCDPOccurrence(){}

		public WeekBasedNearCDPOccurrence( bool[] activeDays,
			TimeSpan startTime, TimeSpan endTime,
			TimeSpan timeBetweenOccurrences ) : base( activeDays )
		{
			// An end equal to the start is allowed and gives one run.
			if ( endTime < startTime )
				throw new ArgumentException(
					"Start time must be before End time for WeekBasedNearCDPOccurrence to work" );

			this.startTime = startTime;
			this.endTime = endTime;
			this.timeBetweenOccurrences = timeBetweenOccurrences;
		}

		public WeekBasedNearCDPOccurrence( SerializationInfo info,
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
			if ( !IsValidDate( date ) )
				return false;

			TimeSpan occur = startTime;

			do
			{
				if ( time == occur )
					return true;
				occur = GetNextTime( date, occur );
			}
			while ( occur != TimeSpan.MinValue );

			return false;
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			if ( start > endTime || !IsValidDate( date ) )
				return TimeSpan.MinValue;

		    // Any time before the window yields its first run.
		    if ( start < startTime )
				return startTime;

			// When the first step would come after endTime, or the window is a single time, startTime is the only run.
			if ( startTime + timeBetweenOccurrences > endTime || startTime == endTime )
				return TimeSpan.MinValue;

		    // Example: 08:00 to 09:00 every 20 minutes with start 08:25 steps 08:00, 08:20, 08:40
		    // and returns 08:40. A start of 09:00 returns MinValue because no step is later than
		    // it.
		    for ( TimeSpan time = startTime; time <= endTime; time += timeBetweenOccurrences )
		    {
		        if ( time > start )
		            return time;
		    }

		    return TimeSpan.MinValue;
		}


		public override string ToString()
		{
			// The step is shown as a count of minutes.
			return string.Format(
				"Every [{0}] between {1} and {2} every {3} minutes", ActiveDaysString,
				startTime,
				endTime,
				timeBetweenOccurrences.TotalMinutes );
		}
	}
}
