/*
 * Choices after a media check: back up, skip, or back up without notice.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public enum MediaCheckAction
	{
		BackupAnyway,
		DoNotBackup,
		BackupAnywaySilently
	}
}
