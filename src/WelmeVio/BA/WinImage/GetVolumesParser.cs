/*
 * Reads the list of volumes that wbadmin says it would back up, taken from the first match of the
 * thisWouldBackup pattern and returned as trimmed strings.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Policy;

using WelmeVio.Text.CStyleExpressions;
using WelmeVio.BA.IO;
using WelmeVio.IO;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Parses the output of a spawned wbadmin terminal
	/// </summary>
	[Serializable]
	public class GetVolumesParser : AbstractParser
	{
		public GetVolumesParser(OperatingSystem os) : base(os)
		{
		}

		public GetVolumesParser(OperatingSystem os, string culture) : this(os, culture, null)
		{
		}

        public GetVolumesParser(OperatingSystem os, string culture, System.Text.Encoding dosEncoding) : base (os, culture, dosEncoding)
		{
		}

		public string[] ParseLog(string log)
		{
			try
            {
                this.TryToMatchStringsAgainstCopyrightMessage(log);
            }
            catch (MissingWbadminLanguageFileException)
            {
                return new string[0];
            }

			if (AbstractParser.strings != null)
			{
                // This rewrites the first pattern in the shared static table, so the change lasts
                // for every later use. After the first call there is no %2 left to replace.
                GetVolumesParser.strings.thisWouldBackup[0] = GetVolumesParser.strings.thisWouldBackup[0].Replace("%2", "*");
				CStyleMatch[] matches = this.Matches(AbstractParser.strings.thisWouldBackup, log);
				if (matches.Length != 0)
				{
				    // Splits on commas that are not followed by a closing parenthesis before any (
				    // or comma. So "C:, D: (Data, 1), E:" gives "C:", "D: (Data, 1)" and "E:"
				    // after trimming.
				    string[] retval = Regex.Split(matches[0].Parameters[0], @",(?![^(,]*\))");
				    string[] ret = new string[retval.Length];
                    for(int r = 0; r<retval.Length;r++)
                    {
				        ret[r] = retval[r].Trim();
                    }
				    return ret;
				}
			}
			
			return new string[0];
		}
	}
}
