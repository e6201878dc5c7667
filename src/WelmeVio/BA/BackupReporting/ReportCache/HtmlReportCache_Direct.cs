using System;

namespace WelmeVio.BA.BackupReporting.ReportCache {
    /// <summary>
    /// Provides direct, non-cached access to the reports cache.
    /// </summary>
    [Serializable]
    public class HtmlReportCache_Direct:IHtmlReportCache {
        private IReportsProvider reportsProvider;

        /// <summary>
        /// Initialises this cache.
        /// </summary>
        /// <param name="reportsProvider">The IReportsProvider for reports.</param>
        public HtmlReportCache_Direct(IReportsProvider reportsProvider) {
            // The provider is required up front because every lookup in this class goes straight
            // to it.
            if (reportsProvider == null) {
                throw new ArgumentNullException("reportsProvider", "HtmlReportCache_Direct cannot operate without a valid reportsProvider");
            }

            this.reportsProvider = reportsProvider;
        }

        #region IHtmlReportCache members
        /// <summary>
        /// Gets the computer name for the specified report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <returns>The computer name.</returns>
        public string GetComputerName(string executionKey) {
            BackupReport report = this.reportsProvider.FetchReportByKey(executionKey);

            // Null is returned for an unknown key rather than throwing, unlike GetHtmlReport.
            if (report != null) {
                return report.ComputerName;
            }

            return null;
        }

        /// <summary>
        /// Gets the specified HTML report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <param name="reportType">The HTML report type.</param>
        /// <returns>The report HTML content.</returns>
        public string GetHtmlReport(string executionKey, HtmlReportType reportType) {
            // No null check is made here, so a key with no report throws on the first member
            // access below.
            BackupReport report = this.reportsProvider.FetchReportByKey(executionKey);

            if (reportType == HtmlReportType.Summary) {
                return report.ToSummaryReportHTML();
            }
            if (reportType == HtmlReportType.Safe) {
                return report.ToSafeHTML();
            }

            // Any report type other than Summary or Safe gets the full HTML.
            return report.ToHTML();
        }

        /// <summary>
        /// Create the underlying HTML report if this cache requires it.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        public void GenerateHtmlReports(string executionKey) {
            // No action - object is automatically created on Get.
        }

        /// <summary>
        /// Get the path to the specified HTML report.
        /// </summary>
        /// <param name="executionKey">The cache key for the report.</param>
        /// <param name="reportType">The HTML report type.</param>
        /// <returns>The fully qualified path to the temporary HTML report file.</returns>
        public string GetHtmlFile(string executionKey, WelmeVio.BA.BackupReporting.HtmlReportType reportType) {
            // This layer holds nothing on disk, so requests for files must be answered by an outer
            // layer or fail here.
            throw new InvalidOperationException("HtmlReportCache_Direct doesn't deal with files");
        }

        /// <summary>
        /// Remove report objects and files from the cache.
        /// </summary>
        /// <param name="executionKey">The cache key for the report to be removed.</param>
        public void RemoveReports(string executionKey) {
            // No action - no reculation of the report should have been carried out.
        }
        #endregion
    }
}
