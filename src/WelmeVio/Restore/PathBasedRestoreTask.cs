/*
 * Models one file or directory to restore, keyed by its logical path. The constructor fills the
 * source description through the restorer. The destination description stays unset until
 * UpdateOriginalToDescription runs. RestoreToDescription then combines that destination with
 * RenameIndex each time it is read.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.BA.WinImage;

namespace WelmeVio.Restore {
	[Serializable]
	public class PathBasedRestoreTask: RestoreTask {
        /// <summary>
        /// Passed with originalToDescription to PathBasedRestorer.GetFileVersionPath on every read
        /// of RestoreToDescription, so a change takes effect at once.
        /// </summary>
        private int renameIndex = -1;
        public WelmeVio.Traverser.Path Path {
			get {
				return path;
			}
		}
        public override string Key {
			get {
				return Path.LogicalPath;
			}
		}

		public bool IsDirectory {
			get {
				return isDirectory;
			}
		}

        public int RenameIndex { get { return renameIndex; } set { renameIndex = value; } }
		public override string RestoreToDescription {
            get {
                return PathBasedRestorer.GetFileVersionPath(originalToDescription, renameIndex);
            }
        }
		private WelmeVio.Traverser.Path path;
		private bool isDirectory;
		/// <summary>
		/// Null until UpdateOriginalToDescription runs, because the constructor fills only the
		/// source description.
		/// </summary>
		protected string originalToDescription;

		public PathBasedRestoreTask(WelmeVio.Traverser.Path path, bool isDirectory, PathBasedRestorer restorer) {
			this.path = path;
			this.isDirectory = isDirectory;
			UpdateRestoreFromDescription(restorer);
		}	
		public virtual void UpdateOriginalToDescription(Restorer restorer) {
			// For an original-location restore through the WinImage file restorer, a path missing
			// from the inner restorer's task paths is given the inner restorer's task restore path
			// instead of its own destination.
			if (restorer.RestoreDestination is WelmeVio.Restore.RestoreDestination.OriginalRestoreDestination  && restorer is WelmeVio.BA.WinImage.WinImageFileRestorer) {
				IRestorerTaskPathsProvider innerRestorer = restorer.InnerRestorer as IRestorerTaskPathsProvider;
				if (innerRestorer != null) {
					List<WelmeVio.Traverser.Path> innerTaskPaths = innerRestorer.GetTaskPaths(false);
					if (!innerTaskPaths.Contains(path)) {
						this.originalToDescription = innerRestorer.TaskRestorePath.LogicalPath;
						return;
					}	
				}
			}
			// Fallback for all other cases; throws InvalidCastException if the restorer does not
			// implement IRestorerTaskPathsProvider.
			this.originalToDescription = ((IRestorerTaskPathsProvider)restorer).GetDestinationPath(path);
		}
		public void UpdateRestoreFromDescription(Restorer restorer) {
			restoreFromDesc = ((IRestorerTaskPathsProvider)restorer).GetSourcePath(this.Path);
		}
    }
}
