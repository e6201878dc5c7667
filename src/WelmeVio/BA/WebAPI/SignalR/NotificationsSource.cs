/*
 * Describes a notification source by its enum of notification types; Name returns that enum's type
 * name.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	public class NotificationsSource<E>
		where E : struct
	{
		public E NotificationTypes;

		public string Name()
		{
			return typeof(E).Name;
		}
	}
}
