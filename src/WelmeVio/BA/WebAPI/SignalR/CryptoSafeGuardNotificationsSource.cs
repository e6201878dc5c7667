/*
 * Empty subclass binding NotificationsSource to the CryptoSafeGuard notification types.
 */
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;

namespace WelmeVio.BA.WebAPI.SignalR
{
    public class CryptoSafeGuardNotificationsSource : NotificationsSource<CryptoSafeGuardNotificationTypes>
    {
    }
}
