/*
 * Returns localized full or abbreviated month names from the current culture, either by zero-based
 * index or as a whole-year array. Long and Short each subtract an optional offset from the number,
 * match the result to one of twelve names cached at type initialization, and reject anything
 * outside 0–11. Unlike the weekday lookup, month numbers here never wrap around.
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
	public class MonthsOfYear
	{
		/// <summary>
		/// Long and Short keep separate caches, and each fills its own during its own type
		/// initialization.
		/// </summary>
		[Serializable()]
		public class Long
		{
			/// <summary>
			/// baseOffset: the offset of the starting month (e.g 1 if starting at Jan)
			///		Useful when working with relative months (e.g. months in quarter order '1,2,3'
			///		don't necessarily map correctly to their corresponding months)
			/// </summary>
			public static string Get(int monthNum, int baseOffset)
			{
				monthNum -= baseOffset;
				// There is no modulo here, so only 0–11 are accepted after subtraction: Get(1, 1)
				// gives January and Get(12, 1) gives December, but Get(12) throws
				// ArgumentException.
				switch (monthNum)
				{
					case 0:		return January;
					case 1:		return February;
					case 2:		return March;
					case 3:		return April;
					case 4:		return May;
					case 5:		return June;
					case 6:		return July;
					case 7:		return August;
					case 8:		return September;
					case 9:		return October;
					case 10:	return November;
					case 11:	return December;
					default:	throw new ArgumentException();
				}
			}
			/// <summary>
			/// The number is treated as zero-based, so 0 is January and 11 is December.
			/// </summary>
			public static string Get(int monthNum)
			{
				return Get(monthNum, 0);
			}
			/// <summary>
			/// The enum's integer value is used directly as the zero-based index, so only members
			/// numbered 0 through 11 resolve.
			/// </summary>
			public static string Get(MonthOfYear month)
			{
				return Get((int)month, 0);
			}
			/// <summary>
			/// Builds a new twelve-element array on each call, with January at index 0, so callers
			/// can change it without touching the cached names.
			/// </summary>
			public static string[] Names()
			{
				string[] monthNames = new string[12];
				for (int i = 0; i < 12; ++i)
				{
					monthNames[i] = Get(i);
				}
				return monthNames;
			}

			/// <summary>
			/// The culture API numbers months from 1 while Get counts from 0. Each field is read
			/// once during type initialization and does not follow later culture changes.
			/// </summary>
			public static string January = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(1);
			public static string February = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(2);
			public static string March = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(3);
			public static string April = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(4);
			public static string May = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(5);
			public static string June = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(6);
			public static string July = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(7);
			public static string August = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(8);
			public static string September = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(9);
			public static string October = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(10);
			public static string November = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(11);
			public static string December = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(12);
		}
		[Serializable()]
		public class Short
		{
			/// <summary>
			/// baseOffset: the offset of the starting month (e.g 1 if starting at Jan)
			///		Useful when working with relative months (e.g. months in quarter order '1,2,3'
			///		don't necessarily map correctly to their corresponding months)
			/// </summary>
			public static string Get(int monthNum, int baseOffset)
			{
				monthNum -= baseOffset;
				// The range rule matches the full-name lookup: after the offset is subtracted,
				// only 0–11 map to a name.
				switch (monthNum)
				{
					case 0:		return January;
					case 1:		return February;
					case 2:		return March;
					case 3:		return April;
					case 4:		return May;
					case 5:		return June;
					case 6:		return July;
					case 7:		return August;
					case 8:		return September;
					case 9:		return October;
					case 10:	return November;
					case 11:	return December;
					default:	throw new ArgumentException();
				}
			}
			public static string Get(int monthNum)
			{
				return Get(monthNum, 0);
			}
			public static string Get(MonthOfYear month)
			{
				return Get((int)month, 0);
			}
			/// <summary>
			/// Returns a fresh array on each call, built from the abbreviated names.
			/// </summary>
			public static string[] Names()
			{
				string[] monthNames = new string[12];
				for (int i = 0; i < 12; ++i)
				{
					monthNames[i] = Get(i);
				}
				return monthNames;
			}

			/// <summary>
			/// Uses the same one-based culture API in its abbreviated form, cached during this
			/// class's own type initialization.
			/// </summary>
			public static string January = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(1);
			public static string February = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(2);
			public static string March = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(3);
			public static string April = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(4);
			public static string May = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(5);
			public static string June = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(6);
			public static string July = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(7);
			public static string August = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(8);
			public static string September = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(9);
			public static string October = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(10);
			public static string November = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(11);
			public static string December = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(12);
		}
	}
}
