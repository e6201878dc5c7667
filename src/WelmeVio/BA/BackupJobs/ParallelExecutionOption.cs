/*
 * Action when runs clash: Skip (0), Queue (1) or Parallel (2); descriptions are marked not to be
 * translated.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
  [LocalizedSetting]
  [Settings.SettingContext("do not translate")]
  public enum ParallelExecutionOption
  {
    [Description("Skip on clash")] Skip,
    [Description("Queue on clash")] Queue,
    [Description("Run in parallel")] Parallel,
  }
}
