using System;

namespace WelmeVio.Traverser
{
    /// <summary>
    /// FileSizeFilter is derived from <see cref="Filter"/> base class and provides a way to filter files of a given filesize.
    /// </summary>
    [Serializable]
    public class FileSizeFilter : Filter
    {
        /// <summary>
        /// Construct a FileSizeFilter with the specified parameters.
        /// </summary>
        /// <param name="filesize">Filter threshold in bytes.</param>
        public FileSizeFilter(UInt64 filesize)
        {
            this.filesizeThreshold = filesize;
        }

        /// <summary>
        /// Overloaded base method for filtering files.
        /// </summary>
        /// <param name="fileInfo">Full FileInfo structure.</param>
        /// <returns>True if the fileInfo.Size property is greated than filesizeThreshold;</returns>
        protected override bool FilterFile(FileInfo fileInfo)
        {
            // Strictly greater: a file exactly at the threshold is rejected, e.g. threshold 1024
            // keeps 1025 bytes but drops 1024.
            return fileInfo.Size > filesizeThreshold;
        }

        UInt64 filesizeThreshold;
    }
}
