using System;
using System.IO;
using System.Text;
using WelmeVio.Preferences;

namespace WelmeVio.BA.BackupReporting.ReportCache {
    /// <summary>
    /// Keeps each HTML report as a file in the reports folder, asking the inner cache only for
    /// reports not written yet.
    /// </summary>
    [Serializable]
    public class HtmlReportCache_Disk:IHtmlReportCache {
        private IHtmlReportCache innerCache;
        private string cacheFolder;

        /// <summary>
        /// Initialises this cache.
        /// </summary>
        /// <param name="innerCache">The cache asked for reports not on disk yet.</param>
        /// <param name="preferences">The preferences holding the reports folder.</param>
        /// <param name="multiComputer">If true, the files go in a folder of this computer's own.</param>
        public HtmlReportCache_Disk(IHtmlReportCache innerCache, BasicPreferences preferences, bool multiComputer = false) {
            if (innerCache == null) {
                throw new ArgumentNullException("innerCache", "HtmlReportCache_Disk cannot operate without an inner cache");
            }

            this.innerCache = innerCache;
            this.cacheFolder = preferences.ReportsPath;
            if (multiComputer) {
                this.cacheFolder = Path.Combine(this.cacheFolder, Environment.MachineName);
            }
        }

        #region IHtmlReportCache members
        public string GetComputerName(string executionKey) {
            return this.innerCache.GetComputerName(executionKey);
        }

        public string GetHtmlReport(string executionKey, HtmlReportType reportType) {
            string fileName = GetFileName(executionKey, reportType);
            if (File.Exists(fileName)) {
                return File.ReadAllText(fileName, Encoding.UTF8);
            }

            return WriteReport(executionKey, reportType);
        }

        public void GenerateHtmlReports(string executionKey) {
            this.innerCache.GenerateHtmlReports(executionKey);
            foreach (HtmlReportType reportType in Enum.GetValues(typeof(HtmlReportType))) {
                WriteReport(executionKey, reportType);
            }
        }

        public string GetHtmlFile(string executionKey, HtmlReportType reportType) {
            string fileName = GetFileName(executionKey, reportType);
            if (!File.Exists(fileName)) {
                WriteReport(executionKey, reportType);
            }

            return fileName;
        }

        public void RemoveReports(string executionKey) {
            foreach (HtmlReportType reportType in Enum.GetValues(typeof(HtmlReportType))) {
                string fileName = GetFileName(executionKey, reportType);
                if (File.Exists(fileName)) {
                    File.Delete(fileName);
                }
            }

            this.innerCache.RemoveReports(executionKey);
        }
        #endregion

        /// <summary>
        /// The file this cache holds for the report, or null where it has written none yet.
        /// </summary>
        public string GetLatestCachedFileName(string executionKey, HtmlReportType reportType) {
            string fileName = GetFileName(executionKey, reportType);
            return File.Exists(fileName) ? fileName : null;
        }

        /// <summary>
        /// The file of one report type of an execution, e.g. "&lt;key&gt;.Summary.html".
        /// </summary>
        private string GetFileName(string executionKey, HtmlReportType reportType) {
            return Path.Combine(this.cacheFolder, executionKey + "." + reportType + ".html");
        }

        private string WriteReport(string executionKey, HtmlReportType reportType) {
            string html = this.innerCache.GetHtmlReport(executionKey, reportType);
            Directory.CreateDirectory(this.cacheFolder);
            File.WriteAllText(GetFileName(executionKey, reportType), html, Encoding.UTF8);
            return html;
        }
    }
}
