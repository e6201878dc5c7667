using System;
using WelmeVio.Preferences;

namespace WelmeVio.BA.BackupReporting.ReportCache {
    /// <summary>
    /// Manages the cache of HTML reports.  Wraps other cache implementations.
    /// </summary>
    [Serializable]
    public class HtmlReportCache:IHtmlReportCache {
        private IHtmlReportCache innerCache;

        /// <summary>
        /// Instantiates an HtmlReportCache object with default enabling settings
        /// </summary>
        /// <param name="reportsProvider">The IReportsProvider for reports.</param>
        public HtmlReportCache(IReportsProvider reportsProvider)
            : this( reportsProvider, false ) {
        }

        /// <summary>
        /// Instantiates an HtmlReportCache object and specified cache enabling.
        /// </summary>
        /// <param name="reportsProvider">The IReportsProvider for reports.</param>
        /// <param name="multiComputer">If true, the cache will be specific to this computer.</param>
        public HtmlReportCache(IReportsProvider reportsProvider, bool multiComputer) {
            // Layers are built innermost first: memory wraps disk, which wraps the direct
            // provider, so lookups try memory, then disk, then render directly.
            IHtmlReportCache inner = new HtmlReportCache_Direct(reportsProvider);
            // The multiComputer flag goes only to the disk layer, which makes its cache specific
            // to this computer when true.
            inner = new HtmlReportCache_Disk(inner, BasicPreferences.GetInstance(), multiComputer);
            inner = new HtmlReportCache_Memory(inner);

            // Every member below only forwards to the outermost layer, which is memory.
            innerCache = inner;
        }

        #region IHtmlReportCache members
        /// <summary>
        /// Gets the computer name for the specified report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <returns>The computer name.</returns>
        public string GetComputerName(string executionKey) {
            return this.innerCache.GetComputerName(executionKey);
        }

        /// <summary>
        /// Gets the specified HTML report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <param name="reportType">The HTML report type.</param>
        /// <returns>The report HTML content.</returns>
        public string GetHtmlReport(string executionKey, HtmlReportType reportType) {
            return this.innerCache.GetHtmlReport(executionKey, reportType);
        }

        /// <summary>
        /// Create the underlying HTML reports if this cache requires it.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        public void GenerateHtmlReports(string executionKey) {
            this.innerCache.GenerateHtmlReports(executionKey);
        }

        /// <summary>
        /// Get the path to the specified HTML report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <param name="reportType">The HTML report type.</param>
        /// <returns>The fully qualified path to the temporary HTML report file.</returns>
        public string GetHtmlFile(string executionKey, HtmlReportType reportType) {
            return this.innerCache.GetHtmlFile(executionKey, reportType);
        }

        /// <summary>
        /// Remove report objects and files from the cache.
        /// </summary>
        /// <param name="executionKey">The cache key for the report to be removed.</param>
        public void RemoveReports(string executionKey) {
            this.innerCache.RemoveReports(executionKey);
        }
        #endregion
    }
}
