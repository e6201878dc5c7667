/*
 * Accumulates usage from directory and file entries, with each file flagged as a link or not.
 */
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IUsageAccumulator
    {
        void UpdateDirectory(Path path, FileInfo fileInfo);

        void UpdateFile(Path path, FileInfo fileInfo, bool isLink);
    }
}
