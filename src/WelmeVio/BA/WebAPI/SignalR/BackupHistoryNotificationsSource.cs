/*
 * Empty subclass binding NotificationsSource to the backup history notification types.
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.SignalR
{
    public class BackupHistoryNotificationsSource : NotificationsSource<BackupHistoryNotificationTypes>
    {
    }
}
