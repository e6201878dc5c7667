using System;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// The CryptoSafeGuard scan of one backup, as CryptoSafeGuardSection.GenerateStats gives it.
	/// </summary>
	[Serializable]
	public class CryptoSafeGuardStats
	{
		private TimeSpan scanDuration;
		private int fileCount;
		private CryptoSafeGuardResult result;

		public CryptoSafeGuardStats(TimeSpan scanDuration, int fileCount, CryptoSafeGuardResult result)
		{
			this.scanDuration = scanDuration;
			this.fileCount = fileCount;
			this.result = result;
		}

		public TimeSpan ScanDuration
		{
			get { return scanDuration; }
		}

		public int FileCount
		{
			get { return fileCount; }
		}

		public CryptoSafeGuardResult Result
		{
			get { return result; }
		}
	}
}
