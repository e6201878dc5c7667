using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Active days of the week in the active ISO 8601 weeks of the year (weeks start on Monday;
	/// week 1 holds the year's first Thursday). activeWeeks[0] is week 1, activeWeeks[52] week 53.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ISOWeekBasedBase : WeekBasedBase
	{
		[Setting] protected bool[] activeWeeks;

		public ISOWeekBasedBase( bool[] activeDays, bool[] activeWeeks ) : base( activeDays )
		{
			ActiveWeeks = activeWeeks;
		}

		public ISOWeekBasedBase( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public bool[] ActiveWeeks
		{
			get { return activeWeeks; }
			set
			{
				if ( value.Length != 53 )
					throw new ArgumentException( "The activeWeeks array must have a length of 53" );
				activeWeeks = value;
			}
		}

		/// <summary>
		/// The ISO week number (1 to 53) of date: the week of the Thursday of date's Monday-based
		/// week, counted in that Thursday's year.
		/// </summary>
		public static int GetISOWeek( DateTime date )
		{
			int daysFromMonday = ( (int)date.DayOfWeek + 6 ) % 7;
			DateTime thursday = date.Date.AddDays( 3 - daysFromMonday );
			return ( thursday.DayOfYear - 1 ) / 7 + 1;
		}

		public override bool IsDateOnly
		{
			get { return true; }
		}

		public override bool IsValidDate( DateTime date )
		{
			return activeDays[(int)date.DayOfWeek] && activeWeeks[GetISOWeek( date ) - 1];
		}

		/// <summary>
		/// The search starts the day after start, so start itself is never returned.
		/// </summary>
		public override DateTime GetNextDate( DateTime start )
		{
			return FindNextValidDate( start );
		}

		/// <summary>
		/// This rule has dates only; callers must check IsDateOnly before asking for times.
		/// </summary>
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
			ArrayList weeks = new ArrayList();
			for ( int i = 0; i < activeWeeks.Length; i++ )
			{
				if ( activeWeeks[i] )
					weeks.Add( ( i + 1 ).ToString() );
			}
			return string.Format( "Every [{0}] in ISO weeks [{1}]", ActiveDaysString,
								  string.Join( ", ", (string[])weeks.ToArray( typeof( string ) ) ) );
		}
	}
}
