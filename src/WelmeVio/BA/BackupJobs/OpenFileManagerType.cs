/*
 * Open-file handling choices: None (0), BSM (1) or VSS (2); the setting context marks the
 * descriptions as not to be translated.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupJobs
{
  [LocalizedSetting]
  [Settings.SettingContext("do not translate")]
  public enum OpenFileManagerType
  {
    [Description("None")] None,
    [Description("PrineRex Snapshot Manager")] BSM,
    [Description("Microsoft Volume Shadow Copy Service (VSS)")] VSS
  }
}
