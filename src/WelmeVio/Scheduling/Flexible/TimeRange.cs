using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// a range of time
	/// </summary>
	[Serializable()]
	public class TimeRange {
		#region public members
		/// <summary>
		/// smallest possible value for From
		/// </summary>
		public static TimeSpan MinTime = TimeSpan.Zero;
		/// <summary>
		/// the beginning of the range, cannot be less than MinTime
		/// </summary>
		public readonly TimeSpan From;
		/// <summary>
		/// the end of the range, cannot be less than From
		/// </summary>
		public readonly TimeSpan To;
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public TimeRange(TimeSpan from, TimeSpan to) {
			// Anything at or below MinTime, including negative spans, is clamped up to MinTime.
			if (from > MinTime) {
				From = from;
			} else {
				From = MinTime;
			}
			// The test uses the raw from and not the clamped From, so a to that is not after from
			// collapses the range to the single point From.
			if (to > from) {
				To = to;
			} else {
				To = From;
			}
		}
		/// <summary>
		/// is the time in the range?
		/// </summary>
		/// <param name="time">the time being checked</param>
		/// <returns>true if <paramref name="time"/> is in the range; false, otherwise</returns>
		public bool IsInRange(TimeSpan time) {
			// Both ends are inclusive, so a range built with to not after from still holds exactly
			// one time.
			return time >= From && time <= To;
		}
		/// <summary>
		/// if <paramref name="start"/> is in the range, it is returned, otherwise the lowest value in the range which is higher than start is returned. if start is > To, TimeSpan.MinValue is returned
		/// </summary>
		/// <param name="start">time to move to the range</param>
		/// <returns><paramref name="start"/> if in the range; otherwise the lowest value in the range which is higher than start. if start is > To, TimeSpan.MinValue is returned</returns>
		public TimeSpan MoveToWithinRange(TimeSpan start) {
			// Times before the range move forward to its first value; times after To have no later
			// value inside it.
			if (start < From) {
				return From;
			}
			if (IsInRange(start)) {
				return start;
			}
			// TimeSpan.MinValue is the "no value" marker and also never lies in the range, because
			// From is never below zero.
			return TimeSpan.MinValue;
		}
		/// <summary>
		/// returns a string representing this object
		/// </summary>
		/// <returns>
		/// "starting " + From.ToString() + " and ending " + To.ToString();
		/// </returns>
		public override string ToString() {
			return "starting " + From.ToString() + " and ending " + To.ToString();
		}
		#endregion
	}
}
