using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// The days of WeekBasedDaysInMonthOccurrence in the active months only (activeMonths[0] is
	/// January).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedMonthlyWeekdaysOccurance : WeekBasedDaysInMonthOccurrence
	{
		[Setting] protected bool[] activeMonths;

		public WeekBasedMonthlyWeekdaysOccurance( bool[] activeDays, bool[] activeWeeks, bool[] activeMonths )
			: base( activeDays, activeWeeks )
		{
			ActiveMonths = activeMonths;
		}

		public WeekBasedMonthlyWeekdaysOccurance( SerializationInfo info, StreamingContext context ) : base( info, context )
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
				return string.Join( ", ", (string[])monthNames.ToArray( typeof( string ) ) );
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			return activeMonths[date.Month - 1] && base.IsValidDate( date );
		}

		public override string ToString()
		{
			return string.Format( "{0} of months [{1}]", base.ToString(), ActiveMonthsString );
		}
	}
}
