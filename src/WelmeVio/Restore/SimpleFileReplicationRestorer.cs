using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
    /// <summary>
    /// Restores the selected paths reading them through a traverser that already shows the
    /// backed-up files (e.g. a guest's disk in the backup), copying them as the file copy restore
    /// does; the restorer the backup would otherwise use stays as the inner restorer.
    /// </summary>
    public class SimpleFileReplicationRestorer : FileReplicationRestorer
    {
        readonly Traverser.Traverser sourceTraverser;

        public SimpleFileReplicationRestorer(RestoreSelections selections, Traverser.Traverser sourceTraverser, Restorer backupRestorer)
            : base(selections, false)
        {
            this.sourceTraverser = sourceTraverser;
            InnerRestorer = backupRestorer;
        }

        public override Traverser.Traverser BackupLocationTraverser
        {
            get { return sourceTraverser; }
        }

        public override bool TestConnection(out IEnumerable<string> errorDetails)
        {
            errorDetails = Enumerable.Empty<string>();
            return sourceTraverser.DirectoryExists();
        }

        /// <summary>
        /// Where the source traverser shows the folder, or the file inside its folder.
        /// </summary>
        public override Path BackupPathFromOriginalPath(Path originalPath)
        {
            foreach (var directory in sourceTraverser.LookupDirectory(originalPath))
                return directory.GetPath();
            if (!originalPath.IsVolumeRoot)
            {
                foreach (var directory in sourceTraverser.LookupDirectory(originalPath.Parent))
                    return directory.GetPath() / originalPath.FileName;
            }
            throw new PathNotFoundInBackupException(originalPath);
        }
    }
}
