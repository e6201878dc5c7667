using System;

namespace WelmeVio.Data.Legacy.Utils.Dates
{
	/// <summary>
	/// Common utility methods for dates.
	/// </summary>
	/// <stereotype>Utility</stereotype>
	/// <module name="Generic"></module>
	/// <entity name="Date"></entity>
	sealed class Dates
	{
		// -- CONSTANTS  ---------------------------------------------------------

		// All ushort masks are common to all date time formats.
		// Used to pass only the day values to the year masks.
		private const ushort DayMask = 31;
		// Used to pass only the month values to the year masks.
		private const ushort MonthMask = 480;
		// Used to pass only the year values to the year masks.
		private const ushort YearMask = 65024;

		// Used to pass only the seconds values to the hour masks.
		private const ushort SecondsMask = 31;
		// Used to pass only the minutes values to the hour masks.
		private const ushort MinutesMask = 2016;
		// Used to pass only the hour values to the year masks.
		private const ushort HoursMask = 63488;

		/// <summary>Minimum DOS date value: 1-1-1980.</summary>
		public const ushort DosDateMinValue = 33;
		/// <summary>Minimum DOS time value: 0:00:00.</summary>
		public const ushort DosTimeMinValue = 0;


		// -- METHODS  -----------------------------------------------------------

		/// <summary>
		/// Converts a DOS encoded date and time to a <see>DateTime</see> structure.
		/// No range checking is made.
		/// </summary>
		/// <param name="dosDate">DOS encoded date (day, month, year)</param>
		/// <param name="dosTime">DOS encoded time (hour, minute, second)</param>
		/// <returns>a DateTime structure</returns>
		public static DateTime FromDosDateTime(ushort dosDate, ushort dosTime)
		{
			// Retrieve date values.
			int day = dosDate & DayMask;
			// Bits 5-8 hold the month (1-12); bits 9-15 hold years since 1980.
			int month = (dosDate & MonthMask) >> 5;
			int year = ((dosDate & YearMask) >> 9) + 1980;

			// Retrieve time values.
			int hour = (dosTime & HoursMask) >> 11;
			int minutes = (dosTime & MinutesMask) >> 5;
			// DOS stores seconds halved in 5 bits, so only even seconds (0-58) come back.
			int seconds = (dosTime & SecondsMask) * 2;

			// No range check is made, so invalid fields such as a zero day make the DateTime
			// constructor throw.
			return new DateTime(year, month, day, hour, minutes, seconds);
		}

		/// <summary>
		/// Converts a <see>DateTime</see> structure to a DOS encoded date and time.
		/// No range checking is made and dates smaller than the minimum DOS timestamp will
		/// be set to the minimum DOS timestamp: 1-1-1980 0:00:00.
		/// </summary>
		/// <param name="dateTime">date and time to convert</param>
		/// <param name="dosDate">container for the DOS encoded date (day, month, year)</param>
		/// <param name="dosTime">container for the DOS encoded time (hour, minute, second)</param>
		public static void ToDosDateTime(DateTime dateTime, out ushort dosDate, out ushort dosTime)
		{
			// Do not encode dates smaller than 1980. 1st of January is used if so.
			if (dateTime.Year < 1980)
			{
				// The minimum value 33 packs day 1 and month 1 of 1980 (1 | 1 << 5).
				dosDate = DosDateMinValue;
				dosTime = DosTimeMinValue;
				return;
			}

			dosDate = 0;
			dosTime = 0;

			// Add the defaults (base of 1980) and prepare the dates.
			dosDate |= (ushort)((dateTime.Year - 1980) << 9);
			dosDate |= (ushort)(dateTime.Month << 5);
			dosDate |= (ushort)dateTime.Day;

			// Prepare the time.
			dosTime |= (ushort)(dateTime.Hour << 11);
			dosTime |= (ushort)(dateTime.Minute << 5);
			// Odd seconds are rounded down. Example: 13:45:31 gives (13 << 11) | (45 << 5) | 15 =
			// 28079.
			dosTime |= (ushort)(dateTime.Second / 2);
		}

		public static DateTime FromUnixDateTime(uint unixDateTime)
		{
			// 116444736000000000 is the 1970 epoch in 100 ns file-time ticks; seconds are scaled
			// by 10^7 ticks. The result is in local time.
			return DateTime.FromFileTime((unixDateTime * 10000000L) + 116444736000000000L);
		}

		public static uint ToUnixDateTime(DateTime dateTime)
		{
			long time = dateTime.ToFileTime();
			// Times before the Unix epoch give 0.
			if (time < 116444736000000000L)
			{
				return 0;
			}

			time -= 116444736000000000L;
			time /= 10000000L;
			// Only the low 32 bits are kept, so seconds past the uint range wrap around.
			return (uint)(time & 0xFFFFFFFF);
		}
	}
}
