/*
 * File-system queries for a backup cache: directory size, disk free space and capacity, a file
 * listing, and a settable catalogue getter.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.BackupDestinations
{
	public interface ICacheIO
	{
		long GetDirSize(string dir);
		ulong GetDiskFreeSpace(string dir);
		ulong GetDiskCapacity(string dir);
		List<CacheFileInfo> GetFiles(string dir);

		BackupCache.CatalogueGetter CatalogueGetter { set; }
	}
}
