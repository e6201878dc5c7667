/*
 * Empty subclass binding NotificationsSource to the activity notification types.
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.SignalR
{
    public class ActivityNotificationsSource : NotificationsSource<ActivityNotificationTypes>
    {
    }
}
