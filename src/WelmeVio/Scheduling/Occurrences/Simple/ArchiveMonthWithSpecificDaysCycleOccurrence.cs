/*
 * Applies the cycle over active months on top of the specific-days monthly rule, so
 * base.IsValidDate here selects by listed days of the month, a day counted from the month's end,
 * or the first-or-last weekday. After that test, IsValidDate counts the date's month among active
 * months since startDate, with IncludeFirstMonth deciding whether the start month counts. It keeps
 * the date when that position equals offset modulo cycleLength. Several qualifying days in one
 * month share their month's position, so all of them match or none does.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class ArchiveMonthWithSpecificDaysCycleOccurrence : ArchiveMonthWithSpecificDaysOccurrence
	{
		[Setting] private DateTime startDate;
		[Setting] private int cycleLength;
		[Setting] private int offset;

		public ArchiveMonthWithSpecificDaysCycleOccurrence( bool[] activeDays,
			bool[] activeMonths, bool[] activeDaysInMonth, int lastDayOfMonth, bool useFirst,
			DateTime startDate, int cycleLength, int offset ) : base( activeDays, activeMonths, activeDaysInMonth, lastDayOfMonth, useFirst )
		{
			this.startDate = startDate.Date;
			this.cycleLength = cycleLength;
			this.offset = offset;
		}

		public ArchiveMonthWithSpecificDaysCycleOccurrence( SerializationInfo info,
			StreamingContext context ) : base( info, context )
		{
		}

		public int CycleLength
		{
			get { return cycleLength; }
		}

		public int Offset
		{
			get { return offset; }
		}

		public DateTime StartDate
		{
			get { return startDate; }
		}

		/// <summary>
		/// The start month counts only if some day from startDate to the month's end passes the
		/// specific-days rule.
		/// </summary>
		private bool IncludeFirstMonth()
		{
			int startMonth = startDate.Month - 1;

			if ( !activeMonths[startMonth] )
				return false;

			DateTime aDate = startDate;
			for ( ;
				  aDate.Month == startMonth + 1;
				  aDate = aDate.AddDays( 1 ) )
			{
				if ( base.IsValidDate( aDate ) )
					return true;
			}
			return false;
		}

		public override bool IsValidDate( DateTime date )
		{
			if ( date.Date < startDate.Date )
				return false;

			if ( !base.IsValidDate( date ) )
				return false;

			int numActiveMonths = date.Year - startDate.Year - 1;

			if ( numActiveMonths < 0 )
				numActiveMonths = 0;

			numActiveMonths = numActiveMonths * NumActiveMonthsInYear;

			if ( startDate.Year == date.Year )
			{
				for ( int i = startDate.Month - 1 + ( IncludeFirstMonth() ? 0 : 1 );
					  i <= date.Month - 1; i++ )
				{
					if ( activeMonths[i] )
						numActiveMonths++;
				}
			}
			else
			{
				for ( int i = startDate.Month - 1 + ( IncludeFirstMonth() ? 0 : 1 );
					  i < 12; i++ )
				{
					if ( activeMonths[i] )
						numActiveMonths++;
				}

				for ( int i = 0; i < date.Month; i++ )
				{
					if ( activeMonths[i] )
						numActiveMonths++;
				}
			}

			// Positions before the cycle holding offset are rejected. Example: with cycleLength 2
			// and offset 3, positions 1 and 2 fail here; position 4 then matches as (4 - 1) % 2 =
			// 1 = 3 % 2.
			if ( numActiveMonths - 1 < ( offset / cycleLength ) * cycleLength )
				return false;

			numActiveMonths = ( numActiveMonths - 1 ) % cycleLength;

			return numActiveMonths == offset % cycleLength;
		}

		public override string ToString()
		{
			return string.Format(
				"The {0} instance of every cycle of length {1}, on {2} and starting on {3:d}",
				OrdinalNumber.Format( offset + 1 ),
				cycleLength,
				base.ToString(),
				startDate );
		}
	}
}
