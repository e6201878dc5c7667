/*
 * Optional copy-to-cache target: a flag plus the BackupCache to copy into.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface ICopyToBackupCache
	{
		bool HasCopyToCache
		{
			get;
			set;
		}

		BackupCache CopyToCache
		{
			get;
			set;
		}
	}
}
