/*
 * Picks, in each active month, the first or the last day whose weekday is active, as useFirst
 * chooses. IsValidDate filters by weekday, month and day range, then walks toward the month's edge
 * and rejects the date if another day there has an active weekday. GetNextDate scans forward with
 * IsValidDate, which subclasses override. The time members throw; the WithTime subclasses replace
 * them.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ArchiveMonthOccurrence : WeekBasedBase
	{
		[Setting] protected bool[] activeMonths;
		[Setting] protected bool useFirst;

		public ArchiveMonthOccurrence( bool[] activeDays,
				bool[] activeMonths, bool useFirst ) : base( activeDays )
		{
			ActiveMonths = activeMonths;
			this.useFirst = useFirst;
		}

		public ArchiveMonthOccurrence( SerializationInfo info,
			StreamingContext context ) : base( info, context )
		{
		}

		public bool[] ActiveMonths
		{
			get { return activeMonths; }
			set
			{
				if ( value.Length != 12 )
					throw new ArgumentException( "The activeMonths array must have a length of 12" );
				activeMonths = value;
			}
		}

		protected int NumActiveMonthsInYear
		{
			get
			{
				int numActive = 0;

				foreach ( bool active in activeMonths )
				{
					if ( active )
						numActive++;
				}

				return numActive;
			}
		}

		public string ActiveMonthsString
		{
			get
			{
				ArrayList monthNames = new ArrayList();

				for ( int i = 0; i < 12; i++ )
				{
					if ( activeMonths[i] )
						monthNames.Add( MonthsOfYear.Long.Get( i ) );
				}
				string[] retval = (string[])monthNames.ToArray( typeof( string ) );
				return string.Join( ", ", retval );
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			if ( !ActiveDays[(int)date.DayOfWeek] )
				return false;

			if ( !activeMonths[date.Month - 1] )
				return false;

			// These are cheap filters before the walk. Every weekday occurs in days 1 to 7 and
			// again in the last seven days, which start on day 22 or later, so other days cannot
			// be first or last.
			if ( useFirst && date.Day > 7 )
				return false;

			if ( !useFirst && date.Day < 21 )
				return false;

			// Keeps the backward walk below from stepping before DateTime.MinValue.
			if ( date < DateTime.MinValue.AddMonths( 1 ) )
				return false;

			int month = date.Month;

			// Example: Monday and Wednesday active, useFirst, in a month starting on a Tuesday.
			// Wednesday the 2nd matches, while Monday the 7th fails because the walk back meets
			// the 2nd.
			if ( useFirst )
			{
				date = date.AddDays( -1 );
				for ( ;
					  date.Month == month;
					  date = date.AddDays( -1 ) )
				{
					if ( activeDays[(int)date.DayOfWeek] )
						return false;
				}
			}
			else
			{
				date = date.AddDays( 1 );
				for ( ;
					  date.Month == month;
					  date = date.AddDays( 1 ) )
				{
					if ( activeDays[(int)date.DayOfWeek] )
						return false;
				}
			}

			return true;
		}

		public override DateTime GetNextDate( DateTime start )
		{
			// Without an active weekday or month the scan below would find no date, so
			// DateTime.MinValue stands for none.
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

		public override bool IsDateOnly
		{
			get { return true; }
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			throw new InvalidOperationException();
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			throw new InvalidOperationException();
		}

		public override string ToString()
		{
			return string.Format( "The {0} day in the month out of days [{1}] and months [{2}]",
								  useFirst ? "first" : "last",
								  ActiveDaysString,
								  ActiveMonthsString );
		}
	}
}
