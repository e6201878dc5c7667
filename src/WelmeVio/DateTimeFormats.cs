using System;
using WelmeVio.Globalization;

namespace WelmeVio
{
	/// <summary>
	/// The format strings the program shows dates and times with (DateTime.ToString formats,
	/// standard ones by default so they follow the current culture); a translation may replace
	/// them.
	/// </summary>
	[Serializable]
	public class DateTimeFormats
	{
		[LocalizedSetting]
		static string shortDateOnly = "d";

		[LocalizedSetting]
		static string longDateOnly = "D";

		[LocalizedSetting]
		static string shortTimeOnly = "t";

		[LocalizedSetting]
		static string longTimeOnly = "T";

		[LocalizedSetting]
		static string shortDateTime = "g";

		[LocalizedSetting]
		static string longDateTime = "F";

		static readonly DateTimeFormats formats = new DateTimeFormats();

		/// <summary>
		/// The formats in use.
		/// </summary>
		public static DateTimeFormats Formats { get { return formats; } }

		public string ShortDateOnly { get { return shortDateOnly; } }

		public string LongDateOnly { get { return longDateOnly; } }

		public string ShortTimeOnly { get { return shortTimeOnly; } }

		public string LongTimeOnly { get { return longTimeOnly; } }

		public string ShortDateTime { get { return shortDateTime; } }

		public string LongDateTime { get { return longDateTime; } }
	}
}
