using System.Globalization;

namespace WelmeVio.BA.DateTimeFormats
{
	/// <summary>
	/// The date and time formats the reports and notifications print with, written as
	/// DateTimeFormats.Formats.X: the standard patterns of the current culture.
	/// </summary>
	public static class Formats
	{
		public static string LongDateTime
		{
			get { return CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern; }
		}

		public static string ShortDateTime
		{
			get
			{
				DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
				return info.ShortDatePattern + " " + info.ShortTimePattern;
			}
		}

		public static string LongDateOnly
		{
			get { return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern; }
		}

		public static string ShortDateOnly
		{
			get { return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern; }
		}

		public static string LongTimeOnly
		{
			get { return CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern; }
		}

		public static string ShortTimeOnly
		{
			get { return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern; }
		}
	}
}
