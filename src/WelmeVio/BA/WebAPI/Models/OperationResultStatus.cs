/*
 * Result severity running from None at 0 to Errors at 4. Each member carries a Description display
 * text, and the enum is marked as a localized setting.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebAPI.Models
{
  [LocalizedSetting]
  public enum OperationResultStatus
  {
    [Description("None")]
    None = 0,

    [Description("Successful")]
    Success = 1,

    [Description("Minor warnings")]
    MinorWarnings = 2,

    [Description("Major warnings")]
    MajorWarnings = 3,

    [Description("Errors occurred")]
    Errors = 4
  }
}
