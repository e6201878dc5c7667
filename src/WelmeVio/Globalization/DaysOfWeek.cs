/*
 * Converts between weekday positions counted from the current culture's first day of the week
 * ("system" numbers) and Sunday-based numbers, and returns localized full or abbreviated day names
 * for either. The nested Long and Short classes work the same way: shift the number by an offset,
 * wrap it into 0–6, and match it to a name cached from the current culture.
 */
using System;
using System.Globalization;


namespace WelmeVio.Globalization
{
	/// <summary>
	/// 
	/// These classes are not enums in order
	/// to facilitate iteration.
	/// 
	/// </summary>
	[Serializable()]
	public class DaysOfWeek
	{
		/// <summary>
		/// Sunday's position in a week that starts on the culture's first day: a Monday-first
		/// culture gives (7 - 1) % 7 = 6, and a Sunday-first culture gives 0. It is read from the
		/// current culture on every access.
		/// </summary>
		private static int SundaySystemDayNum
		{
			get
			{
				return (7 - (int)DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) % 7;
			}
		}

		/// <summary>
		/// Adding 7 before the modulo keeps the result non-negative. In a Monday-first culture,
		/// system 0 (Monday) gives (7 + 0 - 6) % 7 = 1.
		/// </summary>
		public static int GetCortexDayNumForSystemDayNum(int systemDayNum)
		{
			return (7 + systemDayNum - SundaySystemDayNum) % 7;
		}

		/// <summary>
		/// Reverses the conversion above, so in a Monday-first culture Sunday-based 0 becomes 6.
		/// </summary>
		public static int GetSystemDayNumForCortexDayNum(int cortexDayNum)
		{
			return (cortexDayNum + SundaySystemDayNum) % 7;
		}

		[Serializable()]
		public class Long
		{
			private static string Get(int dayNum, int baseOffset)
			{
				dayNum -= baseOffset;
				// Inputs from -7 upward wrap into 0–6 (8 gives Monday), but anything below -7
				// stays negative under the C# remainder and reaches the exception.
				switch ((dayNum + 7) % 7)
				{
					case 0: return Sunday;
					case 1: return Monday;
					case 2: return Tuesday;
					case 3: return Wednesday;
					case 4: return Thursday;
					case 5: return Friday;
					case 6: return Saturday;
					default: throw new ArgumentException();
				}
			}
			public static string GetForSystemDayNum(int dayNum)
			{
				// Subtracting Sunday's system position turns a system number into a Sunday-based
				// one, so in a Monday-first culture 6 returns Sunday.
				return Get(dayNum, DaysOfWeek.SundaySystemDayNum);
			}
			public static string Get(int dayNum)
			{
				return Get(dayNum, 0);
			}
			public static string Get(System.DayOfWeek day)
			{
				return Get((int)day);
			}

			/// <summary>
			/// Each name is read once during type initialization, so later changes to the thread's
			/// culture do not alter these names.
			/// </summary>
			public static string Sunday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Sunday);
			public static string Monday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Monday);
			public static string Tuesday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Tuesday);
			public static string Wednesday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Wednesday);
			public static string Thursday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Thursday);
			public static string Friday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Friday);
			public static string Saturday = DateTimeFormatInfo.CurrentInfo.GetDayName(System.DayOfWeek.Saturday);
		}
		[Serializable()]
		public class Short
		{
			private static string Get(int dayNum, int baseOffset)
			{
				dayNum -= baseOffset;
				switch ((dayNum + 7) % 7)
				{
					case 0: return Sunday;
					case 1: return Monday;
					case 2: return Tuesday;
					case 3: return Wednesday;
					case 4: return Thursday;
					case 5: return Friday;
					case 6: return Saturday;
					default: throw new ArgumentException();
				}
			}
			public static string GetForSystemDayNum(int dayNum)
			{
				return Get(dayNum, DaysOfWeek.SundaySystemDayNum);
			}
			public static string Get(int dayNum)
			{
				return Get(dayNum, 0);
			}
			public static string Get(System.DayOfWeek day)
			{
				return Get((int)day);
			}

			public static string Sunday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Sunday);
			public static string Monday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Monday);
			public static string Tuesday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Tuesday);
			public static string Wednesday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Wednesday);
			public static string Thursday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Thursday);
			public static string Friday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Friday);
			public static string Saturday = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(System.DayOfWeek.Saturday);
		}
	}
}
