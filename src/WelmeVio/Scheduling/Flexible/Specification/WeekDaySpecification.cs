/*
 * Describes the days of the week as items 1 to 7, with Sunday as 1, and maps an item back to a
 * date no later than the end of the current week. Factories build regular, range or single
 * selections through the inherited Initialize helpers, with an optional exclusion. A month-week
 * flag, fixed by the constructor, shifts the item reported to GetNext down by 7. It also moves the
 * week boundary in DateFromItem from Sunday to the weekday of the month's first day.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class WeekDaySpecification : DaySpecification
	{
		/// <summary>
		/// Set only by the constructor; the plain factories and the parameterless constructor leave
		/// it false.
		/// </summary>
		private bool isMonthWeek;

		public static readonly WeekDaySpecification EveryDay = WeekDaySpecification.CreateRegular(DayOfWeek.Sunday, 1);
		/// <summary>
		/// Monday to Friday become items 2 to 6.
		/// </summary>
		public static readonly WeekDaySpecification EveryWeekDay = WeekDaySpecification.CreateRange(DayOfWeek.Monday, DayOfWeek.Friday);
		/// <summary>
		/// Same selections as the two fields above, built with the month-week flag set.
		/// </summary>
		public static readonly WeekDaySpecification EveryDayForMonthWeek = WeekDaySpecification.CreateRegularForMonthWeek(DayOfWeek.Sunday, 1);
		public static readonly WeekDaySpecification EveryWeekDayForMonthWeek = WeekDaySpecification.CreateRangeForMonthWeek(DayOfWeek.Monday, DayOfWeek.Friday);

		public WeekDaySpecification() : this(false)
		{
		}

		public WeekDaySpecification(bool isMonthWeek) : base()
		{
			this.isMonthWeek = isMonthWeek;
		}

		protected override int MaxItem()
		{
			return 7;
		}

		/// <summary>
		/// In month-week mode a Tuesday, item 3, is reported as -4; otherwise the item passes
		/// through unchanged.
		/// </summary>
		protected override int ItemFromDateForGetNext(DateTime date)
		{
			if (isMonthWeek)
				return ItemFromDate(date) - 7;
			return ItemFromDate(date);
		}
		
		/// <summary>
		/// DayOfWeek counts Sunday as 0, so adding 1 gives Sunday 1 through Saturday 7.
		/// </summary>
		public override int ItemFromDate(DateTime date)
		{
			return (int)(date.DayOfWeek+1);
		}

		/// <summary>
		/// Returns midnight of the requested weekday at or after date, or MinValue if the week
		/// boundary comes first. An item that fails IsValidItem raises ArgumentException.
		/// </summary>
		protected override DateTime DateFromItem(int item, DateTime date)
		{
			if (!IsValidItem(item))
				throw new ArgumentException();
			// When date already falls on the requested weekday, that day is returned only if date
			// is exactly at midnight; any later time gives MinValue.
			if (ItemFromDate(date) == item)
				if (date.TimeOfDay > TimeSpan.Zero)
					return DateTime.MinValue;
				else
					return date.Date;

			// The boundary is Sunday (0) normally, or the weekday of the first of date's month in
			// month-week mode.
			DayOfWeek firstDayOfWeek = (DayOfWeek)(isMonthWeek ? ((int)(new DateTime(date.Year, date.Month, 1).DayOfWeek)) : 0);
			// The boundary is tested after each step, before the loop condition. From a Thursday
			// in normal mode, item 7 stops on Saturday, but item 2 or item 1 reaches Sunday first
			// and yields MinValue.
			while(ItemFromDate(date) != item)
			{
				date = date.AddDays(1);
				if (date.DayOfWeek == firstDayOfWeek)
					return DateTime.MinValue;
			}
			
			return date.Date;
		}						

		public override string ToString()
		{
			return "Week days: " + base.ToString();
		}
        #region Regular
        /// <summary>
        /// Two-argument factories pass a null exclusion to the full overload.
        /// </summary>
        public static WeekDaySpecification CreateRegular(DayOfWeek startWeekDay, int frequency)
		{
			return WeekDaySpecification.CreateRegular(startWeekDay, frequency, null);
		}
		public static WeekDaySpecification CreateRegular(int startWeekDay, int frequency)
		{
			return WeekDaySpecification.CreateRegular(startWeekDay, frequency, null);
		}
		/// <summary>
		/// DayOfWeek overloads add 1 to reach item numbering; int overloads take items 1 to 7 as
		/// given.
		/// </summary>
		public static WeekDaySpecification CreateRegular(DayOfWeek startWeekDay, int frequency, WeekDaySpecification exclusion)
		{
			return WeekDaySpecification.CreateRegular((int)startWeekDay+1, frequency, exclusion);
		}

		/// <summary>
		/// Creates a plain week specification, with the month-week flag false, and lets the
		/// inherited InitializeRegular store the selection and exclusion.
		/// </summary>
		public static WeekDaySpecification CreateRegular(int startWeekDay, int frequency, WeekDaySpecification exclusion)
		{
			WeekDaySpecification result = new WeekDaySpecification();
			WeekDaySpecification.InitializeRegular(result, startWeekDay, frequency, exclusion);
			return result;
		}
		#endregion

		#region Range
		public static WeekDaySpecification CreateRange(DayOfWeek startWeekDay, DayOfWeek endWeekDay)
		{
			return WeekDaySpecification.CreateRange(startWeekDay, endWeekDay, null);
		}
		public static WeekDaySpecification CreateRange(int startWeekDay, int endWeekDay)
		{
			return WeekDaySpecification.CreateRange(startWeekDay, endWeekDay, null);
		}
		public static WeekDaySpecification CreateRange(DayOfWeek startWeekDay, DayOfWeek endWeekDay, WeekDaySpecification exclusion)
		{
			return WeekDaySpecification.CreateRange((int)startWeekDay+1, (int)endWeekDay+1, exclusion);
		}

		public static WeekDaySpecification CreateRange(int startWeekDay, int endWeekDay, WeekDaySpecification exclusion)
		{
			WeekDaySpecification result = new WeekDaySpecification();
			WeekDaySpecification.InitializeRange(result, startWeekDay, endWeekDay, exclusion);
			return result;
		}
		#endregion

		#region Single
		public static WeekDaySpecification CreateSingle(DayOfWeek weekDay)
		{
			WeekDaySpecification result = new WeekDaySpecification();
			WeekDaySpecification.InitializeSingle(result, (int)weekDay+1);
			return result;
		}

		public static WeekDaySpecification CreateSingle(int weekDay)
		{
			WeekDaySpecification result = new WeekDaySpecification();
			WeekDaySpecification.InitializeSingle(result, weekDay);
			return result;
		}
		#endregion

		#region For Month Week
        #region Regular
        public static WeekDaySpecification CreateRegularForMonthWeek(DayOfWeek startWeekDay, int frequency)
		{
			return WeekDaySpecification.CreateRegularForMonthWeek(startWeekDay, frequency, null);
		}
		public static WeekDaySpecification CreateRegularForMonthWeek(int startWeekDay, int frequency)
		{
			return WeekDaySpecification.CreateRegularForMonthWeek(startWeekDay, frequency, null);
		}
		public static WeekDaySpecification CreateRegularForMonthWeek(DayOfWeek startWeekDay, int frequency, WeekDaySpecification exclusion)
		{
			return WeekDaySpecification.CreateRegularForMonthWeek((int)startWeekDay+1, frequency, exclusion);
		}

		public static WeekDaySpecification CreateRegularForMonthWeek(int startWeekDay, int frequency, WeekDaySpecification exclusion)
		{
			// Month-week factories differ from the plain ones only in passing true to the
			// constructor.
			WeekDaySpecification result = new WeekDaySpecification(true);
			WeekDaySpecification.InitializeRegular(result, startWeekDay, frequency, exclusion);
			return result;
		}
		#endregion

		#region Range
		public static WeekDaySpecification CreateRangeForMonthWeek(DayOfWeek startWeekDay, DayOfWeek endWeekDay)
		{
			return WeekDaySpecification.CreateRangeForMonthWeek(startWeekDay, endWeekDay, null);
		}
		public static WeekDaySpecification CreateRangeForMonthWeek(int startWeekDay, int endWeekDay)
		{
			return WeekDaySpecification.CreateRangeForMonthWeek(startWeekDay, endWeekDay, null);
		}
		public static WeekDaySpecification CreateRangeForMonthWeek(DayOfWeek startWeekDay, DayOfWeek endWeekDay, WeekDaySpecification exclusion)
		{
			return WeekDaySpecification.CreateRangeForMonthWeek((int)startWeekDay+1, (int)endWeekDay+1, exclusion);
		}

		public static WeekDaySpecification CreateRangeForMonthWeek(int startWeekDay, int endWeekDay, WeekDaySpecification exclusion)
		{
			WeekDaySpecification result = new WeekDaySpecification(true);
			WeekDaySpecification.InitializeRange(result, startWeekDay, endWeekDay, exclusion);
			return result;
		}
		#endregion

		#region Single
		public static WeekDaySpecification CreateSingleForMonthWeek(DayOfWeek weekDay)
		{
			return WeekDaySpecification.CreateSingleForMonthWeek((int)weekDay+1);
		}

		public static WeekDaySpecification CreateSingleForMonthWeek(int weekDay)
		{
			WeekDaySpecification result = new WeekDaySpecification(true);
			WeekDaySpecification.InitializeSingle(result, weekDay);
			return result;
		}
		#endregion
		#endregion
	}
}
