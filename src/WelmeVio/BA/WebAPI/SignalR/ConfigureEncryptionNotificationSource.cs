using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.SignalR
{
    /// <summary>
    /// Its class name matches the Name that ConfigureEncryptionProxy reports.
    /// </summary>
    public class ConfigureEncryptionNotificationSource : NotificationsSource<ConfigureEncryptionNotificationTypes>
    {
    }
}
