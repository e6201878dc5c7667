/*
 * Read-only view of the delete old backups setting.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IDeleteOldBackupsGetProperty
	{
		bool DeleteOldBackups
		{
			get;
		}
	}
}
