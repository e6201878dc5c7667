namespace WelmeVio.Data.Utils
{
	/// <summary>
	/// Number conversions of the archive headers.
	/// </summary>
	internal static class Convert
	{
		/// <summary>
		/// The value written in octal digits, as tar headers keep their numbers.
		/// </summary>
		public static string ToOctal(long value)
		{
			return System.Convert.ToString(value, 8);
		}
	}
}
