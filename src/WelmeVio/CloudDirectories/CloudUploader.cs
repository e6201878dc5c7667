using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Uploads a directory tree: each file is cut into chunks that go to the container once, each
    /// directory becomes a directory record. A file whose size, times and attributes match its
    /// record in an earlier backup keeps that record and is not read again.
    /// </summary>
    internal class CloudUploader
    {
        private readonly CloudCoordinator _coordinator;
        private readonly Action<WarningException> _warning;
        private readonly SemaphoreSlim _chunkSyncSemaphore;
        private readonly CloudNonCompactFileHelper _nonCompactFileHelper;

        public CloudUploader(CloudCoordinator coordinator, Action<WarningException> warning)
        {
            _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
            _warning = warning ?? (w => { });
            var maxSync = Math.Max(1, coordinator.Options.InternalOptions.MaxFileNonCompactChunkSyncTasks);
            _chunkSyncSemaphore = new SemaphoreSlim(maxSync, maxSync);
            UsedChunks = new BloomFilter();
            _nonCompactFileHelper = new CloudNonCompactFileHelper(chunkId => { UsedChunks.Add(chunkId.Hash); return Unit.Instance; }, chunkNumber => Unit.Instance);
        }

        /// <summary>
        /// Every chunk, chunk list and directory record this uploader stored or reused.
        /// </summary>
        public BloomFilter UsedChunks { get; }

        public async Task<CloudFileRecord> UploadDirectory(BackupPhase backupPhase,
            Traverser.Traverser directory,
            Task<IEnumerable<CloudTraverser>> previousTraversersTask,
            LazyList<SemaphoreSlim> semaphores,
            CancellationToken cancellationToken,
            Func<Path, Path> pathReverseTranslator,
            IProgressInfo2 backupProgress,
            SemaphoreSlim taskSemaphore,
            InterlockedOneWayFlag abortFlag,
            bool copyNtfsAttributes)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var previousTraversers = (await previousTraversersTask).ToList();
            var folderStats = backupProgress.NewTransferStats();
            folderStats.Path = pathReverseTranslator(directory.GetPath());
            backupProgress.AddFolderStats(folderStats);
            try
            {
                // Files from earlier backups of this directory, by name; the newest backup comes first.
                var previousFiles = new Dictionary<Path.Component, CloudFileRecord>();
                foreach (var previous in previousTraversers)
                {
                    foreach (var record in await ReadPreviousFiles(previous))
                    {
                        if (!previousFiles.ContainsKey(record.FileName))
                        {
                            previousFiles.Add(record.FileName, record);
                        }
                    }
                }

                var fileTasks = new List<Task<CloudFileRecord>>();
                foreach (var file in directory.GetFiles())
                {
                    previousFiles.TryGetValue(file.Key, out var previousRecord);
                    await taskSemaphore.WaitAsync(cancellationToken);
                    fileTasks.Add(UploadFileReleasing(directory.GetPath() / file.Key, file.Key, file.Value, previousRecord,
                        cancellationToken, pathReverseTranslator, backupProgress, taskSemaphore, abortFlag));
                }

                var levelSemaphore = semaphores.Head;
                var directoryTasks = new List<Task<CloudFileRecord>>();
                foreach (var subdirectory in directory)
                {
                    var name = subdirectory.GetName();
                    var previousSubdirectories = PreviousSubdirectories(previousTraversers, name);
                    await levelSemaphore.WaitAsync(cancellationToken);
                    directoryTasks.Add(UploadSubdirectory(backupPhase, subdirectory, previousSubdirectories, semaphores.Tail, cancellationToken,
                        pathReverseTranslator, backupProgress, taskSemaphore, abortFlag, copyNtfsAttributes, levelSemaphore));
                }

                var files = (await Task.WhenAll(fileTasks)).Where(f => f != null).ToArray();
                var directories = (await Task.WhenAll(directoryTasks)).Where(d => d != null).ToArray();
                var directoryRecord = new CloudDirectoryRecord(false, ChunkIdentifier.Default, files, directories, _coordinator);
                var chunkId = await directoryRecord.Synchronise(FileIdentifier.Default, cancellationToken, folderStats);
                UsedChunks.Add(chunkId.Hash);
                return new CloudFileRecord(directory.GetName(), directory.GetFileInfo(), true, FileIdentifier.Default, chunkId);
            }
            finally
            {
                backupProgress.RemoveFolderStats(folderStats);
            }
        }

        /// <summary>
        /// An earlier backup whose record can't be read is no baseline: its files are left out
        /// and this directory is read in full.
        /// </summary>
        private static async Task<IEnumerable<CloudFileRecord>> ReadPreviousFiles(CloudTraverser previous)
        {
            try
            {
                return await previous.GetCloudFiles();
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                LoggingHelper.LogError(e, $"Earlier backup of '{previous.GetPath()}' not readable; not used as baseline");
                return Enumerable.Empty<CloudFileRecord>();
            }
        }

        /// <summary>
        /// The same-named subdirectory in each earlier backup that has one and can be read.
        /// </summary>
        private static async Task<IEnumerable<CloudTraverser>> PreviousSubdirectories(IEnumerable<CloudTraverser> previousTraversers, Path.Component name)
        {
            var result = new List<CloudTraverser>();
            foreach (var previous in previousTraversers)
            {
                try
                {
                    var subdirectory = (await previous.GetSubdirectory(name, true)).FromMaybe(null);
                    if (subdirectory != null)
                    {
                        result.Add(subdirectory);
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    LoggingHelper.LogError(e, $"Earlier backup of '{previous.GetPath() / name}' not readable; not used as baseline");
                }
            }
            return result;
        }

        private async Task<CloudFileRecord> UploadSubdirectory(BackupPhase backupPhase, Traverser.Traverser subdirectory, Task<IEnumerable<CloudTraverser>> previous,
            LazyList<SemaphoreSlim> semaphores, CancellationToken cancellationToken, Func<Path, Path> pathReverseTranslator, IProgressInfo2 backupProgress,
            SemaphoreSlim taskSemaphore, InterlockedOneWayFlag abortFlag, bool copyNtfsAttributes, SemaphoreSlim levelSemaphore)
        {
            try
            {
                return await UploadDirectory(backupPhase, subdirectory, previous, semaphores, cancellationToken, pathReverseTranslator,
                    backupProgress, taskSemaphore, abortFlag, copyNtfsAttributes);
            }
            catch (Exception e) when (!(e is OperationCanceledException) && IsSourceError(e))
            {
                // A directory that can't be listed is left out of the backup with a warning.
                abortFlag.Value = true;
                _warning(new SkippedDirectoryWarningException(pathReverseTranslator(subdirectory.GetPath()), e, cancellationToken));
                return null;
            }
            finally
            {
                levelSemaphore.Release();
            }
        }

        private async Task<CloudFileRecord> UploadFileReleasing(Path filePath, Path.Component name, FileInfo fileInfo, CloudFileRecord previousRecord,
            CancellationToken cancellationToken, Func<Path, Path> pathReverseTranslator, IProgressInfo2 backupProgress, SemaphoreSlim taskSemaphore,
            InterlockedOneWayFlag abortFlag)
        {
            try
            {
                return await UploadFile(filePath, name, fileInfo, previousRecord, cancellationToken, pathReverseTranslator, backupProgress, abortFlag);
            }
            finally
            {
                taskSemaphore.Release();
            }
        }

        private static bool IsUnchanged(CloudFileRecord previousRecord, FileInfo fileInfo)
        {
            return previousRecord != null
                && !previousRecord.FileInfo.IsDirectory
                && previousRecord.FileInfo.Size == fileInfo.Size
                && previousRecord.FileInfo.ModificationTime == fileInfo.ModificationTime
                && previousRecord.FileInfo.CreationTime == fileInfo.CreationTime
                && previousRecord.FileInfo.FileAttributes == fileInfo.FileAttributes;
        }

        private static bool IsSourceError(Exception e)
        {
            return e is IOException || e is UnauthorizedAccessException || e is BackupReadException
                || (e is Cloud.Exceptions.RetryableCloudException && e.InnerException is BackupReadException);
        }

        private async Task<CloudFileRecord> UploadFile(Path filePath, Path.Component name, FileInfo fileInfo, CloudFileRecord previousRecord,
            CancellationToken cancellationToken, Func<Path, Path> pathReverseTranslator, IProgressInfo2 backupProgress, InterlockedOneWayFlag abortFlag)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var fileStats = backupProgress.NewTransferStats();
            fileStats.Path = pathReverseTranslator(filePath);
            fileStats.FileInfo = fileInfo;
            backupProgress.AddFileStats(fileStats);
            CloudCoordinator.UpdateStats(fileStats, s =>
            {
                s.TotalFiles = 1;
                s.TotalSize = fileInfo.Size;
            });
            try
            {
                if (IsUnchanged(previousRecord, fileInfo))
                {
                    UsedChunks.Add(previousRecord.FileHash);
                    CloudCoordinator.UpdateStats(fileStats, s => s.ProcessedSize = fileInfo.Size);
                    return previousRecord.WithFileInfo(fileInfo);
                }

                ChunkIdentifier chunkId;
                bool isCompact;
                using (var stream = new FileStream(filePath.NormalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, FileStreamer.StreamBufferSize, true))
                {
                    var first = await Chunker.GetChunk(stream, 0, cancellationToken, new byte[Chunker.WindowSize], new byte[Chunker.MinChunkSize]);
                    if (first.Item2)
                    {
                        // One chunk or none: the file record names the chunk itself.
                        isCompact = true;
                        chunkId = ChunkIdentifier.Default;
                        if (first.Item1.HasValue)
                        {
                            var chunk = first.Item1.Single();
                            var hash = _coordinator.FileStreamer.ComputeHash(chunk.ChunkStream);
                            chunkId = await _coordinator.SynchroniseChunk(FileIdentifier.Default, hash, cancellationToken, fileStats, chunk.ChunkStream, false);
                            UsedChunks.Add(chunkId.Hash);
                            CloudCoordinator.UpdateStats(fileStats, s => s.TotalChunks = 1);
                        }
                    }
                    else
                    {
                        // Several chunks: they are stored one by one and the file record names
                        // the list of them.
                        isCompact = false;
                        first.Item1.Single().ChunkStream.Dispose();
                        stream.Position = 0;
                        var chunkIdsAndInfo = new SortedList<long, ChunkIdAndInfo>();
                        var context = new SourceSyncNonCompactFileContext(_coordinator, FileIdentifier.Default, stream, _chunkSyncSemaphore, chunkIdsAndInfo, chunkNumber => Unit.Instance);
                        await _nonCompactFileHelper.SyncNonCompactFile(context, filePath, fileStats, cancellationToken);
                        var chunkList = new CloudFileChunkList(chunkIdsAndInfo.Values.ToList(), _coordinator);
                        chunkId = await _coordinator.WriteChunkList(chunkList, FileIdentifier.Default, cancellationToken, fileStats);
                        UsedChunks.Add(chunkId.Hash);
                        CloudCoordinator.UpdateStats(fileStats, s => s.TotalChunks = (uint)chunkIdsAndInfo.Count);
                    }
                }
                CloudCoordinator.UpdateStats(fileStats, s =>
                {
                    s.TransferredFiles = 1;
                    s.NewOrChangedFiles = 1;
                    s.NewOrChangedSize = fileInfo.Size;
                });
                return new CloudFileRecord(name, fileInfo, isCompact, FileIdentifier.Default, chunkId);
            }
            catch (Exception e) when (!(e is OperationCanceledException) && IsSourceError(e))
            {
                // A file that can't be read is left out of the backup with a warning.
                abortFlag.Value = true;
                fileStats.Status = ProgressStatus.FileErrors;
                _warning(new SkippedFileWarningException(fileStats.Path, e, cancellationToken));
                return null;
            }
            finally
            {
                backupProgress.RemoveFileStats(fileStats);
            }
        }
    }
}
