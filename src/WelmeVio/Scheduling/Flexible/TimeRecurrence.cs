using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// base class creating time-based recurrences of any kind
	/// </summary>
	[Serializable()]
	public abstract class TimeRecurrence : IGetNextTime {
		#region abstract members
		/// <summary>
		/// this value is used as the start pointer for any calls to get the next time.  if this is set to after the first possible recurrence, the recurrence will never yield a value.  the start pointer is only used when calculating a recurrence with the GetNextTime method
		/// </summary>
		public abstract TimeSpan Start {
			set;
		}
		/// <summary>
		/// determines whether or not a given time is valid for this recurrence
		/// </summary>
		/// <param name="time">the time to check for validity.  must be in date-time format</param>
		/// <returns></returns>
		public abstract bool IsValidTime(TimeSpan time);
		/// <summary>
		/// gets the next time matching this recurrence
		/// </summary>
		/// <param name="start">minimum time to return
		/// </param>
		/// <param name="includeStart">whether or not <paramref name="start"/> should be considered the first possible value to return.  if false, <paramref name="start"/> plus 1 tick is the first possible value to return</param>
		/// <returns>the next time in the sequence created by this object; or, TimeSpan.MinValue if there is no next date</returns>
		public abstract TimeSpan GetNextTime(TimeSpan start, bool includeStart);
		#endregion
		#region protected member
		/// <summary>
		/// constructor.  for serialization.
		/// </summary>
		protected TimeRecurrence() {
		}
		/// <summary>
		/// gets the next time matching the recurrence described with the given parameters
		/// </summary>
		/// <param name="start">see base</param>
		/// <param name="includeStart">see base</param>
		/// <param name="lowerLevel">the more specific level in the recurrence</param>
		/// <param name="higherLevel">the more general level in the recurrence</param>
		/// <returns>see base</returns>
		protected static TimeSpan GetNextTime(TimeSpan start, bool includeStart, IGetNextTime lowerLevel, IGetNextTimeEquals higherLevel) {
			// The outer loop walks the general level, such as hours. The inner loop walks the
			// specific level, such as minutes, while its values still fall in the same general
			// unit.
			for (TimeSpan higher = higherLevel.GetNextTime(start, true); higher != TimeSpan.MinValue; higher = higherLevel.GetNextTime(higher, false)) {
				TimeSpan lower = lowerLevel.GetNextTime(higher, true);
				while (lower != TimeSpan.MinValue && higherLevel.AreEqual(higher, lower)) {
					// Earlier values are skipped by moving the specific level forward. start
					// itself is returned only when includeStart is set.
					if ((includeStart && lower == start) || lower > start) {
						return lower;
					}
					lower = lowerLevel.GetNextTime(lower, false);
				}
				// When the specific level has moved past the current general unit, the outer loop
				// continues from that value. This skips general units that have no specific match
				// in between.
				if (lower != TimeSpan.MinValue) {
					higher = lower;
				}
			}
			return TimeSpan.MinValue;
		}
		/// <summary>
		/// gets the next time matching the recurrence described with the given parameters
		/// </summary>
		/// <param name="start">see base</param>
		/// <param name="includeStart">see base</param>
		/// <param name="level">no specific description, see base</param>
		/// <returns>see base</returns>
		protected static TimeSpan GetNextTime(TimeSpan start, bool includeStart, IGetNextTime level) {
			// This walks one level from start and returns the first value that is not before
			// start. start itself counts only when includeStart is set.
			for (TimeSpan next = level.GetNextTime(start, true); next != TimeSpan.MinValue; next = level.GetNextTime(next, false)) {
				if ((includeStart && next == start) || next > start) {
					return next;
				}
			}
			return TimeSpan.MinValue;
		}
		#endregion
	}
}
