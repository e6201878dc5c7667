/*
 * Narrows the first-or-last-weekday monthly rule to a cycle over active months. Counting
 * qualifying months from a start date, only the month whose position in each cycle of cycleLength
 * matches offset is kept. IsValidDate first defers to the base rule, then numbers the date's month
 * among the active months since startDate and tests that position. IncludeFirstMonth decides
 * whether the start month itself is position one.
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
	public class ArchiveMonthCycleOccurrence : ArchiveMonthOccurrence
	{
		/// <summary>
		/// Truncated to midnight in the constructor; dates before it never match.
		/// </summary>
		[Setting] private DateTime startDate;
		[Setting] private int cycleLength;
		[Setting] private int offset;

		public ArchiveMonthCycleOccurrence( bool[] activeDays,
			bool[] activeMonths, bool useFirst,
			DateTime startDate, int cycleLength, int offset ) : base( activeDays, activeMonths, useFirst )
		{
			this.startDate = startDate.Date;
			this.cycleLength = cycleLength;
			this.offset = offset;
		}

		public ArchiveMonthCycleOccurrence( SerializationInfo info,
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
		/// True when the start month is active and still has a base-valid day on or after
		/// startDate, making that month position one; otherwise counting begins with the next
		/// month. Example: with useFirst and a startDate on the 15th it returns false, since a
		/// first weekday falls on day 7 or earlier.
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

			// Builds a 1-based position by counting active months from the start to the date's
			// month inclusive. Whole years strictly between the two years add
			// NumActiveMonthsInYear each, then the rest of the start year and the date's year up
			// to its month are added. Example: all months active, January 2024 included as the
			// start, a date in May 2024 gives 5.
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

			// An offset of cycleLength or more skips whole cycles before the first hit. Example:
			// offset 4 and cycleLength 3 reject positions 1 to 3 here; position 5 then matches as
			// (5 - 1) % 3 = 1 = 4 % 3.
			if ( numActiveMonths - 1 < ( offset / cycleLength ) * cycleLength )
				return false;

			// Example: cycleLength 3, offset 1 gives (5 - 1) % 3 = 1 for position 5, so positions
			// 2, 5, 8 and so on match.
			numActiveMonths = ( numActiveMonths - 1 ) % cycleLength;

			return numActiveMonths == offset % cycleLength;
		}

		public override string ToString()
		{
			// offset is zero-based, so it is shown as offset + 1 in ordinal form.
			return string.Format(
				"The {0} instance of every cycle of length {1}, on {2} and starting on {3:d}",
				OrdinalNumber.Format( offset + 1 ),
				cycleLength,
				base.ToString(),
				startDate );
		}
	}
}
