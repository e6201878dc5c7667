/*
 * Write-only view of the delete old backups setting.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IDeleteOldBackupsSetProperty
	{
		bool DeleteOldBackups
		{
			set;
		}
	}
}
