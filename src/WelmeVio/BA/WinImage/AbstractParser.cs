using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Text.CStyleExpressions;

namespace WelmeVio.BA.WinImage
{
	public abstract class AbstractParser
	{
		
		/// <summary>
		/// Per-instance CStyleEx options used by every matching helper below, so changing them
		/// affects all later matches of this parser.
		/// </summary>
		protected CStyleExOptions options = CStyleExOptions.FormatMessageStyle |
		                                    CStyleExOptions.IgnoreCase;

		
		[NonSetting]
		protected static WbadminStrings strings;
		
		[NonSetting]
		protected static OperatingSystem os;

		
		[NonSetting]
		protected static Hashtable stringsInAllCultures;

		private Encoding dosEncoding;

		public AbstractParser(OperatingSystem os) : this(os, null)
		{

		}

		public AbstractParser(OperatingSystem os, string culture) : this(os, culture, null)
		{

		}

		/// <summary>
		/// Autodetect is resolved here into the shared os. A given culture loads its strings at
		/// once, and a failed load sets strings to null so detection can run later. A null culture
		/// leaves strings as an earlier instance or detection left them.
		/// </summary>
		public AbstractParser(OperatingSystem newos, string culture, Encoding dosEncoding)
		{
			if (newos == OperatingSystem.Autodetect)
			{
				os = WbadminStrings.AutodetectOS();
			}
			else
			{
				os = newos;
			}

			this.dosEncoding = dosEncoding;
			if (culture != null)
			{
				try
				{
					strings = WbadminStrings.Get(os, culture, DosEncoding);
				}
				catch
				{
					strings = null;
				}
			}
		}

		public Encoding DosEncoding
		{
			get { return dosEncoding ?? EncodingEx.GetDosEncoding(); }
			set { dosEncoding = value; }
		}

		/// <summary>
		/// Loads the table at most once, and it stays cached until a successful detection clears
		/// it.
		/// </summary>
		protected static void LoadStringsForAllCultures()
		{
			if (stringsInAllCultures == null)
			{
				Hashtable results = new Hashtable();
				foreach (string culture in WbadminStrings.GetCulturesForOs(os))
				{
					results[culture] = WbadminStrings.Get(os, culture, null);
				}
				stringsInAllCultures = results;
			}
		}

		protected bool TryToMatchStringsAgainstCopyrightMessage(string log)
		{
			if (strings != null)
			{
				return true;
			}

			LoadStringsForAllCultures();
			var cultures = new ArrayList();
			cultures.Add("en-US");
			cultures.AddRange(stringsInAllCultures.Keys);
			foreach (string lang in cultures)
			{
				WbadminStrings strings = (WbadminStrings)stringsInAllCultures[lang];
				if (strings != null)
				{
					if (MatchOnlyTheFirstLine(strings.copyright, log) != null)
					{
						System.Console.Out.WriteLine("Found matching language: " + lang + "\n\n");
						WelmeVio.Logging.EventLog.LogEvent(
							WelmeVio.Logging.EventLevel.Info,
							"WindowsImageBackup",
							"Language detected as " + lang + " (" + os + ")");
						AbstractParser.strings = strings;
						AbstractParser.stringsInAllCultures = null;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// For the escaped text \r\nA\r\nB\r\n, the \r escapes are dropped, \n escapes become real
		/// newlines, leading and trailing ones are trimmed, and the rest return to \n escapes,
		/// giving A\nB.
		/// </summary>
		protected string TrimPattern(string pattern)
		{
			pattern = pattern.Replace("\\r", "").Replace("\\n", "\n");
			pattern = pattern.Trim('\n');
			pattern = pattern.Replace("\n", "\\n");
			return pattern;
		}

		protected CStyleMatch Match(string pattern, string log)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return null;
			}
			// Carriage returns are stripped from the log so patterns whose breaks were reduced to
			// \n still match CRLF output.
			return new CStyleEx(TrimPattern(pattern), options).Match(log.Replace("\r", ""));
		}

		protected CStyleMatch[] Matches(string pattern, string log)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return new CStyleMatch[0];
			}
			return new CStyleEx(TrimPattern(pattern), options).Matches(log.Replace("\r", ""));
		}

		protected CStyleMatch MatchOnlyTheFirstLine(string[] patterns, string log)
		{
			// Non-breaking spaces become plain spaces in both the log and the pattern, so
			// localized text that uses them still matches.
			string normalizedLog = log.Replace('\u00A0', ' ');
			foreach (string pattern in patterns)
			{
				if (!string.IsNullOrEmpty(pattern))
				{
					string firstLinePattern = pattern.Split(new[] { "\\r\\n", "\\r", "\\n" }, StringSplitOptions.None).First().Replace('\u00A0', ' ');
					CStyleMatch cStyleMatch = Match(firstLinePattern, normalizedLog);
					if (cStyleMatch != null)
					{
						return cStyleMatch;
					}
				}
			}
			return null;
		}

		protected CStyleMatch Match(string[] patterns, string log)
		{
			foreach (string pattern in patterns)
			{
				if (!string.IsNullOrEmpty(pattern))
				{
					CStyleMatch cStyleMatch = new CStyleEx(TrimPattern(pattern), options).Match(log.Replace("\r", ""));
					if (cStyleMatch != null)
					{
						return cStyleMatch;
					}
				}
			}
			return null;
		}

		protected CStyleMatch[] Matches(string[] patterns, string log)
		{
			var matches = new List<CStyleMatch>();
			foreach (string pattern in patterns)
			{
				matches.AddRange(Matches(pattern, log));
			}
			return matches.ToArray();
		}
	}
}
