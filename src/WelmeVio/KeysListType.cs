/*
 * Lists the delivery mechanisms for job notifications, each with a localized description; None is
 * pinned to 0, so the rest follow as Email 1 through CentralizedMonitoring 5.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio {
  namespace BA {
    namespace Notifications {
      [LocalizedSetting]
      [SettingContext("Types of mechanisms available for job notifications", "")]
      public enum KeysListType {
        [Description("None")]
        None = 0,
        [Description("Email")]
        Email, 
        [Description("Printer")]
        Printer,
        [Description("Net send")]
        NetSend,
        [Description("File")]
        File,
        [Description("Centralized monitoring")]
        CentralizedMonitoring
      }
    }
  }
}
