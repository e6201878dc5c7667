/*
 * Describes one unit of download work, either a directory reached through a traverser or a single
 * file record, paired with a target directory path.
 */
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    // Keep one member null
    class DownloadTask
    {
        /// <summary>
        /// Directory form: the flag is set and CloudFileRecord stays null.
        /// </summary>
        public DownloadTask(Path targetDirectory, Traverser.Traverser traverser)
        {
            this.TargetDirectory    = targetDirectory;
            this.Traverser          = traverser;
            this.IsDirectoryDownloadTask = true;
        }

        /// <summary>
        /// File form: the flag is false and the record is supplied.
        /// </summary>
        public DownloadTask(Path targetDirectory, Traverser.Traverser traverser, CloudFileRecord cloudFileRecord)
        {
            this.TargetDirectory    = targetDirectory;
            this.Traverser          = traverser;
            this.CloudFileRecord    = cloudFileRecord;
            this.IsDirectoryDownloadTask = false;
        }

        /// <summary>
        /// Fixed by the constructor chosen, so it tells which form an instance is without a null
        /// check.
        /// </summary>
        public bool      IsDirectoryDownloadTask { get; }
        public Path      TargetDirectory         { get; }
        public Traverser.Traverser Traverser     { get; }
        public CloudFileRecord CloudFileRecord   { get; }
    }
}
