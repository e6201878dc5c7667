namespace WelmeVio.Data.Utils.Strings
{
	/// <summary>
	/// String helpers of the library.
	/// </summary>
	internal static class StringCheck
	{
		/// <summary>
		/// Gives an empty string for null.
		/// </summary>
		public static string ReplaceNull(string value)
		{
			return value ?? string.Empty;
		}
	}
}
