/*
 * Receives the list of backup versions through a setter only.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IWinImageDestinationActions
	{
		string[] BackupVersions
		{
			set;
		}
	}
}
