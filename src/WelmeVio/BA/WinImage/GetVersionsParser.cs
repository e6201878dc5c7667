using System;

using WelmeVio.Text.CStyleExpressions;

namespace WelmeVio.BA.WinImage
{
	[Serializable]
	public class GetVersionsParser : AbstractParser
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="os"></param>
		public GetVersionsParser(OperatingSystem os) : base(os)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="os"></param>
		/// <param name="culture"></param>
		public GetVersionsParser(OperatingSystem os, string culture) : base(os, culture)
		{
		}

		/// <summary>
		/// Return the available backup versions
		/// </summary>
		/// <param name="log"></param>
		/// <returns></returns>
		public BackupVersion[] ParseLog(string log)
		{			
			CStyleMatch m = null;
			
			// try to match the english copyright message to determine an appropriate match for 
			// the current wbadmin culture
			try
            {
                this.TryToMatchStringsAgainstCopyrightMessage(log);
            }
            catch (MissingWbadminLanguageFileException)
            {
                return new BackupVersion[0];
            }

			if (GetVersionsParser.strings != null)
			{
			        Console.Out.WriteLine(log);
			        CStyleMatch[] matches = this.Matches(GetVersionsParser.strings.versions, log);
			        System.Collections.Generic.List<BackupVersion> versions = new System.Collections.Generic.List<BackupVersion>();
			        BackupVersion ver;
			        for (int i = 0; i < matches.Length; i++)
			        {
				m = matches[i];
				
				// Four parameters use the short constructor. Exactly five add the fifth parameter
				// with Guid.Empty, and six or more parse the sixth as a GUID.
				if (m.Parameters.Length < 5)
				{
					ver = new BackupVersion(m.Parameters[0], m.Parameters[1], m.Parameters[2], m.Parameters[3]);
				}
				else if (m.Parameters.Length < 6)
				{					
					ver = new BackupVersion(m.Parameters[0], m.Parameters[1], m.Parameters[2], m.Parameters[3], m.Parameters[4], Guid.Empty);
				}
				else
				{
				    System.Guid target;
				    try
				    {
				        target = new Guid(m.Parameters[5]);
				    }
				    catch
				    {
				    	// A sixth parameter that is not a valid GUID gives Guid.Empty instead of
				    	// an exception.
				    	target = Guid.Empty;
				    }
					ver = new BackupVersion(m.Parameters[0], m.Parameters[1], m.Parameters[2], m.Parameters[3], m.Parameters[4], target);
				}

				// Uses BackupVersion's own equality and keeps versions in the order they first
				// appear.
				if (!versions.Contains(ver))
				{
					versions.Add(ver);
				}
			        }

			        return versions.ToArray();
			}

			return new BackupVersion[0];
		}
	}
}
