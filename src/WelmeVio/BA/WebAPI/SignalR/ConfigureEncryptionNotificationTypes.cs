/*
 * Holds one notification kind, ProgressChanged, with value 0.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum ConfigureEncryptionNotificationTypes
  {
    ProgressChanged,
  }
}
