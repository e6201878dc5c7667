using System;
using System.Windows.Forms;

namespace WelmeVio.Globalization
{
	public static class CalendarUtil
	{
		/// <summary>
		/// Attempt to set the minimum date of the two-calendar control (which provides
		/// both start and end dates.  First ensures that the specified date is within
		/// the bounds allowed by the control to prevent <see cref="ArgumentOutOfRangeException"/>.
		/// Then ensures that the minimum date does not exceed the current maximum date.
		/// </summary>
		/// <param name="calendar">the calendar to manipulate</param>
		/// <param name="minDate">the date to set as the minimum (non-<c>null</c>)</param>
		/// <returns>true if the minimum date is set, otherwise false</returns>
		public static bool TrySetMinDate(MonthCalendar calendar, DateTime minDate)
		{
			var successful = false;
			if (calendar != null)
			{
				// Checks against the control's current MaxDate. Setting a MinDate later than it
				// would throw, so false is returned and the control is left unchanged.
				if (GetValidMinimumDate(ref minDate, calendar.MaxDate))
				{
					calendar.MinDate = minDate;
					successful = true;
				}
			}
			return successful;
		}


		/// <summary>
		/// Attempt to set the maximum date of the two-calendar control (which provides
		/// both start and end dates;  first ensures that the specified date is within
		/// the bounds allowed by the control to prevent <see cref="ArgumentOutOfRangeException"/>.
		/// Then ensures that the maximum date does not precede the current minimum date.
		/// </summary>
		/// <param name="calendar">the calendar to manipulate</param>
		/// <param name="maxDate">the date to set as the maximum (non-<c>null</c>)</param>
		/// <returns>true if the maximum date is set, otherwise false</returns>
		public static bool TrySetMaxDate(MonthCalendar calendar, DateTime maxDate)
		{
			var successful = false;
			if (calendar != null)
			{
				// Checks against the control's current MinDate. Setting a MaxDate earlier than it
				// would throw, so false is returned and the control is left unchanged.
				if (GetValidMaximumDate(ref maxDate, calendar.MinDate))
				{
					calendar.MaxDate = maxDate;
					successful = true;
				}
			}
			return successful;
		}


		/// <summary>
		/// Sets both bounds at once. Returns false when the calendar is null or the clamped minDate
		/// is later than the clamped maxDate.
		/// </summary>
		public static bool TrySetDatesRange(MonthCalendar calendar, DateTime minDate, DateTime maxDate)
		{
			if (calendar == null)
				return false;

			// The current MaxDate is passed so that the helper can choose a setting order in which
			// neither assignment crosses the other bound.
			return InternalTrySetDatesRange(minDate, maxDate, calendar.MaxDate, d => calendar.MinDate = d, d => calendar.MaxDate = d);
		}


		/// <summary>
		/// Attempt to set the minimum date of the date-time picker control.  First ensures
		/// that the specified date is within the bounds allowed by the control to prevent
		/// <see cref="ArgumentOutOfRangeException"/>.
		/// Then ensures that the minimum date does not exceed the current maximum date.
		/// </summary>
		/// <param name="dateTimePicker">the DateTimePicker to manipulate</param>
		/// <param name="minDate">the date to set as the minimum (non-<c>null</c>)</param>
		/// <returns>true if the minimum date is set, otherwise false</returns>
		public static bool TrySetMinDate(DateTimePicker dateTimePicker, DateTime minDate)
		{
			var successful = false;
			if (dateTimePicker != null)
			{
				if (GetValidMinimumDate(ref minDate, dateTimePicker.MaxDate))
				{
					dateTimePicker.MinDate = minDate;
					successful = true;
				}
			}
			return successful;
		}


		/// <summary>
		/// Attempt to set the maximum date of the date-time picker control.  First ensures
		/// that the specified date is within the bounds allowed by the control to prevent
		/// <see cref="ArgumentOutOfRangeException"/>.
		/// Then ensures that the maximum date does not precede the current minimum date.
		/// </summary>
		/// <param name="dateTimePicker">the DateTimePicker to manipulate</param>
		/// <param name="maxDate">the date to set as the maximum (non-<c>null</c>)</param>
		/// <returns>true if the maximum date is set, otherwise false</returns>
		public static bool TrySetMaxDate(DateTimePicker dateTimePicker, DateTime maxDate)
		{
			var successful = false;
			if (dateTimePicker != null)
			{
				if (GetValidMaximumDate(ref maxDate, dateTimePicker.MinDate))
				{
					dateTimePicker.MaxDate = maxDate;
					successful = true;
				}
			}
			return successful;
		}



		/// <summary>
		/// Sets both bounds of the picker at once. Returns false when the picker is null or the
		/// clamped range is empty.
		/// </summary>
		public static bool TrySetDatesRange(DateTimePicker dateTimePicker, DateTime minDate, DateTime maxDate)
		{
			if (dateTimePicker == null)
				return false;

			return InternalTrySetDatesRange(minDate, maxDate, dateTimePicker.MaxDate, d => dateTimePicker.MinDate = d, d => dateTimePicker.MaxDate = d);
		}



		/// <summary>
		/// Adjust a date for use as the minimum date of a two-calendar control, date-time
		/// picker, or similar requester of date ranges.  Clamps the specified date to the bounds 
		/// allowed by the calendar/picker, and ensures that the adjusted minimum value is not later
		/// than the current maximum date.
		/// </summary>
		/// <param name="requestedMinDate">the date requested by the caller of the method to be used as the minimum; receives the adjusted date on success</param>
		/// <param name="currentMaxDate">the maximum against which to compare the adjusted minimum value</param>
		/// <returns>true if a valid minimum date was produced, otherwise false</returns>
		public static bool GetValidMinimumDate(ref DateTime requestedMinDate, DateTime currentMaxDate)
		{
			var successful = false;

			// Only the lower bound is clamped. A request above the picker's maximum is rejected by
			// the comparison below rather than clamped.
			var min = DateTimeEx.Max(DateTimePicker.MinimumDateTime, requestedMinDate);
			// Equal dates are accepted, which allows a range of a single instant.
			if (AbsoluteDateTimeComparer.Instance.Compare(min, currentMaxDate) <= 0)
			{
				requestedMinDate = min;
				successful = true;
			}
			return successful;
		}


		/// <summary>
		/// Adjust a date for use as the maximum date of a two-calendar control, date-time
		/// picker, or similar requester of date ranges.  Clamps the specified date to the bounds 
		/// allowed by the calendar/picker, and ensures that the adjusted maximum value is not earlier
		/// than the current minimum date.
		/// </summary>
		/// <param name="requestedMaxDate">the date requested by the caller of the method to be used as the maximum; receives the adjusted date on success</param>
		/// <param name="currentMinDate">the minimum against which to compare the adjusted maximum value</param>
		/// <returns>true if a valid maximum date was produced, otherwise false</returns>
		public static bool GetValidMaximumDate(ref DateTime requestedMaxDate, DateTime currentMinDate)
		{
			var successful = false;

			// Only the upper bound is clamped, to the picker's maximum. A request below the
			// picker's minimum fails the comparison below.
			var max = DateTimeEx.Min(DateTimePicker.MaximumDateTime, requestedMaxDate);
			if (AbsoluteDateTimeComparer.Instance.Compare(max, currentMinDate) >= 0)
			{
				requestedMaxDate = max;
				successful = true;
			}
			return successful;
		}


		/// <summary>
		/// Clamps both dates to the picker's limits, then requires min &lt;= max. The ref arguments
		/// are written only on success, and are left untouched on failure.
		/// </summary>
		public static bool GetValidDateRange(ref DateTime requestedMinDate, ref DateTime requestedMaxDate)
		{
			var successful = false;

			// DateTimePicker limits are used for calendars as well.
			var min = DateTimeEx.Max(DateTimePicker.MinimumDateTime, requestedMinDate);
			var max = DateTimeEx.Min(DateTimePicker.MaximumDateTime, requestedMaxDate);
			if (AbsoluteDateTimeComparer.Instance.Compare(min, max) <= 0)
			{
				requestedMinDate = min;
				requestedMaxDate = max;
				successful = true;
			}

			return successful;
		}



		private static bool InternalTrySetDatesRange(DateTime minDate, DateTime maxDate, DateTime currentMaxDate, Action<DateTime> minDateSetter, Action<DateTime> maxDateSetter)
		{
			var successful = false;

			// On success, minDate and maxDate hold the clamped values from here on.
			if (GetValidDateRange(ref minDate, ref maxDate))
			{
				// If the new minimum does not pass the control's current maximum, MinDate is set
				// first. Then MaxDate, which is at least minDate, cannot fall below it.
				if (AbsoluteDateTimeComparer.Instance.Compare(minDate, currentMaxDate) <= 0)
				{
					minDateSetter(minDate);
					maxDateSetter(maxDate);
				}
				else
				{
					// The new minimum lies past the current maximum, so MaxDate is raised first.
					// Setting MinDate first would exceed the old MaxDate and throw. For example,
					// with a current range of Jan to Feb, a new range of Mar to Apr must set
					// MaxDate first.
					maxDateSetter(maxDate);
					minDateSetter(minDate);
				}
				successful = true;
			}

			return successful;
		}

	}
}
