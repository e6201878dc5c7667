/*
 * Binds the recover-assist notification enum to a generic notification source description.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	public class RecoverAssistNotificationsSource : NotificationsSource<RecoverAssistNotificationTypes>
	{
	}
}
