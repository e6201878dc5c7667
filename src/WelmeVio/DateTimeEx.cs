using System;
using System.Globalization;

namespace WelmeVio
{
	/// <summary>
	/// The clock the program reads, and date arithmetic that stops at the ends of the DateTime
	/// range instead of throwing.
	/// </summary>
	public static class DateTimeEx
	{
		/// <summary>The start of Unix time (1970-01-01 UTC).</summary>
		public static readonly DateTime MIN_UNIX_TIME_UTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>The earliest time a Windows file time holds (1601-01-01 UTC, file time 0).</summary>
		public static readonly DateTime UtcMinFileTime = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime Now
		{
			get { return DateTime.Now; }
		}

		public static DateTime UtcNow
		{
			get { return DateTime.UtcNow; }
		}

		public static DateTime Today
		{
			get { return Now.Date; }
		}

		/// <summary>dateTime + span, or DateTime.MinValue / MaxValue where that leaves the range.</summary>
		public static DateTime SafeAdd(DateTime dateTime, TimeSpan span)
		{
			if (span.Ticks > 0 && DateTime.MaxValue.Ticks - dateTime.Ticks < span.Ticks)
				return DateTime.MaxValue;
			if (span.Ticks < 0 && dateTime.Ticks - DateTime.MinValue.Ticks < -span.Ticks)
				return DateTime.MinValue;
			return dateTime.Add(span);
		}

		public static DateTime SafeAddToNow(TimeSpan span)
		{
			return SafeAdd(Now, span);
		}

		public static DateTime SafeSubtractFromNow(TimeSpan span)
		{
			return span == TimeSpan.MinValue ? DateTime.MaxValue : SafeAdd(Now, span.Negate());
		}

		/// <summary>later - earlier; both are DateTimes, so the difference always fits a TimeSpan.</summary>
		public static TimeSpan SafeSubtract(DateTime later, DateTime earlier)
		{
			return new TimeSpan(later.Ticks - earlier.Ticks);
		}

		public static DateTime Max(DateTime first, DateTime second)
		{
			return first >= second ? first : second;
		}

		/// <summary>The latest of the times; DateTime.MinValue when there are none.</summary>
		public static DateTime Max(System.Collections.Generic.IEnumerable<DateTime> dateTimes)
		{
			DateTime max = DateTime.MinValue;
			foreach (DateTime dateTime in dateTimes)
			{
				max = Max(max, dateTime);
			}
			return max;
		}

		public static DateTime Min(DateTime first, DateTime second)
		{
			return first <= second ? first : second;
		}

		/// <summary>The day, at the same time of day, that starts the week holding dateTime (the culture's first day of week).</summary>
		public static DateTime GetFirstDayOfWeek(DateTime dateTime)
		{
			int daysIntoWeek = (7 + (int)dateTime.DayOfWeek - (int)DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) % 7;
			return dateTime.AddDays(-daysIntoWeek);
		}

		/// <summary>
		/// The date at the given time of day. A local time the clock skips (daylight saving) is
		/// refused (Strict), kept (Relaxed) or moved on to the first valid minute after it.
		/// </summary>
		public static DateTime SafeSetTime(DateTime date, TimeSpan time, TimeSetHandling handling)
		{
			DateTime result = date.Date.Add(time);
			if (handling == TimeSetHandling.Relaxed_UniversalTime || !TimeZoneInfo.Local.IsInvalidTime(result))
				return result;
			if (handling == TimeSetHandling.Strict_MustBeValidLocalTime)
				throw new ArgumentOutOfRangeException("time", "The local time " + result + " does not exist.");
			while (TimeZoneInfo.Local.IsInvalidTime(result))
				result = result.AddMinutes(1);
			return result;
		}

		/// <summary>The ISO 8601 week of the year (weeks start on Monday; week 1 holds the first Thursday).</summary>
		public static int GetIso8601WeekOfYear(DateTime dateTime)
		{
			DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(dateTime);
			if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
				dateTime = dateTime.AddDays(3);
			return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>Which of its kind the day is in its month: days 1-7 give 1, 8-14 give 2 and so on.</summary>
		public static int GetWeekOfMonth(DateTime dateTime)
		{
			return (dateTime.Day - 1) / 7 + 1;
		}

		/// <summary>Today if it is a Monday, else the Monday before.</summary>
		public static DateTime GetMostRecentMonday()
		{
			DateTime today = Today;
			return today.AddDays(-((7 + (int)today.DayOfWeek - (int)DayOfWeek.Monday) % 7));
		}

		/// <summary>
		/// The local time zone's offset from UTC at this moment, in hours ("2", "-5", "5.5").
		/// </summary>
		public static string GetLocalZoneHoursModifier()
		{
			return TimeZoneInfo.Local.GetUtcOffset(Now).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>The time in UTC as "yyyy-MM-dd HH:mm:ssZ".</summary>
		public static string ToUniversalString(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture);
		}

		/// <summary>The time in UTC as ISO 8601, e.g. "2024-01-05T14:30:00.000Z".</summary>
		public static string ToISO8601UtcString(DateTime dateTime)
		{
			return dateTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
		}
	}
}
