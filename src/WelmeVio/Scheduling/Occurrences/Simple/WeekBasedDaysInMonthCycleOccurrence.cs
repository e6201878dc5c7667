using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// The days of WeekBasedDaysInMonthOccurrence in one month out of every cycleLength months,
	/// counted from the month of startDate; the month whose place in the cycle equals offset is
	/// the active one. A cycleLength of 0 or less makes every month active.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedDaysInMonthCycleOccurrence : WeekBasedDaysInMonthOccurrence
	{
		[Setting] private DateTime startDate;
		[Setting] private int cycleLength;
		[Setting] private int offset;

		public WeekBasedDaysInMonthCycleOccurrence( bool[] activeDays, bool[] activeWeeks, DateTime startDate, int cycleLength, int offset )
			: base( activeDays, activeWeeks )
		{
			this.startDate = startDate.Date;
			this.cycleLength = cycleLength;
			this.offset = offset;
		}

		public WeekBasedDaysInMonthCycleOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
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

		public override bool IsValidDate( DateTime date )
		{
			if ( !base.IsValidDate( date ) )
				return false;

			if ( date.Date < startDate )
				return false;

			if ( cycleLength <= 0 )
				return true;

			int months = ( date.Year - startDate.Year ) * 12 + date.Month - startDate.Month;
			return months % cycleLength == offset % cycleLength;
		}

		public override string ToString()
		{
			return string.Format(
				"The {0} month of every cycle of {1} months, on {2} and starting on {3:d}",
				OrdinalNumber.Format( offset + 1 ),
				cycleLength,
				base.ToString(),
				startDate );
		}
	}
}
