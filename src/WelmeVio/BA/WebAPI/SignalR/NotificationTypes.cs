/*
 * Notification kinds for license status changes and recover-assist progress updates.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	public enum LicenseNotificationTypes
	{
		LicenseStatusChanged
	}

	public enum RecoverAssistNotificationTypes
	{
		Updated
	}
}
