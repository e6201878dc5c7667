using WelmeVio.Logging;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// When used in a recurrence, tells when a specific date/time should match
	/// </summary>
	[WelmeVio.Settings.ClassSettingAttribute(WelmeVio.Settings.ClassSectionType.NoSection)]
	[Serializable()]
	public class SpecificOccurrence : Occurrence {
		#region public members
		/// <summary>
		/// the specific date of the recurrence
		/// </summary>
		[WelmeVio.Settings.Setting()]
		public DateTime Date;
		/// <summary>
		/// the specific time of the recurrence
		/// </summary>
		[WelmeVio.Settings.Setting()]
		public TimeSpan Time;
		/// <summary>
		/// connstructor
		/// </summary>
		/// <param name="date">the specific date</param>
		/// <param name="time">the specific time</param>
		public SpecificOccurrence(DateTime date, TimeSpan time) {
			// Only the calendar day of date is kept, so a time of day passed in here is dropped
			// and Time alone carries the time.
			Date = date.Date;
			Time = time;
		}
		/// <summary>
		/// constructor for date only or date/time
		/// </summary>
		/// <param name="date">the specific date, and if dateIncludesTime is true, specifc time</param>
		/// <param name="dateIncludesTime">if true, <paramref name="date"/> is used for the date and time; if false, <paramref name="date"/> is used for only its date value</param>
		public SpecificOccurrence(DateTime date, bool dateIncludesTime) : this(date, dateIncludesTime ? date.TimeOfDay : TimeSpan.Zero) {
		}
		/// <summary>
		/// constructor just for date only
		/// </summary>
		/// <param name="date">the specific date</param>
		public SpecificOccurrence(DateTime date) : this(date, false) {
		}
		/// <summary>
		/// whether or not only the Date value will be used when this object is used
		/// </summary>
		public override bool IsDateOnly {
			get {
				// A time of exactly midnight cannot be told apart from no time at all, so an
				// occurrence set for 00:00 counts as date only.
				return Time == TimeSpan.Zero;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="date">see base</param>
		/// <returns>see base</returns>
		public override bool IsValidDate(DateTime date) {
			return date.Date == Date;
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="date">see base</param>
		/// <param name="time">see base</param>
		/// <returns>see base</returns>
		public override bool IsValidTime(DateTime date, TimeSpan time) {
			// Time checks only make sense when a time was given; callers must test IsDateOnly
			// first or this throws.
			if (IsDateOnly) {
				throw new InvalidOperationException();
			}
			if (!IsValidDate(date)) {
				return false;
			}
			// The time must match exactly, to the tick; a time one second off does not match.
			return time == Time;
		}
		/// <summary>
		/// overridden
		/// </summary>
		/// <returns>date... and date at time if IsDateOnly is false</returns>
		public override string ToString() {
			// Same test as IsDateOnly, so a midnight time prints as the date alone.
			if (Time != TimeSpan.Zero) {
				return Date.ToString(DateTimeFormats.Formats.ShortDateOnly) + " at " + Time.ToString();
			} else {
				return Date.ToString(DateTimeFormats.Formats.ShortDateOnly);
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="start">see base</param>
		/// <returns>see base</returns>
		public override DateTime GetNextDate(DateTime start) {
			// Only a start on an earlier day yields the date; a start on the same day or later
			// yields nothing, since a single date never recurs.
			if (start.Date < Date) {
				return Date;
			}
			// DateTime.MinValue is the "no next date" marker that callers test for.
			return DateTime.MinValue;
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="date">see base</param>
		/// <param name="start">see base</param>
		/// <returns>see base</returns>
		public override TimeSpan GetNextTime(DateTime date, TimeSpan start) {
			// As in IsValidTime, calling this on a date-only occurrence throws rather than
			// returning a value.
			if (IsDateOnly) {
				throw new InvalidOperationException();
			}
			if (!IsValidDate(date)) {
				return TimeSpan.MinValue;
			}
			// The next time must be strictly after start, so a start equal to Time yields nothing.
			// For example, with Time 09:30, a start of 09:00 gives 09:30 and a start of 09:30
			// gives TimeSpan.MinValue.
			if (start >= Time) {
				return TimeSpan.MinValue;
			}
			return Time;
		}
		#endregion
		#region constructor used only for serialization
		/// <summary>
		/// deserialization constructor
		/// </summary>
		/// <param name="info">see base</param>
		/// <param name="context">see base</param>
		public SpecificOccurrence(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
		#endregion
	}
}
