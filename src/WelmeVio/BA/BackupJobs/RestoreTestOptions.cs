/*
 * Holds the options that control backup verification after a job runs. These cover restore tests,
 * CRC checks, Exchange, SQL and Hyper-V checks, sampling limits and the temporary directory. Most
 * members are plain get/set pairs over fields with built-in defaults. VerifyHyperV and
 * IsVerificationEnabled combine several flags, and DisableForV10AndLater turns every check off at
 * once.
 */
using WelmeVio.BA.BackupVerification;
using System;

namespace WelmeVio.BA.BackupJobs
{
	[Serializable]
	public class RestoreTestOptions
	{
		public RestoreTestOptions()
		{
			// Whether restore tests start on comes from the shared verification history setting,
			// not a fixed default.
			this.isRestoreTestEnabled = BackupVerificationHistory.Instance.IsVerificationTurnedOnByDefault;
		}

		public bool IsRestoreTestEnabled
		{
			get { return this.isRestoreTestEnabled; }
			set { this.isRestoreTestEnabled = value; }
		}

		public bool IsFullRestoreTestEnabled
		{
			get { return this.isFullRestoreTestEnabled; }
			set { this.isFullRestoreTestEnabled = value; }
		}

		public bool IsCRCCheckEnabled
		{
			get { return this.isCRCCheckEnabled; }
			set { this.isCRCCheckEnabled = value; }
		}

		public bool VerifyExchange
		{
			get { return this.verifyExchange; }
			set { this.verifyExchange = value; }
		}

		public bool VerifySQL
		{
			get { return this.verifySQL; }
			set { this.verifySQL = value; }
		}

		public bool VerifyHyperV
		{
			// Read-only: true when either VHD quick test or VHD test mount is on.
			get { return this.IsVhdQuickTestEnabled || this.IsVhdTestMountEnabled; }
		}

		public int MaxNumberOfFilesPerVolume
		{
			get { return this.maxNumberOfFilesPerVolume; }
			set { this.maxNumberOfFilesPerVolume = value; }
		}

		public int MaxPctOfBackupToTest
		{
			get { return this.maxPctOfBackupToTest; }
			set { this.maxPctOfBackupToTest = value; }
		}

		public bool SkipExchangeCheckIfExtractionRequired
		{
			get { return this.skipExchangeCheckIfExtractionRequired; }
			set { this.skipExchangeCheckIfExtractionRequired = value; }
		}

		public bool SkipHyperVCheckIfExtractionRequired
		{
			get { return this.skipHyperVCheckIfExtractionRequired; }
			set { this.skipHyperVCheckIfExtractionRequired = value; }
		}

		public string UserSpecifiedBackupVerificationTempDirectory
		{
			get { return this.userSpecifiedBackupVerificationTempDirectory; }
			set { this.userSpecifiedBackupVerificationTempDirectory = value; }
		}

		public bool UseBATempDirectory
		{
			get { return this.useBATempDirectory; }
			set { this.useBATempDirectory = value; }
		}

		public bool IsVhdTestMountEnabled
		{
			get { return this.isVhdTestMountEnabled; }
			set { this.isVhdTestMountEnabled = value; }
		}

		public bool IsVhdQuickTestEnabled
		{
			get { return this.isVhdQuickTestEnabled; }
			set { this.isVhdQuickTestEnabled = value; }
		}

		public ulong MaxFileSizeToTest
		{
			get { return this.maxFileSizeToTest; }
			set { this.maxFileSizeToTest = value; }
		}

		public ulong DefaultThresholdPerVolume
		{
			get { return this.defaultThreshold; }
			set { this.defaultThreshold = value; }
		}

		public int RandomFileSelectionMultiplier {
			get { return this.randomFileSelectionMultiplier; }
			set { this.randomFileSelectionMultiplier = value; }
		}

		public bool IsVerificationEnabled(bool hasExchange, bool hasHyperV)
		{
			var isRestoreTestEnabled = this.IsRestoreTestEnabled;
			// VHD and Exchange options count only when the job has that content. For example,
			// VerifyExchange on with hasExchange false and no other option on gives false, but
			// IsRestoreTestEnabled alone always gives true.
			var isVhdEnabled         = (this.IsVhdQuickTestEnabled || this.IsVhdTestMountEnabled) && hasHyperV;
			var isExchangeEnabled    = this.VerifyExchange && hasExchange;

			return isRestoreTestEnabled || isVhdEnabled || isExchangeEnabled;
		}

		public void DisableForV10AndLater()
		{
			// Turns off every check, restore, full restore, CRC, Exchange, VHD and SQL, and sets
			// both skip-if-extraction flags to true. Sampling limits and temporary directory
			// settings are left unchanged.
			this.IsRestoreTestEnabled = false;
			this.IsFullRestoreTestEnabled = false;
			this.IsCRCCheckEnabled = false;
			this.VerifyExchange = false;
			this.SkipExchangeCheckIfExtractionRequired = true;
			this.IsVhdQuickTestEnabled = false;
			this.IsVhdTestMountEnabled = false;
			this.SkipHyperVCheckIfExtractionRequired = true;
			this.VerifySQL = false;
		}

		private bool isRestoreTestEnabled;
		private bool isFullRestoreTestEnabled;
		private bool isCRCCheckEnabled;
		private bool verifyExchange = false;
		private bool verifySQL = false;
		private bool isVhdTestMountEnabled = false;
		private bool isVhdQuickTestEnabled = false;
		/// <summary>
		/// Default sampling: up to 3 files per volume and up to 5 percent of a backup.
		/// </summary>
		private int maxNumberOfFilesPerVolume = 3;
		private int maxPctOfBackupToTest      = 5;
		/// <summary>
		/// 200*1024*1024 is 209,715,200 bytes (200 MiB). It is computed as an int, which it fits,
		/// and then widened to ulong.
		/// </summary>
		private ulong maxFileSizeToTest       = 200*1024*1024;
		private ulong defaultThreshold        = 200*1024*1024;
		private bool  skipExchangeCheckIfExtractionRequired = true;
		private bool  skipHyperVCheckIfExtractionRequired   = true;
		/// <summary>
		/// Empty means no directory was chosen by the user. UseBATempDirectory defaults to true.
		/// </summary>
		private string userSpecifiedBackupVerificationTempDirectory = "";
		private bool useBATempDirectory = true;
		private int randomFileSelectionMultiplier = 200;
	}
}
