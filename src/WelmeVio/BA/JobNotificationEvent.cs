/*
 * Delegate carrying list change arguments for backup jobs.
 */
using WelmeVio.BA.BackupJobs;

namespace WelmeVio.BA
{
	public delegate void JobNotificationEvent(object sender, ListChangedEventArgs<BackupJob> listChangedEventArgs);
}
