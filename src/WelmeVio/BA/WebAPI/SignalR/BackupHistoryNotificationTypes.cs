/*
 * Holds one notification kind, BackupsForRecoveryModified, with value 0.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
  public enum BackupHistoryNotificationTypes
  {
    BackupsForRecoveryModified,
  }
}
