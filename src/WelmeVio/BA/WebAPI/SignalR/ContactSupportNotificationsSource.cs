using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.SignalR
{
    /// <summary>
    /// Its class name matches the Name that ContactSupportProxy reports.
    /// </summary>
    public class ContactSupportNotificationsSource : NotificationsSource<ContactSupportNotificationTypes>
    {
    }
}
