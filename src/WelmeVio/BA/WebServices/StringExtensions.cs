using System;

namespace WelmeVio.BA.WebServices
{
	public static class StringExtensions
	{
		/// <summary>
		/// The text as one field of a list separated by separator: in double quotes (inner quotes
		/// doubled) when it holds the separator, else unchanged.
		/// </summary>
		public static string QuoteIfStringContainsSeparator(this string text, char separator)
		{
			if (text == null || text.IndexOf(separator) < 0)
			{
				return text;
			}
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}
	}
}
