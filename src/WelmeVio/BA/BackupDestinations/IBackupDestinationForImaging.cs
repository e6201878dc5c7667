/*
 * Imaging options a destination exposes: file and folder selection support, and all-space use.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IBackupDestinationForImaging
	{
		bool SupportsFilesAndFoldersSelections
		{
			get;
		}

		bool UseAllAvailableSpaceActive
		{
			get;
			set;
		}
	}
}
