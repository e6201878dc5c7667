/*
 * Builds a ready-to-run manual scan job with centralised monitoring off, a fresh engine, a
 * localized name and description, and the engine's first destination together with that
 * destination's first backup scheme.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.Globalization;
using System.Linq;

namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
	public class CryptoSafeGuardManualScanJobFactory : ICryptoSafeGuardManualScanJobFactory
	{
		[LocalizedSetting]
		private static string lsManualScanJobName = "CryptoSafeGuard™ manual scan";
		[LocalizedSetting]
		private static string lsManualScanJobDescription = "Performs a manual CryptoSafeGuard™ scan of your machine";

		static CryptoSafeGuardManualScanJobFactory()
		{
			LocalizedSettings.Load(typeof(CryptoSafeGuardManualScanJobFactory));
		}

		public BackupJob ConstructCryptoSafeGuardManualScanJob()
		{
			var taskImpl = new BackupJob()
			{
				Notifications =
				{
					IsCentralizedMonitoringEnabled = false
				},
				BackupEngine = new CryptoSafeGuardEngine(),
				Name = lsManualScanJobName,
				Description = lsManualScanJobDescription
			};

			// The order matters: the destination comes from the engine set above, and the scheme
			// comes from that destination. First throws if either list is empty.
			taskImpl.Destination = taskImpl.BackupEngine.GetDestinations().First();
			taskImpl.Destination.BackupScheme = taskImpl.Destination.GetBackupSchemes().First();

			return taskImpl;
		}
	}
}
