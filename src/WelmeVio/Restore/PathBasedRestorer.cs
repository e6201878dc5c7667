using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BitLocker;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// A restorer whose backup holds the files under their original paths: each selected path is
    /// a task, found in the backup through the translation map (original root to backup root)
    /// and put back at its original place or under the alternate path.
    /// </summary>
    public abstract class PathBasedRestorer : Restorer, IRestorerTaskPathsProvider
    {
        [LocalizedSetting]
        static string lsFileVersionName = "{0} (Version {1}){2}";

        static PathBasedRestorer()
        {
            LocalizedSettings.Load(typeof(PathBasedRestorer));
        }

        readonly bool addVolumeRoots;
        List<KeyValuePair<Path, Path>> translationMap;

        /// <param name="addVolumeRoots">Whether a restore of everything makes one task per volume
        /// root rather than one per top folder.</param>
        protected PathBasedRestorer(RestoreSelections selections, bool addVolumeRoots)
            : base(selections)
        {
            this.addVolumeRoots = addVolumeRoots;
        }

        #region File versions
        /// <summary>
        /// The name an older version of a file is restored under (a negative index keeps the
        /// name): "report.doc" with 2 gives "report (Version 2).doc".
        /// </summary>
        public static string GetFileVersionName(string fileName, int index)
        {
            if (index < 0 || string.IsNullOrEmpty(fileName))
                return fileName;
            string extension = System.IO.Path.GetExtension(fileName);
            string name = fileName.Substring(0, fileName.Length - extension.Length);
            return string.Format(lsFileVersionName, name, index, extension);
        }

        /// <summary>
        /// The path with its last part renamed as GetFileVersionName does.
        /// </summary>
        public static string GetFileVersionPath(string path, int index)
        {
            if (index < 0 || string.IsNullOrEmpty(path))
                return path;
            int separator = path.LastIndexOf('\\');
            return path.Substring(0, separator + 1) + GetFileVersionName(path.Substring(separator + 1), index);
        }
        #endregion

        #region Paths
        /// <summary>
        /// The alternate folder the files go to, or Nothing to put them back in place.
        /// </summary>
        protected Maybe<Path> AlternateRestorePath
        {
            get
            {
                var specificPath = RestoreDestination as SpecificPathRestoreDestination;
                if (specificPath == null || specificPath.AlternatePath == null || specificPath.AlternatePath.IsEmpty)
                    return Maybe<Path>.Nothing;
                return Maybe<Path>.Just(specificPath.AlternatePath);
            }
        }

        /// <summary>
        /// The original path made relative, its volume kept as the first folder: C:\Data\x gives
        /// C\Data\x, as the file copy engine lays out a backup.
        /// </summary>
        protected Path makeRelativePath(Path originalPath)
        {
            // The volume's own name (C: gives C, a root of / none), then the path below the volume.
            string volume = originalPath.VolumeRoot.LogicalPath
                .Replace(System.IO.Path.VolumeSeparatorChar.ToString(), string.Empty)
                .Replace(@"?\", string.Empty)
                .Replace(@"\\", string.Empty)
                .Trim('\\');
            Path relativePath = originalPath.PathWithoutVolumeRoot;
            return volume.Length == 0 ? relativePath : Path.FromRelativePath(volume).ApplyRelative(relativePath);
        }

        /// <summary>
        /// The root of the backup on disk.
        /// </summary>
        protected Path BackupRoot
        {
            get
            {
                foreach (var cygwinPath in BackupLocationInfo.Path)
                {
                    var path = cygwinPath as Path;
                    if (path != null)
                        return path;
                }
                return BackupLocationTraverser.GetPath();
            }
        }

        /// <summary>
        /// Each root of the catalogue with where it lies in the backup: a volume under a folder of
        /// its own (C:\ in backup\C), or, where the backup was made without full paths, the
        /// catalogue's common root in the backup root itself.
        /// </summary>
        public IEnumerable<KeyValuePair<Path, Path>> TranslationMap
        {
            get
            {
                if (translationMap == null)
                {
                    translationMap = new List<KeyValuePair<Path, Path>>();
                    var roots = selections.Traverser.GetDirectoryPaths().ToList();
                    var backupRoot = BackupRoot;
                    foreach (var volumeRoot in roots.Select(r => r.VolumeRoot).Distinct())
                    {
                        var volumeInBackup = backupRoot.ApplyRelative(makeRelativePath(volumeRoot));
                        if (new FilesystemTraverser(volumeInBackup).DirectoryExists())
                            translationMap.Add(new KeyValuePair<Path, Path>(volumeRoot, volumeInBackup));
                    }
                    if (translationMap.Count == 0)
                    {
                        foreach (var commonRoot in CommonRootCandidates().Reverse())
                        {
                            if (commonRoot.GetFiles().Keys.Concat(commonRoot.GetDirectories())
                                .Any(name => FilesystemTraverser.FileOrDirectoryExists(backupRoot / name)))
                            {
                                translationMap.Add(new KeyValuePair<Path, Path>(commonRoot.GetPath(), backupRoot));
                                break;
                            }
                        }
                    }
                }
                return translationMap;
            }
        }

        /// <summary>
        /// The catalogue's folders from its root down while each holds just one folder and no
        /// file: one of them is the common root a backup without full paths starts from.
        /// </summary>
        IEnumerable<Traverser.Traverser> CommonRootCandidates()
        {
            var candidates = new List<Traverser.Traverser>();
            Traverser.Traverser current = selections.Traverser;
            while (current != null)
            {
                candidates.Add(current);
                var subdirectories = current.ToList();
                current = subdirectories.Count == 1 && current.GetFiles().Count == 0 ? subdirectories[0] : null;
            }
            return candidates;
        }

        /// <summary>
        /// Where the file or folder of the original path lies in the backup.
        /// </summary>
        public virtual Path BackupPathFromOriginalPath(Path originalPath)
        {
            foreach (KeyValuePair<Path, Path> pp in TranslationMap)
            {
                if (originalPath == pp.Key || originalPath.IsSubPath(pp.Key))
                    return originalPath.Reparent(pp.Key, pp.Value);
            }
            throw new PathNotFoundInBackupException(originalPath);
        }

        /// <summary>
        /// Where the file or folder of the original path is restored to, renamed by FileRenamer.
        /// </summary>
        public virtual Path RestorePathFromOriginalPath(Path originalPath)
        {
            Path restorePath = originalPath;
            foreach (var alternatePath in AlternateRestorePath)
                restorePath = alternatePath.ApplyRelative(makeRelativePath(originalPath));
            if (FileRenamer != null && !restorePath.IsVolumeRoot)
                restorePath = restorePath.Parent / FileRenamer(restorePath.FileName);
            return restorePath;
        }

        /// <summary>
        /// The file selections with their paths made the paths in the backup.
        /// </summary>
        public IEnumerable<IPathSelections> TranslatedSelections
        {
            get
            {
                if (selections.FileTraverserSelections == null)
                    yield break;
                yield return new TranslatedSelections(BackupPathFromOriginalPath, new PathSelections(selections.FileTraverserSelections));
            }
        }

        /// <summary>
        /// Where the backup catalogue lies: the traverser's folder when the catalogue file is in
        /// it.
        /// </summary>
        protected Maybe<Traverser.Traverser> FindBackupCatalogueDirectory(Traverser.Traverser traverser)
        {
            var catalogueName = new Path.Component(Catalogue.CatalogueID.Name + ".bac");
            if (traverser.DirectoryExists() && traverser.GetFiles().ContainsKey(catalogueName))
                return Maybe<Traverser.Traverser>.Just(traverser);
            return Maybe<Traverser.Traverser>.Nothing;
        }
        #endregion

        #region BitLocker
        /// <summary>
        /// Whether the volume holding the backup is BitLocker-locked and no password is set yet.
        /// </summary>
        public override bool PromptForBitLockerPassword
        {
            get
            {
                return string.IsNullOrEmpty(BitLockerPassword) && BitLockerVolume.IsBitLockerInstalled
                    && BitLockerVolume.IsBitLockerVolumeLocked(BackupRoot.VolumeRoot);
            }
        }

        /// <summary>
        /// Unlocks the volume with the BitLocker password given, when it is locked.
        /// </summary>
        protected void UnlockBitLockerVolume(Path volumeRoot)
        {
            if (!string.IsNullOrEmpty(BitLockerPassword) && BitLockerVolume.IsBitLockerInstalled
                && BitLockerVolume.IsBitLockerVolumeLocked(volumeRoot))
                new BitLockerVolume(volumeRoot).UnlockWithPassphrase(BitLockerPassword);
        }
        #endregion

        #region IRestorerTaskPathsProvider
        public List<Path> GetTaskPaths(bool addVolumeRoots)
        {
            var paths = selections.GetPathSelections().Select(s => s.Path).ToList();
            if (addVolumeRoots)
            {
                foreach (var volumeRoot in paths.Select(p => p.VolumeRoot).Distinct().ToList())
                    if (!paths.Contains(volumeRoot))
                        paths.Add(volumeRoot);
            }
            return paths;
        }

        public string GetSourcePath(Path path)
        {
            try
            {
                return BackupPathFromOriginalPath(path).LogicalPath;
            }
            catch (PathNotFoundInBackupException)
            {
                return path.LogicalPath;
            }
        }

        public string GetDestinationPath(Path path)
        {
            return RestorePathFromOriginalPath(path).LogicalPath;
        }

        /// <summary>
        /// The folder the tasks restore into: the alternate folder, or the first task's own place.
        /// </summary>
        public Path TaskRestorePath
        {
            get
            {
                foreach (var alternatePath in AlternateRestorePath)
                    return alternatePath;
                foreach (var path in GetTaskPaths(false))
                    return RestorePathFromOriginalPath(path);
                return Path.Empty;
            }
        }
        #endregion

        #region Tasks and options
        /// <summary>
        /// The tasks, each a path of the backup.
        /// </summary>
        public new PathBasedRestoreTask[] Tasks
        {
            get { return base.Tasks.OfType<PathBasedRestoreTask>().ToArray(); }
        }

        protected override RestoreTask[] GetTasks()
        {
            var result = new List<RestoreTask>();
            foreach (var path in GetTaskPaths(addVolumeRoots))
            {
                bool isDirectory = !selections.Traverser.LookupDirectory(path).IsEmpty;
                var task = new PathBasedRestoreTask(path, isDirectory, this);
                task.UpdateOriginalToDescription(this);
                result.Add(task);
            }
            return result.ToArray();
        }

        public override Control GetRestoreOptionsControl()
        {
            return new PathBasedRestorerOptions(this);
        }
        #endregion
    }
}
