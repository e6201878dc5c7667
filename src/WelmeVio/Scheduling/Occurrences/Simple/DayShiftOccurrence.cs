/*
 * Moves another occurrence's schedule by shiftAmount whole days, later when it is positive. Date
 * and time queries ask the wrapped occurrence about the date shiftAmount days earlier, and
 * next-date results are moved forward again, while times of day are never shifted.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;


namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Every call is passed to the wrapped occurrence; dates are moved by shiftAmount days.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class DayShiftOccurrence : Occurrence
	{
		[Setting] private Occurrence originalOccurrence;
		[Setting] private int shiftAmount;

		public DayShiftOccurrence( Occurrence originalOccurrence, int shiftAmount )
		{
			this.originalOccurrence = originalOccurrence;
			this.shiftAmount = shiftAmount;
		}

		/// <summary>
		/// Fields are filled by the settings serialization, not by this constructor.
		/// </summary>
		public DayShiftOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

		public override string ToString()
		{
			return originalOccurrence.ToString();
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			// Only the date is moved back; time is passed through unchanged.
			return originalOccurrence.IsValidTime( date.AddDays( -shiftAmount ), time );
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			return originalOccurrence.GetNextTime( date.AddDays( -shiftAmount ), start );
		}

		public override bool IsDateOnly
		{
			get
			{
				return originalOccurrence.IsDateOnly;
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			return originalOccurrence.IsValidDate( date.AddDays( -shiftAmount ) );
		}

		public override DateTime GetNextDate( DateTime start )
		{
			// With shiftAmount 2 and start Monday, the wrapped search starts Saturday; a result of
			// Sunday becomes Tuesday.
			DateTime next = originalOccurrence.GetNextDate( start.AddDays( -shiftAmount ) );
			// MinValue means no next date and is returned as is, so it never turns into a real
			// date or makes AddDays throw for a negative shift.
			return next == DateTime.MinValue ? next : next.AddDays( shiftAmount );
		}

		public override bool ShouldSendMediaChangeNotification( DateTime datetime )
		{
			return originalOccurrence.ShouldSendMediaChangeNotification( datetime );
		}
	}
}
