/*
 * Takes a main report and a report to collate, and returns the resulting BackupReport.
 */
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupJobs
{
  public interface IReportCollator
  {
    BackupReport CollateReport(BackupReport mainReport, BackupReport reportToCollate);
  }
}
