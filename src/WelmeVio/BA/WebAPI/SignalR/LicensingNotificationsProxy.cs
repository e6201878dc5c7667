/*
 * Broadcasts the MOP manager's current info to clients whenever the license status changes. When
 * no manager instance is available, it skips the push and logs.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
	using WelmeVio.BA.Licensing.MOP;
	using WelmeVio.Logging;

	class LicensingNotificationsProxy : NotificationsProxy
    {
	    LicensingNotificationsProxy()
	    {
	    }

		public static LicensingNotificationsProxy Instance = new LicensingNotificationsProxy();

	    #region Overrides of NotificationsProxy
	    protected override void Subscribe()
	    {
		    NotificationHandler.Instance.LicenseStatusChanged += OnLicenseStatusChanged;
	    }

	    protected override void Unsubscribe()
	    {
		    NotificationHandler.Instance.LicenseStatusChanged -= OnLicenseStatusChanged;
	    }
	    #endregion

		void OnLicenseStatusChanged(object sender, System.EventArgs e)
		{
			var mopManager = MopManager.RemotableInstance as IMopManagerApi;

			if (mopManager == null)
			{
				EventLog.LogDebug(GetType().Name, "Skipping notification", "MopManager is null");
				return;
			}

			// This class does not implement INotificationSource itself, so the source name comes
			// from the base: "LicensingNotificationsProxy" minus "Proxy" gives
			// "LicensingNotifications".
			NotifyClients(LicenseNotificationTypes.LicenseStatusChanged, mopManager.Info());
		}
	}
}
