using WelmeVio.Scheduling.Flexible.Specification;
using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// an occurrence is yielded within the year from a particular week, on a particular day of that week
	/// </summary>
	[Serializable()]
	public class WeekAndDayWithinYear : WithinYear {
		#region public members
		/// <summary>
		/// the week specification for which weeks in the year will yield an occurrence
		/// </summary>
		public readonly YearWeekSpecification YearWeekSpecification;
		/// <summary>
		/// the day of the week which will yield an occurrence
		/// </summary>
		public readonly WeekDaySpecification WeekDaySpecification;
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="yearWeekSpecification"><see cref="YearWeekSpecification"/></param>
		/// <param name="weekDaySpecification"><see cref="WeekDaySpecification"/></param>
		public WeekAndDayWithinYear(YearWeekSpecification yearWeekSpecification, WeekDaySpecification weekDaySpecification) : this(yearWeekSpecification) {
			// This constructor chains to the private one so that the readonly
			// YearWeekSpecification is set before the weekday spec is assigned.
			WeekDaySpecification = weekDaySpecification;
		}
		/// <summary>
		/// constructor for single values for <see cref="YearWeekSpecification"/> and <see cref="WeekDaySpecification"/>
		/// </summary>
		/// <param name="yearweek">see <see cref="Specification.YearWeekSpecification.CreateSingle"/></param>
		/// <param name="weekday">see <see cref="Specification.WeekDaySpecification.CreateSingle"/></param>
		public WeekAndDayWithinYear(int yearweek, int weekday) :  this(YearWeekSpecification.CreateSingle(yearweek)) {
			// This uses plain CreateSingle for the weekday, unlike the month class, which uses
			// CreateSingleForMonthWeek.
			WeekDaySpecification = Specification.WeekDaySpecification.CreateSingle(weekday);
		}
		/// <summary>
		/// constructor with every week allowed for yearweek
		/// </summary>
		/// <param name="weekDaySpecification">see <see cref="WeekDaySpecification"/></param>
		public WeekAndDayWithinYear(WeekDaySpecification weekDaySpecification) : this() {
			// Chains to the parameterless constructor, so every week of the year is allowed.
			WeekDaySpecification = weekDaySpecification;
		}
		/// <summary>
		/// constructor with every week allowed for yearweek, and a single weekday
		/// </summary>
		/// <param name="weekday">see <see cref="Specification.WeekDaySpecification.CreateSingle"/></param>
		public WeekAndDayWithinYear(int weekday) : this() {
			WeekDaySpecification = Specification.WeekDaySpecification.CreateSingle(weekday);
		}
		/// <summary>
		/// constructor with yearweek
		/// </summary>
		/// <param name="yearWeekSpecification"><see cref="yearWeekSpecification"/></param>
		private WeekAndDayWithinYear(YearWeekSpecification yearWeekSpecification) {
			YearWeekSpecification = yearWeekSpecification;
		}
		/// <summary>
		/// constructor
		/// </summary>
		private WeekAndDayWithinYear() {
			// The shared static EveryWeek instance is used, so the Start setter below writes to
			// that shared object.
			YearWeekSpecification = YearWeekSpecification.EveryWeek;
		}
		/// <summary>
		/// see base
		/// </summary>
		public override DateTime Start {
			set {
				// Both specs receive the same Start value. When EveryWeek is in use, this also
				// changes it for every other user of it.
				YearWeekSpecification.Start = value;
				WeekDaySpecification.Start = value;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="date">see base</param>
		/// <returns>see base</returns>
		public override bool IsValidDate(DateTime date) {
			return YearWeekSpecification.IsValidDate(date) && WeekDaySpecification.IsValidDate(date);
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="start">see base</param>
		/// <param name="includeStart">see base</param>
		/// <returns>see base</returns>
		public override DateTime GetNextDate(DateTime start, bool includeStart) {
			// Weekday is the specific level and year-week the general level.
			return GetNextDate(start, includeStart, WeekDaySpecification, YearWeekSpecification);
		}
		/// <summary>
		/// returns a string representing this item
		/// </summary>
		/// <returns>YearWeekSpecification + ", " + WeekDaySpecification</returns>
		public override string ToString() {
			return YearWeekSpecification.ToString() + ", " + WeekDaySpecification.ToString();
		}
		#endregion
	}
}
