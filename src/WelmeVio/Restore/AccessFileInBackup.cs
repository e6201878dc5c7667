using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Path = WelmeVio.Traverser.Path;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.Restore
{
    /// <summary>
    /// Opens files of a backup where they can be read: a file copy backup's files in place, a
    /// backup of mountable virtual disks once they are mounted, any other backup (zip, rsync,
    /// tape...) by restoring the asked-for files into a working folder first. EndAccess undoes
    /// it all.
    /// </summary>
    public class AccessFileInBackup
    {
        /// <summary>
        /// What BeginBackupAccess opened: the roots the files are read under and where each asked
        /// path is.
        /// </summary>
        public class AccessContext
        {
            public AccessContext(IEnumerable<Path> mountedDrives, IDictionary<Path, Path> accessedPaths)
            {
                MountedDrives = mountedDrives.ToList();
                AccessedPaths = accessedPaths;
            }

            public IList<Path> MountedDrives { get; private set; }

            public IDictionary<Path, Path> AccessedPaths { get; private set; }
        }

        readonly FileCatalogue.FileCatalogue catalogue;
        readonly ISaveFileAsPrompter saveFileAsPrompter;
        readonly IPasswordPrompter<CatalogueID> passwordPrompter;
        readonly bool deleteExtractedFiles;
        Restorer restorer;
        Path extractionDirectory = Path.Empty;
        bool extracted;

        /// <param name="deleteExtractedFiles">Whether EndAccess removes the files restored into
        /// the working folder.</param>
        public AccessFileInBackup(FileCatalogue.FileCatalogue catalogue, ISaveFileAsPrompter saveFileAsPrompter, IPasswordPrompter<CatalogueID> passwordPrompter, bool deleteExtractedFiles)
        {
            this.catalogue = catalogue;
            this.saveFileAsPrompter = saveFileAsPrompter;
            this.passwordPrompter = passwordPrompter;
            this.deleteExtractedFiles = deleteExtractedFiles;
        }

        public AccessFileInBackup(string catalogueFullPath, ISaveFileAsPrompter saveFileAsPrompter, IPasswordPrompter<CatalogueID> passwordPrompter, bool deleteExtractedFiles)
            : this(new FileCatalogue.FileCatalogue(catalogueFullPath, false), saveFileAsPrompter, passwordPrompter, deleteExtractedFiles)
        {
        }

        /// <summary>
        /// The folder files are restored into when they can't be read in place; a temporary one
        /// when not set.
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// The backup location the files were read from.
        /// </summary>
        public object AccessedFromDestination { get { return catalogue.BackupDestination; } }

        /// <summary>
        /// The restorer of the backup, which mounts its virtual disks where it has any.
        /// </summary>
        public object MountableBackup { get { return restorer; } }

        /// <summary>
        /// Makes the paths (original paths of the backed-up computer) readable.
        /// </summary>
        public void BeginAccess(IEnumerable<Path> paths)
        {
            var pathList = paths.ToList();
            var fileSelections = new FileSelections();
            var traverser = new FileCatalogueTraverser(catalogue, passwordPrompter);
            foreach (var path in pathList)
                fileSelections.AddSelection(new FileSelection(path.LogicalPath, true, !traverser.LookupDirectory(path).IsEmpty));

            restorer = RestorerFactory.Instance.Create(new RestoreSelections(traverser, fileSelections), passwordPrompter);
            if (restorer == null)
                throw new InvalidOperationException("No restorer reads the backup of " + catalogue.CatalogueID);
            if (passwordPrompter != null)
                restorer.Password = passwordPrompter.CurrentPassword(catalogue.CatalogueID);

            var mountable = restorer as IHaveMountableVHDs;
            if (mountable != null)
            {
                mountable.Mount(false);
                return;
            }
            if (restorer is FileReplicationRestorer)
                return;

            extractionDirectory = GetExtractionDirectory(pathList);
            restorer.RestoreDestination = new SpecificPathRestoreDestination(extractionDirectory);
            restorer.OverwriteExistingFiles = true;
            restorer.Restore();
            extracted = true;
        }

        /// <summary>
        /// The working folder; else, for one file, where the user saves it; else a temporary one.
        /// </summary>
        Path GetExtractionDirectory(List<Path> paths)
        {
            if (!string.IsNullOrEmpty(WorkingDirectory))
                return Path.FromString(WorkingDirectory);
            Path fullPath;
            if (saveFileAsPrompter != null && saveFileAsPrompter.AllowPromptingUser && paths.Count == 1
                && saveFileAsPrompter.PromptUserForFullPath(paths[0].FileName.Name, out fullPath))
                return fullPath.Parent;
            return Path.GetRandomTempFilePath("AF01");
        }

        /// <summary>
        /// BeginAccess, then where each path can be read.
        /// </summary>
        public AccessContext BeginBackupAccess(IEnumerable<Path> paths)
        {
            var pathList = paths.ToList();
            BeginAccess(pathList);
            var accessedPaths = MapPathsInBackup(pathList, false);
            var roots = accessedPaths.Values.Where(p => p != null).Select(p => p.VolumeRoot).Distinct();
            return new AccessContext(roots, accessedPaths);
        }

        /// <summary>
        /// Where each original path can be read now, or null for one that isn't there.
        /// </summary>
        public IDictionary<Path, Path> MapPathsInBackup(IEnumerable<Path> paths, bool directories)
        {
            var result = new Dictionary<Path, Path>();
            var pathBased = restorer as PathBasedRestorer;
            foreach (var path in paths)
            {
                Path accessedPath = null;
                try
                {
                    if (extracted && pathBased != null)
                        accessedPath = pathBased.RestorePathFromOriginalPath(path);
                    else if (pathBased != null)
                        accessedPath = pathBased.BackupPathFromOriginalPath(path);
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog("AccessFileInBackup", string.Format("{0} is not in the backup: {1}", path.LogicalPath, ex.Message));
                }
                if (accessedPath != null)
                {
                    var accessed = new FilesystemTraverser(accessedPath);
                    if (directories ? !accessed.DirectoryExists() : !accessed.FileExists())
                        accessedPath = null;
                }
                result[path] = accessedPath;
            }
            return result;
        }

        /// <summary>
        /// Unmounts what BeginAccess mounted and, unless asked to keep them, removes the files it
        /// restored.
        /// </summary>
        public void EndAccess(bool keepExtractedFiles)
        {
            var mountable = restorer as IHaveMountableVHDs;
            if (mountable != null && mountable.IsMounted)
                mountable.Unmount(false);
            if (extracted && deleteExtractedFiles && !keepExtractedFiles)
                Replicator.DirectoryRemover.RemoveDirectory(extractionDirectory);
            extracted = false;
        }

        /// <summary>
        /// EndAccess once the process reading the files has exited.
        /// </summary>
        public void EndAccessWhenProcessExits(Process process, bool keepExtractedFiles)
        {
            process.EnableRaisingEvents = true;
            process.Exited += (sender, e) => EndAccess(keepExtractedFiles);
            if (process.HasExited)
                EndAccess(keepExtractedFiles);
        }
    }
}
