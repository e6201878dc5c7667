/*
 * Holds serializable tuning values for backup retry and retention, each starting at its default.
 * The static DefaultUsedSpaceThreshold of 12.5 is also the initial UsedSpaceThreshold and can be
 * read without an instance.
 */
using System;

using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.WinImage
{
	[Serializable]
	public class BackupHistoryManagementSettings
	{
		public static readonly double DefaultUsedSpaceThreshold = 12.5;

		public bool BackupRetryEnabled = true;
		public int MinimumNumberOfBackupsToKeep = 3;
		public int MaximumRetryAttempts = 3;
		public int MaximumNumberOfBackupsToKeep = int.MaxValue;
		public int MaximumBackupDurationInSecondForRetry = 2 * 60 * 60; //2 hours
		public int DelayInSecondBeforeRetry = 60; //1 minute
		public double UsedSpaceThreshold = DefaultUsedSpaceThreshold;
	}
}
