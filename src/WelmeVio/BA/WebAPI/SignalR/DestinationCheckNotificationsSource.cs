/*
 * Empty subclass binding NotificationsSource to the destination-check notification types.
 */
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.SignalR
{
    public class DestinationCheckNotificationsSource : NotificationsSource<DestinationCheckNotificationTypes>
    {
    }
}
