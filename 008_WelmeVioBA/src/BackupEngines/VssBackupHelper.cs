using Microsoft.Win32;

namespace WelmeVio.BA.Utils
{
	/// <summary>
	/// What Windows' own state says about a VSS backup's chances.
	/// </summary>
	public static class VssBackupHelper
	{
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
	}
}
