using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Every active day of the week, as whole days.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedOccurrence : WeekBasedBase
	{
		public WeekBasedOccurrence()
		{
		}

		public WeekBasedOccurrence( bool[] activeDays ) : base( activeDays )
		{
		}

		public WeekBasedOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public override bool IsDateOnly
		{
			get { return true; }
		}

		public override bool IsValidDate( DateTime date )
		{
			return activeDays[(int)date.DayOfWeek];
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
			return string.Format( "Every [{0}]", ActiveDaysString );
		}
	}
}
