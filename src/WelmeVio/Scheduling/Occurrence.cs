/*
 * Abstract schedule occurrence that turns a date into the times of day it fires, built on two
 * hooks that subclasses supply: IsValidTime tests a single time, and GetNextTime steps forward
 * from a given time. GetTimes starts at the window start and adds it if it is valid. It then keeps
 * feeding each result back into GetNextTime until that returns TimeSpan.MinValue or passes the
 * window end.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{
	[Serializable]
	[ClassSetting( ClassSectionType.NoSection )]
	public abstract class Occurrence : ScheduleEvent
	{
		protected Occurrence( )
			: base( ) { }

		public Occurrence( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{ }

		public TimeSpan[ ] GetTimes( DateTime date )
		{
			// A date is skipped, with an empty array and no call to the time hooks, only when
			// neither the day nor the following day is a valid date.
			if ( !this.IsValidDate( date.Date ) && !this.IsValidDate( date.Date.AddDays( 1 ) ) )
				return new TimeSpan[ 0 ];
			// The window runs from midnight to one tick before the next midnight
			// (23:59:59.9999999), so 24:00 itself is never included.
			return GetTimes( date, TimeSpan.Zero, new TimeSpan( 1, 0, 0, 0 ).Subtract( new TimeSpan( 1 ) ) );
		}

		public abstract bool IsValidTime( DateTime date, TimeSpan time );

		public System.TimeSpan[ ] GetTimes( System.DateTime date, System.TimeSpan from, System.TimeSpan to )
		{
			TimeSpan tempTimeSpan = from;
			ArrayList times = new ArrayList( );
			// The start is tested on its own because the loop only collects what GetNextTime
			// returns after a given time.
			if ( IsValidTime( date, from ) )
				times.Add( from );
			// Each result becomes the next start, so GetNextTime has to return a later time or
			// MinValue, or the loop never ends; MinValue means no further time that day.
			while ( ( tempTimeSpan = GetNextTime( date, tempTimeSpan ) ) != TimeSpan.MinValue && tempTimeSpan <= to )
			{
				times.Add( tempTimeSpan );
			}
			return ( TimeSpan[ ] ) times.ToArray( typeof( TimeSpan ) );
		}

		public abstract TimeSpan GetNextTime( DateTime date, TimeSpan start );

		/// <summary>
		/// The base always answers true; subclasses can override this to decide per date and time.
		/// </summary>
		public virtual bool ShouldSendMediaChangeNotification( DateTime datetime )
		{
			return true;
		}
	}
}
