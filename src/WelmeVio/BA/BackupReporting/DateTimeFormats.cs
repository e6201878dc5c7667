namespace WelmeVio.BA.DateTimeFormats
{
	/// <summary>
	/// The date and time formats the reports and notifications print with, written as
	/// DateTimeFormats.Formats.X (or Formats.X under this namespace's using): those of
	/// WelmeVio.DateTimeFormats, which a translation may replace.
	/// </summary>
	public static class Formats
	{
		public static string LongDateTime { get { return WelmeVio.DateTimeFormats.Formats.LongDateTime; } }

		public static string ShortDateTime { get { return WelmeVio.DateTimeFormats.Formats.ShortDateTime; } }

		public static string LongDateOnly { get { return WelmeVio.DateTimeFormats.Formats.LongDateOnly; } }

		public static string ShortDateOnly { get { return WelmeVio.DateTimeFormats.Formats.ShortDateOnly; } }

		public static string LongTimeOnly { get { return WelmeVio.DateTimeFormats.Formats.LongTimeOnly; } }

		public static string ShortTimeOnly { get { return WelmeVio.DateTimeFormats.Formats.ShortTimeOnly; } }
	}
}
