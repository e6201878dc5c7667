using Microsoft.Win32;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.ServiceProcess;

namespace WelmeVio.BA.Utils
{
	/// <summary>
	/// What Windows' own state says about a VSS backup's chances.
	/// </summary>
	public static class VssBackupHelper
	{
		/// <summary>
		/// The Microsoft Software Shadow Copy Provider, which makes the snapshots VSS asks for.
		/// </summary>
		private const string SoftwareShadowCopyProviderService = "swprv";

		private const string ServicingRebootPendingKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";

		/// <summary>
		/// True while Windows servicing (updates, features) waits for a restart to finish, which
		/// Windows marks with the Component Based Servicing RebootPending key.
		/// </summary>
		public static bool IsPendingWindowsServicingReboot()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicingRebootPendingKey))
			{
				return key != null;
			}
		}

		/// <summary>
		/// True where the services a VSS snapshot needs (Volume Shadow Copy and the Microsoft
		/// Software Shadow Copy Provider) are installed and not disabled; else false, with a line
		/// for each one missing or disabled added to errorMessage.
		/// </summary>
		public static bool CheckServices(ref string errorMessage)
		{
			bool ok = true;
			foreach (string service in new[] { ServiceEx.GetServiceName(BAServiceType.VSS), SoftwareShadowCopyProviderService })
			{
				if (ServiceEx.IsServiceInstalledAndNotDisabled(service))
					continue;
				errorMessage += string.Format("The service {0}, which VSS snapshots need, is not installed or is disabled.{1}", service, System.Environment.NewLine);
				ok = false;
			}
			return ok;
		}
	}
}
