/*
 * SignalR persistent connection that NotificationsProxy broadcasts through; its routed method
 * declares PushNotification as the described response type.
 */
using System.ComponentModel;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.WebAPI.Models;
using Microsoft.AspNet.SignalR;

namespace WelmeVio.BA.WebAPI.SignalR
{
	[Category(" Notifications")]
	public class NotificationsConnection : PersistentConnection
    {
		[Route("/api/v1/rt/Notifications")]
	    [ResponseType(typeof(PushNotification))]
	    internal PushNotification GetNotifications()
		{
			return null;
		}
    }
}
