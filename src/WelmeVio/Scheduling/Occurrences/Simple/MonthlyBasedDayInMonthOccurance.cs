using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Chosen days of the month in the active months, as whole days. activeDaysInMonth[0] is the
	/// 1st; a day a month does not have (the 31st in April) gives no date in that month. The
	/// schedules pass 32 flags, the 32nd standing for the last day of the month.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class MonthlyBasedDayInMonthOccurance : Occurrence
	{
		[Setting] protected bool[] activeDaysInMonth;
		[Setting] protected bool[] activeMonths;

		public MonthlyBasedDayInMonthOccurance( bool[] activeDaysInMonth, bool[] activeMonths )
		{
			this.activeDaysInMonth = activeDaysInMonth;
			ActiveMonths = activeMonths;
		}

		public MonthlyBasedDayInMonthOccurance( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public bool[] ActiveDaysInMonth
		{
			get { return activeDaysInMonth; }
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

		private bool IsLastDayActive
		{
			get { return activeDaysInMonth.Length > 31 && activeDaysInMonth[31]; }
		}

		public override bool IsDateOnly
		{
			get { return true; }
		}

		public override bool IsValidDate( DateTime date )
		{
			if ( !activeMonths[date.Month - 1] )
				return false;

			if ( activeDaysInMonth[date.Day - 1] )
				return true;

			return IsLastDayActive && date.Day == DateTime.DaysInMonth( date.Year, date.Month );
		}

		/// <summary>
		/// The search starts the day after start, so start itself is never returned;
		/// DateTime.MinValue when no day or month is active.
		/// </summary>
		public override DateTime GetNextDate( DateTime start )
		{
			if ( Array.IndexOf( activeMonths, true ) < 0 || Array.IndexOf( activeDaysInMonth, true ) < 0 )
				return DateTime.MinValue;

			for ( DateTime date = start.AddDays( 1 ).Date; date < DateTime.MaxValue.Date; date = date.AddDays( 1 ) )
			{
				if ( IsValidDate( date ) )
					return date;
			}
			return DateTime.MinValue;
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
			ArrayList days = new ArrayList();
			for ( int i = 0; i < activeDaysInMonth.Length && i < 31; i++ )
			{
				if ( activeDaysInMonth[i] )
					days.Add( ( i + 1 ).ToString() );
			}
			if ( IsLastDayActive )
				days.Add( "last" );

			ArrayList months = new ArrayList();
			for ( int i = 0; i < 12; i++ )
			{
				if ( activeMonths[i] )
					months.Add( MonthsOfYear.Long.Get( i ) );
			}

			return string.Format( "Days [{0}] of months [{1}]",
								  string.Join( ", ", (string[])days.ToArray( typeof( string ) ) ),
								  string.Join( ", ", (string[])months.ToArray( typeof( string ) ) ) );
		}
	}
}
