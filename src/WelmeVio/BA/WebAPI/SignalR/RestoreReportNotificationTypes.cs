/*
 * Holds one notification kind, RestoreReportsModified, with value 0.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum RestoreReportNotificationTypes
  {
    RestoreReportsModified
  }
}
