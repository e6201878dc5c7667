/*
 * Recovery kinds, each with a Description display text. Only FilesAndFolders is set explicitly, to
 * 0; the rest count up by position, from Volumes at 1 to OtherVss at 9. Inserting a member
 * therefore shifts every later value.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebAPI.Models
{
  [LocalizedSetting]
  public enum RecoveryType
  {
    [Description("Recover files")]
    FilesAndFolders = 0,

    [Description("Recover volumes")]
    Volumes,

    [Description("Bare metal restore")]
    Bmr,

    [Description("Recover Exchange server and database")]
    ExchangeVss,

    [Description("Recover mail items from database")]
    Egr,

    [Description("Recover Hyper-V guest")]
    HyperVGuestVss,

    [Description("Recover files from guests")]
    HyperVGranular,

    [Description("Run Hyper-V guest from destination")]
    Vmrr,

    [Description("Recover SQL server and database")]
    SqlVss,

    [Description("Recover other VSS applications")]
    OtherVss
  }
}
