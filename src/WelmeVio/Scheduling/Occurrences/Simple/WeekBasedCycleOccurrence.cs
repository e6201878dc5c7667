using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Active days of the week in one week out of every cycleLength weeks: weeks run Sunday to
	/// Saturday, counted from the week of startDate, and the week whose place in the cycle equals
	/// offset is the active one. A cycleLength of 0 or less makes every week active.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedCycleOccurrence : WeekBasedOccurrence
	{
		[Setting] private DateTime startDate;
		[Setting] private int cycleLength;
		[Setting] private int offset;

		public WeekBasedCycleOccurrence( bool[] activeDays, DateTime startDate, int cycleLength, int offset ) : base( activeDays )
		{
			this.startDate = startDate.Date;
			this.cycleLength = cycleLength;
			this.offset = offset;
		}

		public WeekBasedCycleOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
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

			DateTime firstWeek = startDate.AddDays( -(int)startDate.DayOfWeek );
			int weeks = ( date.Date - firstWeek ).Days / 7;
			return weeks % cycleLength == offset % cycleLength;
		}

		public override string ToString()
		{
			return string.Format(
				"The {0} week of every cycle of {1} weeks, on {2} and starting on {3:d}",
				OrdinalNumber.Format( offset + 1 ),
				cycleLength,
				base.ToString(),
				startDate );
		}
	}
}
