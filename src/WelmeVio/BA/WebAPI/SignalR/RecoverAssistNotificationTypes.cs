/*
 * Holds one notification kind, Updated, with value 0.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum RecoverAssistNotificationTypes
  {
    Updated,
  }
}
