/*
 * Coarse job status with three localized values: Running, Queued and NotRunning.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
  [LocalizedSetting]
  public enum BackupJobOverallStatus
  {
    [Description("Running")] Running,
    [Description("Queued")] Queued,
    [Description("Not running")] NotRunning
  }

}
