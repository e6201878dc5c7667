/*
 * Forwards recover-assist progress events to clients as activity details under the
 * RecoverAssistNotificationsSource name. It does so only while subscribed through Start.
 */
using WelmeVio.RecoverAssist;
using WelmeVio.BA.WebAPI.Models;
using System;

namespace WelmeVio.BA.WebAPI.SignalR
{
	class RecoverAssistMonitorProxy : NotificationsProxy, INotificationSource
	{
		static readonly RecoverAssistMonitorProxy _instance;

		static RecoverAssistMonitorProxy()
		{
			_instance = new RecoverAssistMonitorProxy();
		}

		RecoverAssistMonitorProxy()
		{
		}

		public static RecoverAssistMonitorProxy Instance
		{
			get
			{
				return _instance;
			}
		}

		#region NotificationsProxy Members

		protected override void Subscribe()
		{
			NotificationHandler.Instance.RecoverAssistProgressUpdated += OnRecoverAssistProgressUpdated;
		}

		protected override void Unsubscribe()
		{
			NotificationHandler.Instance.RecoverAssistProgressUpdated -= OnRecoverAssistProgressUpdated;
		}

		#endregion

		string INotificationSource.Name { get { return "RecoverAssistNotificationsSource"; } }

		/// <summary>
		/// Each progress event becomes one Updated notification. The status kind comes from the
		/// separate handler argument, the remaining fields are copied from the event args, and
		/// UISelector is the same fixed string every time.
		/// </summary>
		private void OnRecoverAssistProgressUpdated(object sender, StatusEventArgs.StatusKindType statusKind, ProgressEventArgs args)
		{
			var status = new RecoverAssistActivityDetails
			{
				Progress = args.Progress,
				Status = args.Status,
				StatusType = statusKind,
				Total = args.Total,
				Target = args.Target,
				Path = args.Path,
				UISelector = "RecoverAssistActivityDetails"
			};
			
			this.NotifyClients(RecoverAssistNotificationTypes.Updated, status);
		}
	}
}
