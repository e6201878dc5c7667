using WelmeVio.FileCatalogue.BackupManagement;

namespace WelmeVio.BA.DiscoverBackup
{
	/// <summary>
	/// How the backups already known show what they hold.
	/// </summary>
	public static class KnownBackups
	{
		/// <summary>
		/// A backed-up volume by its drive letter where it has one, else by its path.
		/// </summary>
		public static string GetVolumeName(VolumeBackedUp volume)
		{
			return volume.DriveLetter.Match(() => volume.FullPath.ToString(), driveLetter => driveLetter.ToString());
		}
	}
}
