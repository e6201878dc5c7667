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
