/*
 * Script error severities in rising order from Ignore (0) to Error (3), each with localized
 * display text.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
  [LocalizedSetting]
  public enum ScriptErrorLevelType
  {
    [Description("No error")] Ignore,
    [Description("Minor warning")] MinorWarning,
    [Description("Major warning")] MajorWarning,
    [Description("Error")] Error
  }
}
