/*
 * Declares two enums: a problem outcome level and timing relative to a backup.
 */
namespace WelmeVio.BA.BackupEngines.WinImage
{
	public enum SPMProblemLevel
	{
		None,
		WentOffline,
		Fixed,
		Failed,
		Retry
	}

	public enum SPMTiming
	{
		BeforeBackup,
		DuringBackup,
		AfterBackup
	}
}
