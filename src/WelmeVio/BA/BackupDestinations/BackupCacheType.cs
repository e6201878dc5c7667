/*
 * Policies for managing a local backup cache, each with a Description text where X stands for a
 * configured amount.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations
{
	[LocalizedSetting, SettingContext("Methods for maintaining a local \"cache\" of backups")]
	public enum BackupCacheType
	{
		/// <summary>
		/// Members have no explicit values, so they number from 0 in order; inserting one shifts
		/// every later member.
		/// </summary>
		[Description("Only delete old Backups when needed")]
		DeleteAsNecessary,

		[Description("Leave X space on the disk for non-backups")]
		LeaveSpaceOnDisk,

		[Description("Keep the cache size no bigger than X")]
		MaxCacheSize,

		[Description("Keep X Backups")]
		KeepNumberOfBackups,

		[Description("Keep Backups that are X number of days old")]
		KeepNumberOfDaysOld,

		[Description("Unmanaged")]
		Unmanaged,

		[Description("Purge all files after the main backup is complete")]
		PurgeAfterMainBackup
	}
}
