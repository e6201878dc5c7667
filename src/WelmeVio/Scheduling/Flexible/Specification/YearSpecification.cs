/*
 * Describes calendar years as items, each item being the year number itself. It maps an item to
 * midnight on January 1 of that year, or to MinValue when the reference date is later than that
 * moment.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class YearSpecification : DateSpecification
	{
		public static YearSpecification EveryYear = YearSpecification.CreateRegular(1, 1);

		public YearSpecification() : base()
		{
		}

		protected override int MaxItem()
		{
			// DateTime.MaxValue.Year is 9999, the last year DateTime can hold.
			return DateTime.MaxValue.Year;
		}

		/// <summary>
		/// No year is treated as last.
		/// </summary>
		protected override bool IsLast(DateTime date)
		{
			return false;
		}

		public override int ItemFromDate(DateTime date)
		{
			return date.Year;
		}

		protected override DateTime DateFromItem(int item, DateTime date)
		{
			if (!IsValidItem(item))
				throw new ArgumentException();

			DateTime result = new DateTime(item, 1, 1);
			// Any reference date after midnight on January 1 of year item, even later that same
			// day, returns MinValue; a date exactly at that midnight returns it.
			if (date > result)
				return DateTime.MinValue;
			return result;
		}

		public override string ToString()
		{
			return "Years: " + base.ToString();
		}
        #region Regular
        public static YearSpecification CreateRegular(int startYear, int frequency)
		{
			return YearSpecification.CreateRegular(startYear, frequency, null);
		}

		public static YearSpecification CreateRegular(int startYear, int frequency, YearSpecification exclusion)
		{
			// Each factory creates a new instance and hands it to the inherited Initialize helper
			// with the given bounds and exclusion.
			YearSpecification result = new YearSpecification();
			YearSpecification.InitializeRegular(result, startYear, frequency, exclusion);
			return result;
		}
		#endregion

		#region Range
		public static YearSpecification CreateRange(int startYear, int endYear)
		{
			return YearSpecification.CreateRange(startYear, endYear, null);
		}

		public static YearSpecification CreateRange(int startYear, int endYear, YearSpecification exclusion)
		{
			YearSpecification result = new YearSpecification();
			YearSpecification.InitializeRange(result, startYear, endYear, exclusion);
			return result;
		}
		#endregion

		#region Single
		public static YearSpecification CreateSingle(int year)
		{
			YearSpecification result = new YearSpecification();
			YearSpecification.InitializeSingle(result, year);
			return result;
		}
		#endregion
	}
}
