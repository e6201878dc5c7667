/*
 * Local backup cache setting: a flag, the cache, and whether one is mandatory.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface ILocalBackupCache
	{
		bool HasLocalCache
		{
			get;
			set;
		}

		BackupCache LocalCache
		{
			get;
			set;
		}

		bool MustHaveLocalCache
		{
			get;
		}
	}
}
