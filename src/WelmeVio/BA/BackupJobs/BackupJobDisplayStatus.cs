/*
 * Status shown for a job, each member paired with localized display text; NA displays as a single
 * dash.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
  [LocalizedSetting]
  public enum BackupJobDisplayStatus
  {
    [Description("Running")] Running,
    [Description("Queued")] Queued,
    [Description("Not Running")] NotRunning,
    [Description("Completed")] Completed,
    [Description("Started")] Started,
    [Description("Cancelled")] Cancelled,
    [Description("-")] NA
  }
}
