using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Writes backed-up directories and files out of the cloud: each file is put together from
    /// its chunks in a temporary file that replaces the target only once complete. In a dry run
    /// (a test restore) everything is downloaded and decrypted but nothing is written.
    /// </summary>
    internal class CloudDownloader
    {
        private const string TemporaryFileSuffix = ".cctmp";

        private readonly CloudCoordinator _coordinator;
        private readonly Replicator.Options _options;
        private readonly Path _tempFolderPath;

        public CloudDownloader(CloudCoordinator coordinator, Replicator.Options options, Path tempFolderPath)
        {
            _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
            _options = options ?? new Replicator.Options();
            _tempFolderPath = tempFolderPath;
        }

        /// <summary>
        /// Files written by the downloads so far (in a dry run: the files that would be written).
        /// </summary>
        public List<Path> DownloadedFiles { get; } = new List<Path>();

        public async Task Download(IEnumerable<DownloadTask> downloadTasks, CancellationToken cancellationToken, IProgressInfo2 progress, SemaphoreSlim taskSemaphore)
        {
            var tasks = new List<Task>();
            foreach (var downloadTask in downloadTasks)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (downloadTask.IsDirectoryDownloadTask)
                {
                    tasks.Add(DownloadDirectory(downloadTask.TargetDirectory, (CloudTraverser)downloadTask.Traverser, cancellationToken, progress, taskSemaphore));
                }
                else
                {
                    await taskSemaphore.WaitAsync(cancellationToken);
                    tasks.Add(DownloadFileReleasing(downloadTask.TargetDirectory, downloadTask.CloudFileRecord, cancellationToken, progress, taskSemaphore));
                }
            }
            await Task.WhenAll(tasks);
        }

        private async Task DownloadDirectory(Path targetDirectory, CloudTraverser traverser, CancellationToken cancellationToken, IProgressInfo2 progress, SemaphoreSlim taskSemaphore)
        {
            var folderStats = progress.NewTransferStats();
            folderStats.Path = targetDirectory;
            progress.AddFolderStats(folderStats);
            try
            {
                if (!_options.DryRun)
                {
                    Directory.CreateDirectory(targetDirectory.NormalPath);
                }
                var tasks = new List<Task>();
                foreach (var file in await traverser.GetCloudFiles())
                {
                    await taskSemaphore.WaitAsync(cancellationToken);
                    tasks.Add(DownloadFileReleasing(targetDirectory, file, cancellationToken, progress, taskSemaphore));
                }
                foreach (var subdirectory in await traverser.GetCloudDirectories())
                {
                    tasks.Add(DownloadDirectory(targetDirectory / subdirectory.GetName(), subdirectory, cancellationToken, progress, taskSemaphore));
                }
                await Task.WhenAll(tasks);
                if (!_options.DryRun)
                {
                    SetTimesAndAttributes(targetDirectory, traverser.GetFileInfo(), true);
                }
            }
            finally
            {
                progress.RemoveFolderStats(folderStats);
            }
        }

        private async Task DownloadFileReleasing(Path targetDirectory, CloudFileRecord record, CancellationToken cancellationToken, IProgressInfo2 progress, SemaphoreSlim taskSemaphore)
        {
            try
            {
                await DownloadFile(targetDirectory / record.FileName, record, cancellationToken, progress);
            }
            finally
            {
                taskSemaphore.Release();
            }
        }

        /// <summary>
        /// Whether an existing target is replaced: never without OverWrite; with UpdateOnly only
        /// when the backed-up copy is newer.
        /// </summary>
        private bool ShouldWrite(Path targetPath, FileInfo fileInfo)
        {
            if (_options.DryRun || !File.Exists(targetPath.NormalPath))
            {
                return true;
            }
            if (!_options.OverWrite)
            {
                return false;
            }
            if (_options.UpdateOnly)
            {
                return File.GetLastWriteTimeUtc(targetPath.NormalPath) < fileInfo.ModificationTime.ToUniversalTime();
            }
            return true;
        }

        public async Task DownloadFile(Path targetPath, CloudFileRecord record, CancellationToken cancellationToken, IProgressInfo2 progress)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!ShouldWrite(targetPath, record.FileInfo))
            {
                EventLog.LogDebugVerbose(nameof(CloudDownloader), $"Not overwriting '{targetPath}'");
                return;
            }
            var fileStats = progress.NewTransferStats();
            fileStats.Path = targetPath;
            fileStats.FileInfo = record.FileInfo;
            progress.AddFileStats(fileStats);
            CloudCoordinator.UpdateStats(fileStats, s =>
            {
                s.TotalFiles = 1;
                s.TotalSize = record.FileInfo.Size;
            });
            try
            {
                Stream output;
                string temporaryPath = null;
                if (_options.DryRun)
                {
                    output = Stream.Null;
                }
                else
                {
                    var folder = _tempFolderPath?.NormalPath ?? targetPath.Parent.NormalPath;
                    Directory.CreateDirectory(folder);
                    Directory.CreateDirectory(targetPath.Parent.NormalPath);
                    temporaryPath = System.IO.Path.Combine(folder, record.FileName.Name + "." + Guid.NewGuid().ToString("N") + TemporaryFileSuffix);
                    output = new FileStream(temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
                }
                try
                {
                    using (output)
                    {
                        await WriteContent(record, output, cancellationToken, fileStats);
                    }
                    if (temporaryPath != null)
                    {
                        if (File.Exists(targetPath.NormalPath))
                        {
                            File.SetAttributes(targetPath.NormalPath, FileAttributes.Normal);
                            File.Delete(targetPath.NormalPath);
                        }
                        File.Move(temporaryPath, targetPath.NormalPath);
                        temporaryPath = null;
                        SetTimesAndAttributes(targetPath, record.FileInfo, false);
                    }
                }
                finally
                {
                    if (temporaryPath != null && File.Exists(temporaryPath))
                    {
                        File.Delete(temporaryPath);
                    }
                }
                CloudCoordinator.UpdateStats(fileStats, s =>
                {
                    s.TransferredFiles = 1;
                    s.ProcessedSize = record.FileInfo.Size;
                });
                lock (DownloadedFiles)
                {
                    DownloadedFiles.Add(targetPath);
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                fileStats.Status = ProgressStatus.FileErrors;
                throw new CloudPathReadError(targetPath, false, e, cancellationToken);
            }
            finally
            {
                progress.RemoveFileStats(fileStats);
            }
        }

        /// <summary>
        /// Writes a file's bytes: a compact file is its one chunk, any other is the chunks of its
        /// chunk list in offset order.
        /// </summary>
        private async Task WriteContent(CloudFileRecord record, Stream output, CancellationToken cancellationToken, TransferStats2 fileStats)
        {
            if (record.ChunkId.IsDefault())
            {
                return;
            }
            IEnumerable<ChunkIdentifier> chunkIds;
            if (record.IsCompact)
            {
                chunkIds = new[] { record.ChunkId };
            }
            else
            {
                var chunkList = await _coordinator.ReadChunkList(record.ChunkId, cancellationToken, fileStats);
                chunkIds = chunkList.ChunkIdsAndInfo.OrderBy(c => c.Offset).Select(c => c.ChunkId).ToList();
            }
            CloudCoordinator.UpdateStats(fileStats, s => s.TotalChunks = (uint)chunkIds.Count());
            foreach (var chunkId in chunkIds)
            {
                using (var chunk = await _coordinator.DownloadChunk(chunkId, cancellationToken))
                {
                    if (!chunk.Length.Equals((long)chunkId.OriginalSize) && chunkId.OriginalSize > 0)
                    {
                        throw new InvalidDataException($"The chunk {chunkId} has {chunk.Length} bytes.");
                    }
                    await chunk.CopyToAsync(output, 81920, cancellationToken);
                    CloudCoordinator.UpdateStats(fileStats, s =>
                    {
                        s.TransferredChunks = 1;
                        s.TransferredSize = (ulong)chunk.Length;
                    });
                }
            }
        }

        private void SetTimesAndAttributes(Path targetPath, FileInfo fileInfo, bool isDirectory)
        {
            var path = targetPath.NormalPath;
            if (_options.CopyTimeStamps)
            {
                if (fileInfo.CreationTime > DateTime.MinValue)
                {
                    if (isDirectory) Directory.SetCreationTimeUtc(path, fileInfo.CreationTime.ToUniversalTime());
                    else File.SetCreationTimeUtc(path, fileInfo.CreationTime.ToUniversalTime());
                }
                if (fileInfo.ModificationTime > DateTime.MinValue)
                {
                    if (isDirectory) Directory.SetLastWriteTimeUtc(path, fileInfo.ModificationTime.ToUniversalTime());
                    else File.SetLastWriteTimeUtc(path, fileInfo.ModificationTime.ToUniversalTime());
                }
            }
            if (_options.CopyAttributes && !isDirectory)
            {
                var attributes = fileInfo.FileAttributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                File.SetAttributes(path, attributes == 0 ? FileAttributes.Normal : attributes);
            }
        }
    }
}
