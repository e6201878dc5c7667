/*
 * Activity notification kinds with explicit values 0 to 3, so their numbers stay fixed.
 */
using System.ComponentModel;

namespace WelmeVio.BA.WebAPI.SignalR
{
  [Category(" Notifications")]
  public enum ActivityNotificationTypes
  {
    StatusChanged = 0,
    DetailChanged = 1,
    ProgressChanged = 2,
    TreeChanged = 3
  }
}
