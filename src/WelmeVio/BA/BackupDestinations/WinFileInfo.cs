/*
 * Wraps a single backup file as a CacheFileInfo. Delete and Rename act on the file first and then
 * remove its catalogues and any sibling files named by AdditionalFileToDeleteExtension. If the
 * file operation throws, nothing else is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Traverser;
using WelmeVio.Logging;
using Path = WelmeVio.Traverser.Path;
using FileInfo = System.IO.FileInfo;

namespace WelmeVio.BA.BackupDestinations
{
	[Serializable]
    public class WinFileInfo : CacheFileInfo
	{
		private FileInfo fi;

		public WinFileInfo(FileInfo fi, IEnumerable<Path> catalogues)
			: base(catalogues)
		{
			this.Name = fi.Name;
			this.FullName = fi.FullName;
			this.Length = fi.Length;
			this.DateTime = fi.LastWriteTime;
		
			this.fi = fi;
        }

        public override void Delete()
        {
            fi.Delete();

            DeleteCatalogues();
            
            deleteAdditionalFiles();
        }

        private void deleteAdditionalFiles()
        {
            // Example: FullName "C:\b\set.zip" with extensions "log" and ".idx" gives
            // "set.zip.log" and "set.zip.idx"; each missing or undeletable file is skipped.
            foreach (string filename in AdditionalFilesToDelete())
            {
                try
                {
                    FileInfo fileinfo = new FileInfo(filename);
                    if (fileinfo.Exists) fileinfo.Delete();
                }
                catch {}
            }
        }

        /// <summary>
        /// Moves the file within its own folder. FullName still holds the old path afterwards, so
        /// the extra files removed are those named after the old name.
        /// </summary>
        public override void Rename(Traverser.Path.Component newName)
        {
            Path currentPath = Path.FromString(fi.DirectoryName);
            Path newPath = currentPath / newName;

            fi.MoveTo(newPath.LogicalPath);            
            
            DeleteCatalogues();
            deleteAdditionalFiles();
        }
    }
}
