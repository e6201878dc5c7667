/*
 * Wraps a backup directory on a Windows file system as a CacheFileInfo, taking its size from the
 * caller. Delete removes the whole tree and turns the first reported removal error into an
 * exception. Rename moves the directory within its parent folder. Both then remove the directory's
 * media usage data and its catalogues.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Traverser;
using WelmeVio.Replicator;
using WelmeVio.Logging;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable]
    public class WinDirectoryInfo : CacheFileInfo
	{
		private DirectoryInfo di;

        /// <summary>
        /// size is supplied by the caller and is not read from di.
        /// </summary>
        public WinDirectoryInfo(DirectoryInfo di, Int64 size, IEnumerable<Path> catalogues)
			: base(catalogues)
		{
			this.Name = di.Name;
			this.FullName = di.FullName;
			this.Length = size;
			this.DateTime = di.LastWriteTime;
		
			this.di = di;
		}

        public override void Delete()
        {
            try
            {
                // The throw leaves the loop at the first failed entry, so only that entry is
                // reported.
                foreach (FileError BummErrorFile in DirectoryRemover.RemoveDirectoryWithErrorList(Traverser.Path.FromString(FullName)))
                {
                    string errordetail = BummErrorFile.FilePath.LogicalPath + ": " + BummErrorFile.ErrorCode.ToString();
                    throw new Exception(errordetail);
                }
            }
            finally
            {
                // Runs in finally, so usage data and catalogues are removed even when the tree
                // removal fails.
                DeleteAdditionalFiles();
            }
        }

        /// <summary>
        /// A failure to delete the usage data is ignored, so catalogue deletion still runs.
        /// </summary>
        private void DeleteAdditionalFiles()
        {
            try
            {
                Traverser.Path path = Traverser.Path.FromString(FullName);
                if (DirectoryMediaUsageInfo.Exists(path))
                    DirectoryMediaUsageInfo.Delete(path);
            }
            catch { }
            DeleteCatalogues();
        }

        public override void Rename(Traverser.Path.Component newName)
        {
            // di.Parent is null for a root directory, so a root cannot be renamed this way.
            Path currentPath = Path.FromString(di.Parent.FullName);
            Path newPath = currentPath / newName;
            di.MoveTo(newPath.LogicalPath);
            // Reached only when the move succeeded, so usage data and catalogues are kept
            // if the directory keeps its old name.
            DeleteAdditionalFiles();
        }
    }
}
