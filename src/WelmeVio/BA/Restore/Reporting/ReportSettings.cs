using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.Restore.Reporting
{
    /// <summary>
    /// The report of one restore: what was restored from which backup, when, the entries the
    /// restore reported (grouped into sections by category) and the files restored or failed.
    /// SaveSettings keeps it under the restore reports folder by its key.
    /// </summary>
    [Serializable]
    public class ReportSettings
    {
        [LocalizedSetting]
        static string lsJob = "Job";
        [LocalizedSetting]
        static string lsComputer = "Computer";
        [LocalizedSetting]
        static string lsBackupDate = "Backup date";
        [LocalizedSetting]
        static string lsStarted = "Started";
        [LocalizedSetting]
        static string lsFinished = "Finished";
        [LocalizedSetting]
        static string lsFilesRestored = "Files restored";
        [LocalizedSetting]
        static string lsFilesFailed = "Files failed";
        [LocalizedSetting]
        static string lsResult = "Result";

        const string ReportExtension = ".restorereport";

        static ReportSettings()
        {
            LocalizedSettings.Load(typeof(ReportSettings));
        }

        readonly List<ReportEventArgs> reportArgs = new List<ReportEventArgs>();
        [NonSerialized]
        List<SectionSettings> sections = new List<SectionSettings>();
        Result result = new Result();

        public ReportSettings()
        {
            Key = PeekNextKey();
        }

        #region Properties
        public string Key { get; private set; }
        public string JobName { get; set; }
        public string ComputerName { get; set; }
        public DateTime BackupDateTime { get; set; }
        public DestinationType BackupDestination { get; set; }
        public string BackupDestinationDescription { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string Version { get; set; }
        public string ExecutionKey { get; set; }
        public SelectionsCollection BackupSelections { get; set; }

        /// <summary>
        /// The file listing the restored files.
        /// </summary>
        public string FileList { get; set; }

        public int FilesRestoredCount { get; private set; }
        public int FilesFailedCount { get; private set; }
        /// <summary>
        /// The bytes of the files restored (the web API's restore report reads it by this name).
        /// </summary>
        public ulong TotalRestoreSize { get; private set; }

        /// <summary>
        /// The worst result of all the entries.
        /// </summary>
        public Result Result { get { return result; } }

        /// <summary>
        /// The entries by category, as Load grouped them.
        /// </summary>
        public IList<SectionSettings> Sections
        {
            get
            {
                if (sections == null)
                    Load();
                return sections;
            }
        }
        #endregion

        #region Adding
        public void AddReportArg(ReportEventArgs args)
        {
            reportArgs.Add(args);
            result += args.Result;
        }

        public void AddRestoredFile(Path path, ulong size)
        {
            FilesRestoredCount++;
            TotalRestoreSize += size;
        }

        public void AddFailedFile()
        {
            FilesFailedCount++;
        }
        #endregion

        /// <summary>
        /// Groups the entries into one section per category, in the order the categories came.
        /// </summary>
        public void Load()
        {
            sections = new List<SectionSettings>();
            foreach (var args in reportArgs)
            {
                foreach (string category in args.Categories)
                {
                    var section = sections.FirstOrDefault(s => s.Category == category);
                    if (section == null)
                    {
                        section = new SectionSettings(category);
                        sections.Add(section);
                    }
                    section.AddArgs(args);
                }
            }
        }

        #region Storing
        static string ReportsDirectory
        {
            get { return BasicPreferences.GetInstance().RestoreReportsPath; }
        }

        /// <summary>
        /// The key the next report saved gets: one more than the highest saved.
        /// </summary>
        public static string PeekNextKey()
        {
            int highest = 0;
            if (Directory.Exists(ReportsDirectory))
            {
                foreach (var file in Directory.GetFiles(ReportsDirectory, "*" + ReportExtension))
                {
                    int number;
                    if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(file), out number) && number > highest)
                        highest = number;
                }
            }
            return (highest + 1).ToString();
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(ReportsDirectory);
            using (var stream = File.Create(System.IO.Path.Combine(ReportsDirectory, Key + ReportExtension)))
                new BinaryFormatter().Serialize(stream, this);
        }

        #endregion

        /// <summary>
        /// The report as a page: the summary lines, then each section's entries.
        /// </summary>
        public string ToSummaryReportHTML()
        {
            var html = new StringBuilder();
            html.Append("<html><body><table>");
            Action<string, string> row = (name, value) => html.AppendFormat("<tr><td>{0}</td><td>{1}</td></tr>", WebUtility.HtmlEncode(name), WebUtility.HtmlEncode(value ?? string.Empty));
            row(lsJob, JobName);
            row(lsComputer, ComputerName);
            row(lsBackupDate, BackupDateTime.ToString());
            row(lsStarted, StartDateTime.ToString());
            row(lsFinished, EndDateTime.ToString());
            row(lsFilesRestored, FilesRestoredCount.ToString());
            row(lsFilesFailed, FilesFailedCount.ToString());
            row(lsResult, Result.ToString());
            html.Append("</table>");
            foreach (var section in Sections)
            {
                html.AppendFormat("<h3>{0}</h3><table>", WebUtility.HtmlEncode(section.Category));
                foreach (ReportEventArgs args in section.ReportEventArgs)
                    html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        WebUtility.HtmlEncode(args.String1), WebUtility.HtmlEncode(args.String2), WebUtility.HtmlEncode(args.String3), WebUtility.HtmlEncode(args.Result.ToString()));
                html.Append("</table>");
            }
            html.Append("</body></html>");
            return html.ToString();
        }
    }
}
