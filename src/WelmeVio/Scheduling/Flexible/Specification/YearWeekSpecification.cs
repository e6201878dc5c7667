using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	/// <summary>
	/// Weeks are numbered from the first Sunday of the year, up to 53.
	/// </summary>
	[Serializable]
	public class YearWeekSpecification : WeekSpecification
	{
		/// <summary>
		/// This is a shared mutable static field.
		/// </summary>
		public static YearWeekSpecification EveryWeek = YearWeekSpecification.CreateRegular(1, 1);

		public YearWeekSpecification() : base()
		{
		}

		protected override int MaxItem()
		{
			return 53;
		}

		/// <summary>
		/// True for any date in the last seven days of its year.
		/// </summary>
		protected override bool IsLast(DateTime date)
		{
			return date.AddDays(7).Year != date.Year;
		}

		public override int ItemFromDate(DateTime date)
		{
			return YearWeekSpecification.GetYearWeek(date);
		}

		/// <summary>
		/// Week item starts on the first Sunday plus 7 times (item - 1) days; MinValue is returned
		/// when that start is before date.
		/// </summary>
		protected override DateTime DateFromItem(int item, DateTime date)
		{
			if (!IsValidItem(item))
				throw new ArgumentException();
			// Example: with a first Sunday on day 3, week 2 starts on day 10.
			int yearDay = YearWeekSpecification.GetFirstSundayOfYear(date.Year) + (7 * (item-1));
			// A high item can run past 31 December into the next year.
			DateTime result = new DateTime(date.Year, 1, 1).AddDays(yearDay-1);
			if (date > result)
				return DateTime.MinValue;
			return result;
		}

		public override string ToString()
		{
			return "Year weeks: " + base.ToString();
		}
        #region Regular
        public static YearWeekSpecification CreateRegular(int startYearWeek, int frequency)
		{
			return YearWeekSpecification.CreateRegular(startYearWeek, frequency, null);
		}

		public static YearWeekSpecification CreateRegular(int startYearWeek, int frequency, YearWeekSpecification exclusion)
		{
			YearWeekSpecification result = new YearWeekSpecification();
			YearWeekSpecification.InitializeRegular(result, startYearWeek, frequency, exclusion);
			return result;
		}
		#endregion

		#region Range
		public static YearWeekSpecification CreateRange(int startYearWeek, int endYearWeek)
		{
			return YearWeekSpecification.CreateRange(startYearWeek, endYearWeek, null);
		}

		public static YearWeekSpecification CreateRange(int startYearWeek, int endYearWeek, YearWeekSpecification exclusion)
		{
			YearWeekSpecification result = new YearWeekSpecification();
			YearWeekSpecification.InitializeRange(result, startYearWeek, endYearWeek, exclusion);
			return result;
		}
		#endregion

		#region Single
		public static YearWeekSpecification CreateSingle(int yearWeek)
		{
			YearWeekSpecification result = new YearWeekSpecification();
			YearWeekSpecification.InitializeSingle(result, yearWeek);
			return result;
		}
		#endregion

		/// <summary>
		/// The week number of 31 December of that year.
		/// </summary>
		private static int MaxYearWeek(int year)
		{
			return YearWeekSpecification.GetYearWeek(new DateTime(year+1, 1, 1).AddDays(-1));
		}

		/// <summary>
		/// Get the number representing the year week of a date. 
		/// </summary>
		/// <param name="date">The date.</param>
		/// <returns>The week of the year; days before the first sunday count as the last week of the year.</returns>
		public static int GetYearWeek(DateTime date)
		{
			int firstSunday = YearWeekSpecification.GetFirstSundayOfYear(date.Year);
			int result = -1;

			// Days before the first Sunday are given the year's last week number, not week 0.
			if (date.DayOfYear < firstSunday)
				result = YearWeekSpecification.MaxYearWeek(date.Year);
			else
				result = ((date.DayOfYear - firstSunday) / 7) + 1;

			return result;
		}

		/// <summary>
		/// Get the number representing the day of the first sunday of the year
		/// </summary>
		/// <param name="year">The year</param>
		/// <returns>A value region from 1 to 7</returns>
		private static int GetFirstSundayOfYear(int year)
		{
			DateTime firstDay = new DateTime(year, 1, 1);
			return YearWeekSpecification.GetFirstSunday(firstDay);
		}

		/// <summary>
		/// Get the number representing the first sunday of the year based on the given day
		/// </summary>
		/// <param name="day1">The day to base the value upon</param>
		/// <returns>A value region from 1 to 7</returns>
		private static int GetFirstSunday(DateTime day1)
		{
			DayOfWeek weekDay = day1.DayOfWeek;
			// Example: 1 January on a Sunday gives 1, and on a Monday gives 6 + 1 = 7.
			int firstSunday = (7 - (int)weekDay) % 7 + 1;
			return firstSunday;
		}
	}
}
