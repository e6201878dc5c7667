using System;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Tells whether a destination file already holds the source's copy: same size and same
    /// modification time, within the two seconds some file systems (FAT) round times to. With
    /// UpdateOnly, a destination newer than the source also counts as up to date.
    /// </summary>
    public class FileComparer
    {
        static readonly TimeSpan TimeResolution = TimeSpan.FromSeconds(2);

        private readonly Options options;

        public FileComparer(Options options)
        {
            this.options = options;
        }

        public bool CompareFiles(FileInfo source, FileInfo destination)
        {
            if (options.UpdateOnly && destination.ModificationTime > source.ModificationTime)
                return true;
            var difference = source.ModificationTime - destination.ModificationTime;
            return source.Size == destination.Size && difference.Duration() < TimeResolution;
        }
    }
}
