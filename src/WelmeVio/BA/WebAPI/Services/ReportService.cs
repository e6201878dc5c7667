/*
 * Reads backup execution summaries and single reports from the shared history cache singleton,
 * copying the summaries into a new list on each call.
 */
namespace WelmeVio.BA.WebAPI.Services
{
	using System.Collections.Generic;
	using System.Linq;

	using WelmeVio.BA.BackupJobs;
	using WelmeVio.BA.BackupReporting;
	using WelmeVio.BA.Poller;

	public class ReportService : IReportService
    {
	    static readonly HistoryCache historyCache = HistoryCache.Instance;

	    public List<BackupJobExecutionSummary> GetExecutionSummaries()
	    {
		    return historyCache.GetSummaries().ToList();
	    }

	    public BackupReport GetReport(string executionKey)
	    {
		    return historyCache.GetReportByKey(executionKey);
	    }
    }
}
