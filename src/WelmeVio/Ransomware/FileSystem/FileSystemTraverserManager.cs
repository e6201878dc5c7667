using System.Collections.Generic;
using System.IO;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Whitelists;

namespace WelmeVio.Ransomware.FileSystem
{
    /// <summary>
    /// Walks each detector path and everything below it in turn. Whitelisted folders and files
    /// are passed over, and with ModifiedSince set only files written since then are kept.
    /// </summary>
    public class FileSystemTraverserManager : IFileSystemTraverserManager
    {
        private readonly IFileSystemTraverser fileSystemTraverser;

        public FileSystemTraverserManager(IFileSystemTraverser fileSystemTraverser)
        {
            this.fileSystemTraverser = fileSystemTraverser;
        }

        public IEnumerable<IFileInfoAdapter> TraversePaths(RansomwareDetectorOptions options, IWhitelist whitelist)
        {
            var files = new List<IFileInfoAdapter>();

            foreach (RansomwareDetectorPath path in options.Paths)
            {
                options.CancellationToken.ThrowIfCancellationRequested();

                var traverserOptions = new FileSystemTraverserOptions
                {
                    TraverserPath = path.TraverserPathToUse,
                    ScannerPath = path.ScannerPathToUse,
                    BaseTraverserPath = path.TraverserPathToUse,
                    BaseScannerPath = path.ScannerPathToUse,
                    GuestName = path.GuestName,
                    VhdName = path.VhdName,
                    PartitionNumber = path.PartitionNumber,
                    SearchPattern = "*",
                    SearchOption = SearchOption.AllDirectories,
                    ModifiedSince = options.ModifiedSince,
                    Whitelist = whitelist
                };

                files.AddRange(fileSystemTraverser.TraverseFiles(traverserOptions, options.CancellationToken));
            }

            return files;
        }
    }
}
