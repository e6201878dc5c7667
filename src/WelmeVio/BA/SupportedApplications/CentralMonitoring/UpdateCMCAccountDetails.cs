/*
 * Daemon command whose Execute forwards to CMNotificationWorker.Instance.UpdateCMCAccountDetails.
 * The static Run hands this type to the base Run<T>.
 */
using System;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
	[Serializable]
	public class UpdateCMCAccountDetails : Daemons.Core.BADaemonCommand
	{
		public UpdateCMCAccountDetails()
		{
		}

		#region BADaemonCommand Members

		protected override void Execute()
		{
            CMNotificationWorker.Instance.UpdateCMCAccountDetails();
		}

		public static void Run()
		{
			Run<UpdateCMCAccountDetails>();
		}

		#endregion
	}
}
