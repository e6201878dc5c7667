/*
 * Sends clients the full restore report list each time restore reports are updated. The list comes
 * from RecoveryController.GetReports, called with a null argument. It is materialized so its count
 * can be logged before broadcasting.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using System;
	using System.Linq;

	using WelmeVio.BA.WebAPI.Controllers;
	using WelmeVio.BA.WebAPI.Models;
	using WelmeVio.Logging;

	using EventLog = WelmeVio.Logging.EventLog;

	class RestoreReportMonitorProxy : NotificationsProxy, INotificationSource
    {
	    static readonly RestoreReportMonitorProxy _instance;

	    static RestoreReportMonitorProxy()
	    {
		    _instance = new RestoreReportMonitorProxy();
	    }

	    RestoreReportMonitorProxy()
	    {
	    }

	    public static RestoreReportMonitorProxy Instance
	    {
		    get
		    {
			    return _instance;
		    }
	    }

	    #region NotificationsProxy Members
	    protected override void Subscribe()
	    {
		    NotificationHandler.Instance.RestoreReportsUpdated += OnRestoreReportsUpdated;
	    }
	    protected override void Unsubscribe()
	    {
		    NotificationHandler.Instance.RestoreReportsUpdated -= OnRestoreReportsUpdated;
	    }
	    #endregion

		string INotificationSource.Name { get { return "RestoreReportNotificationsSource"; } }

		void OnRestoreReportsUpdated(object sender, EventArgs eventArgs)
		{
		    try
		    {
				EventLog.LogDebug("RestoreReportMonitorProxy", "OnRestoreReportsUpdated - getting reports");
				var reports = RecoveryController.GetReports(null).ToList();
				EventLog.LogDebug("RestoreReportMonitorProxy", String.Format( "OnRestoreReportsUpdated - notifying clients of {0} reports", reports.Count));
				NotifyClients(RestoreReportNotificationTypes.RestoreReportsModified, reports);
			}
			catch (Exception e)
			{
				EventLog.LogError(ErrorLevel.Warning, "RestoreReportMonitorProxy", "", "Error retrieving reports", e);
			}
		}
    }
}
