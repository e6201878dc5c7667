/*
 * Receives the backup destination it works with, through a setter only.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface ICareAboutDestinations
	{
		BackupDestination Destination
		{
			set;
		}
	}
}
