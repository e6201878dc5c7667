/*
 * Operation lifecycle states with fixed values 0 to 7, each with a Description text. Because the
 * values are explicit, reordering the members does not change their numbers.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebAPI.Models
{
  [LocalizedSetting]
  public enum OperationStatus
  {
    [Description("None")]
    None = 0,

    [Description("Queued")]
    Queued = 1,

    [Description("Pending")]
    Pending = 2,

    [Description("Running")]
    Running = 3,

    [Description("Died")]
    Died = 4,

    [Description("Cancelled")]
    Cancelled = 5,

    [Description("Skipped")]
    Skipped = 6,

    [Description("Completed")]
    Completed = 7
  }
}
