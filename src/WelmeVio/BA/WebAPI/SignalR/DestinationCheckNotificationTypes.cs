/*
 * Holds one notification kind, DestinationCheckModified, with value 0.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum DestinationCheckNotificationTypes
  {
    DestinationCheckModified
  }
}
