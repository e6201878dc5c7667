using WelmeVio.Scheduling.Flexible.Specification;
using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// an occurrence is yielded within the month from a particular week, on a particular day of that week
	/// </summary>
	[Serializable()]
	public class WeekAndDayWithinMonth : WithinMonth {
		#region public members
		/// <summary>
		/// the week specification for which weeks in the month will yield an occurrence
		/// </summary>
		public readonly MonthWeekSpecification MonthWeekSpecification;
		/// <summary>
		/// the day of the week which will yield an occurrence
		/// </summary>
		public readonly WeekDaySpecification WeekDaySpecification;
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="monthWeekSpecification"><see cref="MonthWeekSpecification"/></param>
		/// <param name="weekDaySpecification"><see cref="WeekDaySpecification"/></param>
		public WeekAndDayWithinMonth(MonthWeekSpecification monthWeekSpecification, WeekDaySpecification weekDaySpecification) {
			// The spec objects are kept as passed and not copied, so setting Start here also
			// changes anyone else who shares them.
			MonthWeekSpecification = monthWeekSpecification;
			WeekDaySpecification = weekDaySpecification;
		}
		/// <summary>
		/// constructor for single values for <see cref="MonthWeekSpecification"/> and <see cref="WeekDaySpecification"/>
		/// </summary>
		/// <param name="monthweek">see <see cref="Specification.MonthWeekSpecification.CreateSingle"/></param>
		/// <param name="weekday">see <see cref="Specification.WeekDaySpecification.CreateSingleForMonthWeek"/></param>
		public WeekAndDayWithinMonth(int monthweek, DayOfWeek weekday) {
			// Month-week and weekday factories differ. The weekday uses the month-week variant
			// here, while the year class uses CreateSingle.
			MonthWeekSpecification = Specification.MonthWeekSpecification.CreateSingle(monthweek);
			WeekDaySpecification = Specification.WeekDaySpecification.CreateSingleForMonthWeek(weekday);
		}
		/// <summary>
		/// constructor for single values for <see cref="MonthWeekSpecification"/> and <see cref="WeekDaySpecification"/>
		/// </summary>
		/// <param name="monthweek">see <see cref="Specification.MonthWeekSpecification.CreateSingle"/></param>
		/// <param name="weekday">see <see cref="Specification.WeekDaySpecification.CreateSingleForMonthWeek"/></param>
		public WeekAndDayWithinMonth(int monthweek, int weekday) {
			MonthWeekSpecification = Specification.MonthWeekSpecification.CreateSingle(monthweek);
			WeekDaySpecification = Specification.WeekDaySpecification.CreateSingleForMonthWeek(weekday);
		}
		/// <summary>
		/// see base
		/// </summary>
		public override DateTime Start {
			set {
				// Both specs must share the same Start, or their sequences would be worked out
				// from different anchors.
				MonthWeekSpecification.Start = value;
				WeekDaySpecification.Start = value;
			}
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="date">see base</param>
		/// <returns>see base</returns>
		public override bool IsValidDate(DateTime date) {
			// A date is valid only when both its week of the month and its weekday match.
			return MonthWeekSpecification.IsValidDate(date) && WeekDaySpecification.IsValidDate(date);
		}
		/// <summary>
		/// see base
		/// </summary>
		/// <param name="start">see base</param>
		/// <param name="includeStart">see base</param>
		/// <returns>see base</returns>
		public override DateTime GetNextDate(DateTime start, bool includeStart) {
			// The weekday spec is the more specific level and the month-week spec the more general
			// one. Swapping them would group dates by weekday instead of by week.
			return GetNextDate(start, includeStart, WeekDaySpecification, MonthWeekSpecification);
		}
		/// <summary>
		/// returns a string representing this item
		/// </summary>
		/// <returns>MonthWeekSpecification + ", " + WeekDaySpecification</returns>
		public override string ToString() {
			return MonthWeekSpecification.ToString() + ", " + WeekDaySpecification.ToString();
		}
		#endregion
	}
}
