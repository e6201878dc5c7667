namespace WelmeVio.BA.IntegrityData
{
    using System;
    using System.IO;
    using System.Linq;
    using Path = WelmeVio.Traverser.Path;

    public static class PathVisibilityExtensions
    {
        /// <summary>
        /// True where the directory shows in its parent's listing, even if it cannot be opened
        /// itself (e.g. for want of permission).
        /// </summary>
        public static bool IsDirectoryVisible(this Path path)
        {
            try
            {
                return new DirectoryInfo(path.Parent.FullPath).EnumerateDirectories(path.FileName.ToString()).Any();
            }
            catch (Exception)
            {
                // the parent cannot be listed either
                return false;
            }
        }
    }
}
