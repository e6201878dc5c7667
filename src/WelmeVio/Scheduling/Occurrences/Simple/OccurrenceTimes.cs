/*
 * Holds a list of times of day inherited from SortedTimeSpans and answers exact-match and
 * next-after queries over it for the time-based occurrence classes.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class OccurrenceTimes : SortedTimeSpans
	{
		public OccurrenceTimes(  System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context )
		{
		}

		public OccurrenceTimes(params TimeSpan[] times ) : base( times )
		{
		}

		public bool IsValidTime( TimeSpan time )
		{
			foreach ( TimeSpan day in times )
			{
				if ( time == day )
					return true;
			}
			return false;
		}

		public TimeSpan GetNextTime( TimeSpan start )
		{
			// Returns the first listed time later than start, which is the next one when the list
			// ascends; TimeSpan.MinValue means none is later.
			foreach ( TimeSpan day in times )
			{
				if ( start < day )
					return day;
			}
			return TimeSpan.MinValue;
		}		

		private string[] toStrings()
		{
			string[] stringified = new string[times.Length];
			for ( int i = 0; i < times.Length; ++i )
			{
				stringified[i] = times[i].ToString();
			}
			return stringified;
		}

		public override string ToString() 
		{
			// An empty list gives an empty string.
			return string.Join(", ", toStrings() );
		}
	}
}
