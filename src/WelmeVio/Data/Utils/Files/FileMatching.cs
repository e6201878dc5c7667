using System;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeVio.Data.Utils.Files
{
	/// <summary>
	/// Matches item names against wildcard masks ('*' any run of characters, '?' one character).
	/// </summary>
	internal static class FileMatching
	{
		public static bool MatchName(string name, string mask, bool caseSensitive)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (mask == null)
				throw new ArgumentNullException("mask");

			// "*.*" takes names without an extension too, as on Windows.
			if (mask == "*.*" || mask == "*")
				return true;

			StringBuilder pattern = new StringBuilder("^");
			foreach (char c in mask)
			{
				if (c == '*')
					pattern.Append(".*");
				else if (c == '?')
					pattern.Append('.');
				else
					pattern.Append(Regex.Escape(c.ToString()));
			}
			pattern.Append('$');

			RegexOptions options = RegexOptions.Singleline | RegexOptions.CultureInvariant;
			if (!caseSensitive)
				options |= RegexOptions.IgnoreCase;

			return Regex.IsMatch(name, pattern.ToString(), options);
		}
	}
}
