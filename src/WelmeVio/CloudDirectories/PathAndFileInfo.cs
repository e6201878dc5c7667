/*
 * Immutable pairing of a path with a traverser FileInfo, so both travel as one value.
 */
using WelmeVio.Traverser;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    public class PathAndFileInfo
    {
        private readonly Path path;
        private readonly FileInfo fileInfo;

        /// <summary>
        /// Only this assembly can create instances, and neither argument is checked for null.
        /// </summary>
        internal PathAndFileInfo(Path path, FileInfo fileInfo)
        {
            this.path = path;
            this.fileInfo = fileInfo;
        }

        public Path Path
        {
            get { return this.path; }
        }

        public FileInfo FileInfo
        {
            get { return this.fileInfo; }
        }
    }
}
