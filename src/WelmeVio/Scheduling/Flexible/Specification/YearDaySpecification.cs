/*
 * Describes the days of the year as items 1 to 366. It converts an item back to a date in the
 * reference date's year, or to DateTime.MinValue when that day does not exist or has already
 * passed.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class YearDaySpecification : DaySpecification
	{
		public static YearDaySpecification EveryDay = YearDaySpecification.CreateRegular(1, 1);

		/// <summary>
		/// Protected, so instances come from the static factories or from subclasses.
		/// </summary>
		protected YearDaySpecification() : base()
		{
		}

		protected override int MaxItem()
		{
			return 366;
		}

		/// <summary>
		/// True only on December 31, the one day whose next day falls in another year.
		/// </summary>
		protected override bool IsLast(DateTime date)
		{
			return date.AddDays(1).Year != date.Year;
		}

		public override int ItemFromDate(DateTime date)
		{
			return date.DayOfYear;
		}

		protected override DateTime DateFromItem(int item, DateTime date)
		{
			if (!IsValidItem(item))
				throw new ArgumentException();
			// Day 366 exists only in leap years.
			if (!DateTime.IsLeapYear(date.Year) && item == MaxItem())
				return DateTime.MinValue;
			
			// Item 60 gives the 29th of February in a leap year and the 1st of March otherwise.
			DateTime result = new DateTime(date.Year, 1, 1).AddDays(item-1);
			// The comparison includes time of day, so a reference date later than midnight on the
			// target day also yields MinValue.
			if (date > result)
				return DateTime.MinValue;
			return result;
		}

		public override string ToString()
		{
			return "Year days: " + base.ToString();
		}
        #region Regular
        public static YearDaySpecification CreateRegular(int startYearDay, int frequency)
		{
			return YearDaySpecification.CreateRegular(startYearDay, frequency, null);
		}

		public static YearDaySpecification CreateRegular(int startYearDay, int frequency, YearDaySpecification exclusion)
		{
			YearDaySpecification result = new YearDaySpecification();
			YearDaySpecification.InitializeRegular(result, startYearDay, frequency, exclusion);
			return result;
		}
		#endregion

		#region Range
		public static YearDaySpecification CreateRange(int startYearDay, int endYearDay)
		{
			return YearDaySpecification.CreateRange(startYearDay, endYearDay, null);
		}

		public static YearDaySpecification CreateRange(int startYearDay, int endYearDay, YearDaySpecification exclusion)
		{
			YearDaySpecification result = new YearDaySpecification();
			YearDaySpecification.InitializeRange(result, startYearDay, endYearDay, exclusion);
			return result;
		}
		#endregion

		#region Single
		public static YearDaySpecification CreateSingle(int yearDay)
		{
			YearDaySpecification result = new YearDaySpecification();
			YearDaySpecification.InitializeSingle(result, yearDay);
			return result;
		}
		#endregion
	}
}
