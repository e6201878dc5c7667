using System.Collections.Generic;
using System.IO;
using WelmeVio.IO;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// The cache's disk access on a local or network directory: sizes and listings from the file
	/// system, free space and capacity from the drive that holds the directory.
	/// </summary>
	public class FileCacheIO : ICacheIO
	{
		private BackupCache.CatalogueGetter catalogueGetter;

		public FileCacheIO(BackupCache.CatalogueGetter catalogueGetter)
		{
			this.catalogueGetter = catalogueGetter;
		}

		public BackupCache.CatalogueGetter CatalogueGetter { set { catalogueGetter = value; } }

		/// <summary>
		/// Total length of the files in the directory and all its subdirectories; 0 where the
		/// directory does not exist.
		/// </summary>
		public long GetDirSize(string dir)
		{
			if (!Directory.Exists(dir))
				return 0;
			long size = 0;
			foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				size += new System.IO.FileInfo(file).Length;
			return size;
		}

		public ulong GetDiskFreeSpace(string dir)
		{
			return Drive.GetDiskFreeSpace(dir);
		}

		public ulong GetDiskCapacity(string dir)
		{
			return Drive.GetDiskTotalSpace(dir);
		}

		/// <summary>
		/// The files directly in the directory, each with the catalogues the backup of that name
		/// holds; an empty list where the directory does not exist.
		/// </summary>
		public List<CacheFileInfo> GetFiles(string dir)
		{
			var files = new List<CacheFileInfo>();
			if (!Directory.Exists(dir))
				return files;
			foreach (System.IO.FileInfo fi in new DirectoryInfo(dir).GetFiles())
				files.Add(new WinFileInfo(fi, catalogueGetter(new Path.Component(fi.Name))));
			return files;
		}
	}
}
