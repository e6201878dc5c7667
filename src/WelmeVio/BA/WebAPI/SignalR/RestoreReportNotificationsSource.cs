/*
 * Declares the restore-report notification kinds and the source description that names them.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	public enum RestoreReportNotificationTypes
	{
		RestoreReportsModified
	}

	public class RestoreReportNotificationsSource : NotificationsSource<RestoreReportNotificationTypes>
	{
	}
}
