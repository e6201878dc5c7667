using System;
using System.Collections.Generic;

namespace WelmeVio.BA.BackupReporting.ReportCache {
    /// <summary>
    /// Keeps the HTML reports and computer names already fetched in memory; files and anything
    /// not held yet come from the inner cache.
    /// </summary>
    [Serializable]
    public class HtmlReportCache_Memory:IHtmlReportCache {
        private IHtmlReportCache innerCache;
        private readonly Dictionary<string, string> reports = new Dictionary<string, string>();
        private readonly Dictionary<string, string> computerNames = new Dictionary<string, string>();

        /// <summary>
        /// Initialises this cache.
        /// </summary>
        /// <param name="innerCache">The cache asked for reports not held yet.</param>
        public HtmlReportCache_Memory(IHtmlReportCache innerCache) {
            if (innerCache == null) {
                throw new ArgumentNullException("innerCache", "HtmlReportCache_Memory cannot operate without an inner cache");
            }

            this.innerCache = innerCache;
        }

        #region IHtmlReportCache members
        public string GetComputerName(string executionKey) {
            lock (this.computerNames) {
                string computerName;
                if (!this.computerNames.TryGetValue(executionKey, out computerName)) {
                    computerName = this.innerCache.GetComputerName(executionKey);
                    if (computerName != null) {
                        this.computerNames[executionKey] = computerName;
                    }
                }

                return computerName;
            }
        }

        public string GetHtmlReport(string executionKey, HtmlReportType reportType) {
            lock (this.reports) {
                string html;
                if (!this.reports.TryGetValue(executionKey + "." + reportType, out html)) {
                    html = this.innerCache.GetHtmlReport(executionKey, reportType);
                    this.reports[executionKey + "." + reportType] = html;
                }

                return html;
            }
        }

        public void GenerateHtmlReports(string executionKey) {
            this.innerCache.GenerateHtmlReports(executionKey);
        }

        public string GetHtmlFile(string executionKey, HtmlReportType reportType) {
            return this.innerCache.GetHtmlFile(executionKey, reportType);
        }

        public void RemoveReports(string executionKey) {
            lock (this.reports) {
                foreach (HtmlReportType reportType in Enum.GetValues(typeof(HtmlReportType))) {
                    this.reports.Remove(executionKey + "." + reportType);
                }
            }
            lock (this.computerNames) {
                this.computerNames.Remove(executionKey);
            }

            this.innerCache.RemoveReports(executionKey);
        }
        #endregion
    }
}
