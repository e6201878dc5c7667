/*
 * Base class for singletons that turn server events into JSON push notifications over the SignalR
 * notifications connection. Start and Stop call the subclass's Subscribe and Unsubscribe under a
 * lock and track whether monitoring is on, so repeated calls do nothing. Failures in either are
 * logged, not thrown. NotifyClients wraps a payload with its source name and type name and
 * broadcasts it to all connections.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using System;

	using WelmeVio.BA.CloudCity;
	using WelmeVio.BA.Restore;
	using WelmeVio.BA.WebAPI.Models;
	using WelmeVio.Logging;

	using Microsoft.AspNet.SignalR;

	using Newtonsoft.Json;

	public class NotificationsProxy : INotificationSource
    {
		IPersistentConnectionContext _persistentConnectionContext;
	    bool _isMonitoring;
		readonly object _subscriptionLock = new object();

	    protected NotificationsProxy()
	    {
		    // The parameterless constructor looks up the NotificationsConnection context from
		    // SignalR's global connection manager.
		    _persistentConnectionContext = GlobalHost.ConnectionManager.GetConnectionContext<NotificationsConnection>();
	    }
		protected NotificationsProxy(IPersistentConnectionContext persistentConnectionContext)
	    {
		    if (persistentConnectionContext == null)
		    {
				throw new ArgumentNullException("persistentConnectionContext");
		    }
		    _persistentConnectionContext = persistentConnectionContext;
	    }

		public void Start()
		{
			lock (_subscriptionLock)
			{
				if (_isMonitoring)
				{
					return;
				}

				try
				{
					Subscribe();
					// The flag is set only after Subscribe returns, so a failed subscription
					// leaves monitoring off and a later Start tries again.
					_isMonitoring = true;
				}
				catch (Exception e)
				{
					LoggingHelper.LogError(this, String.Format("Failed to subscribe {0}.", GetType()), e, ErrorLevel.Warning);
				}
			}
		}

		public void Stop()
		{
			lock (_subscriptionLock)
			{
				if (!_isMonitoring)
				{
					return;
				}

				try
				{
					Unsubscribe();
					_isMonitoring = false;
				}
				catch (Exception e)
				{
					LoggingHelper.LogError(this, String.Format("Failed to unsubscribe {0}.", GetType()), e, ErrorLevel.Warning);
				}
			}
		}

		public void NotifyClients(Enum notificationType, object payload)
		{
			// Casting to the interface picks up a subclass's own explicit Name, such as
			// "JobNotificationsSource"; without one, the base falls back to the type-derived name.
			string source = ((INotificationSource)this).Name;

			NotifyClients(source, notificationType, payload);
		}

		public void NotifyClients(string source, Enum notificationType, object payload)
		{
			var pushNotification = new PushNotification { Source = source, NotificationType = notificationType.ToString(), Payload = payload };

			try
			{
				var notification = JsonConvert.SerializeObject(pushNotification);
				var context = PersistentConnectionContext;
				// With no context, the notification is dropped without any log entry.
				if (context == default(IPersistentConnectionContext)) return;

				context.Connection.Broadcast(notification);
			}
			catch (Exception e)
			{
				LoggingHelper.LogError(this, String.Format("Failed to serialize '{0}' PushNotification", pushNotification.NotificationType), e, ErrorLevel.Error);
			}
		}

		string INotificationSource.Name { get { return GetNotificationSourceName(); } }

		protected IPersistentConnectionContext PersistentConnectionContext { get { return _persistentConnectionContext; } }

		/// <summary>
		/// Subclasses override both of these; the base versions throw, and Start and Stop log that
		/// as a warning.
		/// </summary>
		protected virtual void Subscribe()
		{
			throw new NotSupportedException();
		}
		protected virtual void Unsubscribe()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// For example, "JobActivityProxy" becomes "JobActivity", and a name without the suffix is
		/// returned unchanged.
		/// </summary>
		protected virtual string GetNotificationSourceName()
		{
			string name = GetType().Name;
			const string suffix = "Proxy";

			if (name.EndsWith(suffix))
			{
				name = name.Substring(0, name.Length - suffix.Length);
			}

			return name;
		}
	}
}
