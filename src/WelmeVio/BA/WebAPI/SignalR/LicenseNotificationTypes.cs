/*
 * One license notification kind with explicit value 0, tagged with the Notifications category.
 */
using System.ComponentModel;

namespace WelmeVio.BA.WebAPI.SignalR
{
  [Category("Notifications")]
  public enum LicenseNotificationTypes
  {
    LicenseStatusChanged = 0,
  }
}
