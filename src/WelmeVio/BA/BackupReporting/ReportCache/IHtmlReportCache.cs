/*
 * A cache of HTML reports, keyed by execution key: generate them, fetch content or a file by
 * HtmlReportType, read the computer name, and remove them.
 */
namespace WelmeVio.BA.BackupReporting.ReportCache
{
    public interface IHtmlReportCache
    {
        string GetComputerName(string executionKey);
        string GetHtmlReport(string executionKey, HtmlReportType reportType);
        void GenerateHtmlReports(string executionKey);
        string GetHtmlFile(string executionKey, HtmlReportType reportType);
        void RemoveReports(string executionKey);
    }
}
