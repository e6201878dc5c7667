using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	/// <summary>
	/// Base for rules built on days of the week: activeDays holds one flag per day, indexed by
	/// DayOfWeek (Sunday = 0).
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public abstract class WeekBasedBase : Occurrence
	{
		[Setting] protected bool[] activeDays;

		protected WeekBasedBase()
		{
			activeDays = new bool[7];
		}

		protected WeekBasedBase( bool[] activeDays )
		{
			ActiveDays = activeDays;
		}

		protected WeekBasedBase( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public bool[] ActiveDays
		{
			get { return activeDays; }
			set
			{
				if ( value.Length != 7 )
					throw new ArgumentException( "The activeDays array must have a length of 7" );
				activeDays = value;
			}
		}

		protected int NumActiveDaysInWeek
		{
			get
			{
				int numActive = 0;

				foreach ( bool active in activeDays )
				{
					if ( active )
						numActive++;
				}

				return numActive;
			}
		}

		public string ActiveDaysString
		{
			get
			{
				ArrayList dayNames = new ArrayList();

				for ( int i = 0; i < 7; i++ )
				{
					if ( activeDays[i] )
						dayNames.Add( DaysOfWeek.Long.Get( i ) );
				}
				return string.Join( ", ", (string[])dayNames.ToArray( typeof( string ) ) );
			}
		}

		/// <summary>
		/// The first day after start that IsValidDate accepts, or DateTime.MinValue when none
		/// comes before DateTime.MaxValue.
		/// </summary>
		protected DateTime FindNextValidDate( DateTime start )
		{
			if ( NumActiveDaysInWeek == 0 )
				return DateTime.MinValue;

			for ( DateTime date = start.AddDays( 1 ).Date; date < DateTime.MaxValue.Date; date = date.AddDays( 1 ) )
			{
				if ( IsValidDate( date ) )
					return date;
			}
			return DateTime.MinValue;
		}
	}
}
