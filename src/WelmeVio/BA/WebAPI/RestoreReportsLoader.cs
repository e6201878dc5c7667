using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

using WelmeVio.BA.Restore.Reporting;
using WelmeVio.Logging;
using WelmeVio.Preferences;

namespace WelmeVio.BA.WebAPI
{
    /// <summary>
    /// The restore reports the restores saved (ReportSettings.SaveSettings, one file a report in
    /// the restore reports folder), read again in the background whenever the folder changed.
    /// </summary>
    internal class RestoreReportsLoader
    {
        /// <summary>The extension ReportSettings saves its reports under.</summary>
        private const string ReportExtension = ".restorereport";

        private readonly object _sync = new object();
        private IList<ReportSettings> _reports = new List<ReportSettings>();
        private string _loadedSignature;
        private Task _refreshing;

        /// <param name="loadNow">Start reading the reports at once.</param>
        public RestoreReportsLoader(bool loadNow)
        {
            if (loadNow)
            {
                RefreshAsync();
            }
        }

        public IEnumerable<ReportSettings> Reports
        {
            get
            {
                lock (_sync)
                {
                    return _reports.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts reading the reports again when the folder changed since the last read; true while
        /// a read is under way, false once the reports held are those of the folder.
        /// </summary>
        public bool RefreshAsync()
        {
            lock (_sync)
            {
                if (_refreshing != null && !_refreshing.IsCompleted)
                {
                    return true;
                }
                var signature = Signature();
                if (signature == _loadedSignature)
                {
                    return false;
                }
                _refreshing = Task.Run(() => Load(signature));
                return true;
            }
        }

        private static string[] ReportFiles()
        {
            var folder = BasicPreferences.GetInstance().RestoreReportsPath;
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + ReportExtension) : new string[0];
        }

        private static string Signature()
        {
            return string.Join("|", ReportFiles().OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => f + "@" + File.GetLastWriteTimeUtc(f).Ticks));
        }

        private void Load(string signature)
        {
            var reports = new List<ReportSettings>();
            foreach (var file in ReportFiles())
            {
                try
                {
                    using (var stream = File.OpenRead(file))
                    {
                        reports.Add((ReportSettings)new BinaryFormatter().Deserialize(stream));
                    }
                }
                catch (Exception e)
                {
                    EventLog.LogError(ErrorLevel.Minor, "RestoreReportsLoader", string.Empty, string.Format("Restore report {0} could not be read", file), e);
                }
            }
            lock (_sync)
            {
                _reports = reports.OrderByDescending(r => r.StartDateTime).ToList();
                _loadedSignature = signature;
            }
        }
    }
}
