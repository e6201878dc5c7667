/*
 * Binds the job notification enum to a generic notification source description.
 */
using System.Web;
using WelmeVio.BA.CloudCity;

namespace WelmeVio.BA.WebAPI.SignalR
{
	public class JobNotificationsSource : NotificationsSource<JobNotificationTypes>
	{
	}
}
