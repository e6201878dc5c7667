/*
 * Holds one exclusion rule, made of a file mask, the base path it belongs to and a subfolder flag;
 * the constructor only stores these three values.
 */
using WelmeVio.Traverser;

namespace WelmeVio.Rsync
{
    internal class RsyncFileExclusion
    {
        public string FileMask;
        public Path BasePath;
        public bool ApplyToSubFolders;

        public RsyncFileExclusion(string fileMask, Path basePath, bool applyToSubFolders)
        {
            FileMask = fileMask;
            BasePath = basePath;
            ApplyToSubFolders = applyToSubFolders;
        }
    }
}
