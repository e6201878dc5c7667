/*
 * Contract for listing backup execution summaries and fetching a single backup report by its
 * execution key.
 */
using System.Collections.Generic;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.WebAPI.Services
{
  public interface IReportService
  {
    List<BackupJobExecutionSummary> GetExecutionSummaries();

    BackupReport GetReport(string executionKey);
  }
}
