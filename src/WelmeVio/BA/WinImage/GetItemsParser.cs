/*
 * Extracts volume, application and component entries from wbadmin output by matching localized
 * C-style message patterns. Both methods first call TryToMatchStringsAgainstCopyrightMessage to
 * select the language table in the shared static strings, and they return an empty result if no
 * language file fits. ParseLogForCatalogue builds typed volume records from three volume patterns.
 * ParseLog returns display strings for volumes plus de-duplicated application and component names.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Text.CStyleExpressions;
using WelmeVio.BA.IO;
using WelmeVio.BA.WinImage;
using WelmeVio.Logging;
using WelmeVio.IO;
using WelmeVio.FileCatalogue;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Parses the output of a spawned wbadmin terminal
	/// </summary>
	[Serializable]
	public class GetItemsParser : AbstractParser
	{
	    private List<string[]> VolumeStrings
	    {
            get
            {
                // The list is rebuilt on each read in the order volume, volume2, volume3, so
                // matches of the earlier patterns come first.
                List<string[]> volumeStrings =new List<string[]>{AbstractParser.strings.volume,AbstractParser.strings.volume2,AbstractParser.strings.volume3};
                return volumeStrings;
            }
	    }

		public GetItemsParser(OperatingSystem os) : base(os)
		{
			this.options = CStyleExOptions.FormatMessageStyle;			
		}

		public GetItemsParser(OperatingSystem os, string culture) : base (os, culture)
		{
			this.options = CStyleExOptions.FormatMessageStyle;
		}

        public WinImageBackupVolumes ParseLogForCatalogue(string log)
		{
            WinImageBackupVolumes retval= new WinImageBackupVolumes();
            List<WinImageBackupVolumeInfo> volumes = new List<WinImageBackupVolumeInfo>();
			// A null or empty log returns an empty collection before the language table is
			// touched.
			if (string.IsNullOrEmpty(log))
            {
                return retval;
            }
            
            try
            {
                this.TryToMatchStringsAgainstCopyrightMessage(log);
            }
            catch (MissingWbadminLanguageFileException)
            {
                return retval;
            }

            DriveLetter dl;
            foreach (string[] vs in this.VolumeStrings)
            {
                CStyleMatch[] m = this.Matches(vs, log);
                foreach(CStyleMatch cm in m)
                {
                    try
                    {
                        // The first character of parameter 1 is taken as the drive letter; a
                        // character that DriveLetter rejects gives DriveLetter.None.
                        dl = new DriveLetter(cm.Parameters[1][0]);
                    }
                    catch(System.ArgumentException)
                    {
                        dl = DriveLetter.None;
                    }
                    System.Guid id = System.Guid.Empty;
                    // If parameter 0 cannot be parsed, a warning is logged and the volume is still
                    // kept with Guid.Empty.
                    if (!System.Guid.TryParse(cm.Parameters[0], out id))
                    {
                        EventLog.LogError(ErrorLevel.Warning, "GetItemsParser", "", string.Format("Error retrieving volume guid of {0} - {1} from {2}", dl.Drive, cm.Parameters[2], cm.Parameters[0]));
                    }
                    WinImageBackupVolumeInfo v = new WinImageBackupVolumeInfo(id, cm.Parameters[2], dl);
                    // Duplicates, as judged by WinImageBackupVolumeInfo's equality, are skipped,
                    // so a volume matched by two patterns appears once.
                    if (!volumes.Contains(v))
                    {
                        volumes.Add(v);
                    }
                }
            }
            if (volumes.Count == 0)
            {
                // When nothing matched, the whole raw log is written to the alternate log.
                EventLog.AlternateLog("GetItemsParser", log);
            }
            return new WinImageBackupVolumes(volumes);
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
                System.Collections.ArrayList retval = new System.Collections.ArrayList();

                Console.Out.WriteLine(log);

                // parse the wbadmin command line output for the returned values
                foreach (string[] vs in this.VolumeStrings)
                {
                    CStyleMatch[] m = this.Matches(vs, log);
                    foreach(CStyleMatch cm in m)
                    {
                        // Volume entries are not de-duplicated; parameters "A" and "B" give "A
                        // (B)".
                        retval.Add(String.Format("{0} ({1})", cm.Parameters[1], cm.Parameters[2]));
                    }
                }

                // application
                CStyleMatch[] matches = this.Matches(AbstractParser.strings.application, log);
                foreach (CStyleMatch m in matches)
                {
                    string match = m.Parameters[0].Trim();
                    // Application and component names are trimmed before the duplicate check, so "
                    // X" and "X" count once. A name equal to an earlier entry is also dropped.
                    if (!retval.Contains(match))
                    {
                        retval.Add(match);
                    }
                }

                // component
                matches = this.Matches(AbstractParser.strings.component, log);
                foreach (CStyleMatch m in matches)
                {
                    string match = m.Parameters[0].Trim();
                    if (!retval.Contains(match))
                    {
                        retval.Add(match);
                    }
                }

				return (string[])retval.ToArray(typeof(string));
			}
			
			return new string[0];
		}
	}
}
