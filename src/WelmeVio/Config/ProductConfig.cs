using System;

namespace WelmeVio.Config
{
	/// <summary>
	/// The state CryptoSafeGuard's scans leave the backup jobs in.
	/// </summary>
	public enum CryptoSafeGuardJobStatus
	{
		NoIssue,
		Enabled,
		InGracePeriod,
		CriticalBackup,
		Blocked,
		BlockedSuspicious,
		BlockedFailure
	}

	public class CryptoSafeGuardJobStatusChangedEventArgs : EventArgs
	{
		public CryptoSafeGuardJobStatus NewJobStatus { get; private set; }

		public CryptoSafeGuardJobStatusChangedEventArgs(CryptoSafeGuardJobStatus newJobStatus)
		{
			NewJobStatus = newJobStatus;
		}
	}

	/// <summary>
	/// The product's switches, kept as values of the program's registry key, so every process of
	/// the program sees the same ones.
	/// </summary>
	public static class ProductConfig
	{
		static bool Get(string name, bool defaultValue)
		{
			return ConfigHelper.RegistryOnly.GetPropertyAsBool(ConfigHelper.DefaultConfigGroup, name, defaultValue);
		}

		public static string FirstWizardRun
		{
			get { return ConfigHelper.RegistryOnly.GetProperty(ConfigHelper.DefaultConfigGroup, "FirstWizardRun", string.Empty); }
			set { ConfigHelper.RegistryOnly.SetProperty(ConfigHelper.DefaultConfigGroup, "FirstWizardRun", value); }
		}

		public static bool UseCredsForWebRequests { get { return Get("UseCredsForWebRequests", false); } }
		public static bool CheckGuestCheckpoints { get { return Get("CheckGuestCheckpoints", true); } }
		public static bool DisableMFTParsing { get { return Get("DisableMFTParsing", false); } }
		public static bool DisableRansomwareScan { get { return Get("DisableRansomwareScan", false); } }
		public static bool ForceReconstructionRecovery { get { return Get("ForceReconstructionRecovery", false); } }
		public static bool IsForensicDataCollectionEnabled { get { return Get("ForensicDataCollectionEnabled", false); } }
		public static bool IsLocalDirectoryCloudBackupEnabled { get { return Get("LocalDirectoryCloudBackupEnabled", false); } }
		public static bool IsWebDAVCloudBackupEnabled { get { return Get("WebDAVCloudBackupEnabled", true); } }
		public static bool CryptoSafeGuardEnableGracePeriod { get { return Get("CryptoSafeGuardEnableGracePeriod", true); } }

		/// <summary>
		/// How many safe scans in a row end a job's grace period.
		/// </summary>
		public static int CryptoSafeGuardGracePeriodNumberOfConsecutiveSafeScans
		{
			get { return ConfigHelper.RegistryOnly.GetPropertyAsInt(ConfigHelper.DefaultConfigGroup, "CryptoSafeGuardGracePeriodNumberOfConsecutiveSafeScans", 3); }
		}

		/// <summary>
		/// How many available backups a refresh sends at most.
		/// </summary>
		public static int AvailableBackupsRefreshLimit
		{
			get { return ConfigHelper.RegistryOnly.GetPropertyAsInt(ConfigHelper.DefaultConfigGroup, "AvailableBackupsRefreshLimit", 100); }
		}

		/// <summary>
		/// The registry's "CCEnableGarbageCollection" when set, else the setting the cloud
		/// configuration gives.
		/// </summary>
		public static bool IsCloudCityGarbageCollectionEnabled(bool defaultValue)
		{
			return Get("CCEnableGarbageCollection", defaultValue);
		}

		public static event EventHandler<CryptoSafeGuardJobStatusChangedEventArgs> CryptoSafeGuardJobStatusChanged;

		/// <summary>
		/// Setting a new status tells the CryptoSafeGuardJobStatusChanged handlers.
		/// </summary>
		public static CryptoSafeGuardJobStatus CryptoSafeGuardJobStatus
		{
			get { return ConfigHelper.RegistryOnly.GetPropertyAsEnum(ConfigHelper.DefaultConfigGroup, "CryptoSafeGuardJobStatus", CryptoSafeGuardJobStatus.NoIssue); }
			set
			{
				CryptoSafeGuardJobStatus old = CryptoSafeGuardJobStatus;
				ConfigHelper.RegistryOnly.SetProperty(ConfigHelper.DefaultConfigGroup, "CryptoSafeGuardJobStatus", value);
				if (old != value)
					CryptoSafeGuardJobStatusChanged?.Invoke(null, new CryptoSafeGuardJobStatusChangedEventArgs(value));
			}
		}
	}
}
