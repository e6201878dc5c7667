/*
 * Chooses days in active months by one of three modes, tried in order: listed days of the month, a
 * day counted back from the month's end, or the inherited first-or-last-weekday rule. IsValidDate
 * checks the month, then applies only the first mode that is configured. GetNextDate scans forward
 * one day at a time through that test.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ArchiveMonthWithSpecificDaysOccurrence : ArchiveMonthOccurrence
	{
		[Setting]
		protected bool[] activeDaysInMonth;
		/// <summary>
		/// 1 means the last day of the month and 2 the one before; 0 or less turns the mode off.
		/// </summary>
		[Setting]
		protected int lastDayOfMonth;

		public ArchiveMonthWithSpecificDaysOccurrence( bool[] activeDays,
			bool[] activeMonths, bool[] activeDaysInMonth, int lastDayOfMonth, bool useFirst ) :
			base( activeDays, activeMonths, useFirst )
		{
			this.activeDaysInMonth = activeDaysInMonth;
			this.lastDayOfMonth = lastDayOfMonth;
		}

		public ArchiveMonthWithSpecificDaysOccurrence( SerializationInfo info,
			StreamingContext context ) : base( info, context )
		{
		}

		private bool HasActiveDaysInMonth
		{
			get
			{
				foreach ( bool active in activeDaysInMonth )
				{
					if ( active )
						return true;
				}
				return false;
			}
		}

		private bool HasLastDayOfMonth
		{
			get { return lastDayOfMonth > 0; }
		}

		public int NumActiveDaysInMonth
		{
			get
			{
				int numActive = 0;

				foreach ( bool active in activeDaysInMonth )
				{
					if ( active )
						numActive++;
				}

				return numActive;
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			if ( !activeMonths[date.Month - 1] )
				return false;

			if ( HasActiveDaysInMonth )
			{
				// Weekdays are not checked here. The array is indexed by day - 1, so it needs an
				// entry for each day the month has.
				if ( activeDaysInMonth[date.Day - 1] )
					return true;
			}
			else if ( HasLastDayOfMonth )
			{
				int daysInMonth = DateTime.DaysInMonth( date.Year, date.Month );
				// Example: in a 30-day month with lastDayOfMonth 2, day 29 matches as 30 - 29 + 1
				// = 2.
				if ( daysInMonth - date.Day + 1 == lastDayOfMonth )
					return true;
			}
			else
			{
				bool valid = base.IsValidDate( date );
				if ( valid )
					return true;
			}


			return false;
		}

		public override DateTime GetNextDate( DateTime start )
		{
			if ( NumActiveDaysInWeek == 0 )
				return DateTime.MinValue;

			if ( NumActiveMonthsInYear == 0 )
				return DateTime.MinValue;

			start = start.AddDays( 1 ).Date;
			for ( ;
				  !IsValidDate( start );
				  start = start.AddDays( 1 ) )
			{
			}

			return start;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append( "Active days in month : " );

			// Lists 1-based day numbers, each followed by a comma and a space.
			int i = 1;
			foreach ( bool active in activeDaysInMonth )
			{
				if ( active )
				{
					builder.Append( i );
					builder.Append( ", " );
				}
				i++;
			}

			return string.Format( "The {0} day in the month out of days [{1}] and months [{2}]. {3}",
								  useFirst ? "first" : "last",
								  ActiveDaysString,
								  ActiveMonthsString, builder.ToString() );
		}
	}
}
