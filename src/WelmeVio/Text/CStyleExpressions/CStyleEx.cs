using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeVio.Text.CStyleExpressions
{
	/// <summary>
	/// A pattern written like a C format string: literal text with %d (a whole number), %u, %i,
	/// %x (hex digits), %f (a decimal number), %c (one character), %s (any text) and %% (a percent
	/// sign). With FormatMessageStyle, %1, %2... stand for any text too. Each placeholder's text
	/// is a parameter of the match.
	/// </summary>
	[Serializable()]
	public class CStyleEx
	{
		private readonly string pattern;
		private readonly Regex regex;

		public CStyleEx(string pattern) : this(pattern, CStyleExOptions.None)
		{
		}

		public CStyleEx(string pattern, CStyleExOptions options)
		{
			this.pattern = pattern;
			RegexOptions regexOptions = RegexOptions.CultureInvariant;
			if ((options & CStyleExOptions.IgnoreCase) != 0)
				regexOptions |= RegexOptions.IgnoreCase;
			if ((options & CStyleExOptions.StringCanIncludeNewlines) != 0)
				regexOptions |= RegexOptions.Singleline;
			this.regex = new Regex(ToRegex(pattern, (options & CStyleExOptions.FormatMessageStyle) != 0), regexOptions);
		}

		private static string ToRegex(string pattern, bool formatMessageStyle)
		{
			StringBuilder result = new StringBuilder();
			StringBuilder literal = new StringBuilder();
			int i = 0;
			while (i < pattern.Length)
			{
				char c = pattern[i];
				if (c != '%' || i + 1 >= pattern.Length)
				{
					literal.Append(c);
					i++;
					continue;
				}
				char next = pattern[i + 1];
				string group = null;
				int length = 2;
				switch (next)
				{
					case '%': literal.Append('%'); i += 2; continue;
					case 'd':
					case 'i': group = @"([-+]?\d+)"; break;
					case 'u': group = @"(\d+)"; break;
					case 'x': group = @"([0-9a-fA-F]+)"; break;
					case 'f': group = @"([-+]?\d+(?:\.\d+)?)"; break;
					case 'c': group = @"(.)"; break;
					case 's': group = "(.+?)"; break;
					default:
						if (formatMessageStyle && char.IsDigit(next))
						{
							while (i + length < pattern.Length && char.IsDigit(pattern[i + length]))
								length++;
							group = "(.+?)";
						}
						break;
				}
				if (group == null)
				{
					literal.Append(c);
					i++;
					continue;
				}
				result.Append(Regex.Escape(literal.ToString()));
				literal.Length = 0;
				// Text at the very end of the pattern takes the rest of what it can.
				if (group == "(.+?)" && i + length >= pattern.Length)
					group = "(.+)";
				result.Append(group);
				i += length;
			}
			result.Append(Regex.Escape(literal.ToString()));
			return result.ToString();
		}

		/// <summary>
		/// The first place the pattern matches in text, or null.
		/// </summary>
		public CStyleMatch Match(string text)
		{
			Match m = regex.Match(text);
			return m.Success ? ToMatch(m) : null;
		}

		/// <summary>
		/// Every place the pattern matches in text, in order; empty when it matches nowhere.
		/// </summary>
		public CStyleMatch[] Matches(string text)
		{
			List<CStyleMatch> matches = new List<CStyleMatch>();
			foreach (Match m in regex.Matches(text))
				matches.Add(ToMatch(m));
			return matches.ToArray();
		}

		private CStyleMatch ToMatch(Match m)
		{
			string[] parameters = new string[m.Groups.Count - 1];
			for (int g = 1; g < m.Groups.Count; g++)
				parameters[g - 1] = m.Groups[g].Value;
			return new CStyleMatch(m.Value, pattern, m.Index, parameters);
		}

		public override string ToString()
		{
			return pattern;
		}
	}
}
