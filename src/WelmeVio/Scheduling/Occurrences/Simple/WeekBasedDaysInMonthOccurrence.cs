using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Active days of the week in the active weeks of the month. Week n of the month holds days
	/// 7n+1 to 7n+7, so activeWeeks[0] is the first Monday, Tuesday... of the month and
	/// activeWeeks[4] the fifth, which only some months have.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class WeekBasedDaysInMonthOccurrence : WeekBasedOccurrence
	{
		[Setting] protected bool[] activeWeeks;

		public WeekBasedDaysInMonthOccurrence( bool[] activeDays, bool[] activeWeeks ) : base( activeDays )
		{
			ActiveWeeks = activeWeeks;
		}

		public WeekBasedDaysInMonthOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public bool[] ActiveWeeks
		{
			get { return activeWeeks; }
			set
			{
				if ( value.Length != 5 )
					throw new ArgumentException( "The activeWeeks array must have a length of 5" );
				activeWeeks = value;
			}
		}

		public string ActiveWeeksString
		{
			get
			{
				ArrayList weekNames = new ArrayList();

				for ( int i = 0; i < activeWeeks.Length; i++ )
				{
					if ( activeWeeks[i] )
						weekNames.Add( OrdinalNumber.Format( i + 1 ) );
				}
				return string.Join( ", ", (string[])weekNames.ToArray( typeof( string ) ) );
			}
		}

		public override bool IsValidDate( DateTime date )
		{
			return base.IsValidDate( date ) && activeWeeks[( date.Day - 1 ) / 7];
		}

		public override string ToString()
		{
			return string.Format( "{0} in the [{1}] week of the month", base.ToString(), ActiveWeeksString );
		}
	}
}
