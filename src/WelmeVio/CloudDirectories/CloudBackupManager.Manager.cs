using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// The container holds one tree, named by the ROOT object: under "Backups" one directory per
    /// computer, job and backup; each backup holds its volumes under "Volumes", its properties,
    /// the filter of the chunks it uses, its file catalogue and its VMD folder. Every change to the
    /// tree uploads the changed directory records and then rewrites ROOT, so a backup appears
    /// complete or not at all.
    /// </summary>
    partial class CloudBackupManager
    {
        private static readonly Path.Component backupsSubdirectory = (Path.Component)"Backups";
        private static readonly Path.Component volumesSubdirectory = (Path.Component)"Volumes";
        private static readonly Path.Component vmdSubdirectory = (Path.Component)"VMD";
        private static readonly Path.Component propertiesFileName = (Path.Component)"Properties";
        private static readonly Path.Component hashFilterFileName = (Path.Component)"HashFilter";
        private static readonly Path.Component catalogueFileName = (Path.Component)"Catalogue";
        private const string ArtefactsFilePrefix = "Artefacts_";
        private const string StartTimeKey = "StartTime";
        private const string EndTimeKey = "EndTime";

        internal readonly CloudCoordinator coordinator;
        private readonly Func<Filter> _fAlwaysCopyFilter;
        private readonly Subject<string> _eventLog = new Subject<string>();
        private readonly Subject<string> _verboseEventLog = new Subject<string>();
        private readonly Subject<string> _veryVerboseEventLog = new Subject<string>();
        private readonly Subject<WarningException> _warnings = new Subject<WarningException>();
        private readonly SemaphoreSlim _topLevelLock = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<BackupIdentifier, PropertiesObj> _pendingProperties = new ConcurrentDictionary<BackupIdentifier, PropertiesObj>();
        private readonly BloomFilter _topLevelChunks = new BloomFilter();
        private Tuple<ChunkIdentifier, bool> _rootIdLocal;
        private CloudTraverser _topLevel;
        private IList<BackupIdentifier> _usedBackups = new List<BackupIdentifier>();
        private DateTime[] _prevRetainUntilDates;

        public CloudBackupManager(ICloudFileContainerAsync container, FileStreamer fileStreamer, ICloudDirectoriesOptions options, Func<Filter> fAlwaysCopyFilter,
            ICanGetCloudThrottleSettings throttleSettings, ICanGetCloudImmutabilitySettings immutabilitySettings)
        {
            coordinator = new CloudCoordinator(container, fileStreamer, options, throttleSettings, immutabilitySettings);
            _fAlwaysCopyFilter = fAlwaysCopyFilter;
            var maxFiles = Math.Max(1, options.InternalOptions.MaxFileConcurrentTasks);
            Progress = new ProgressInfo2(maxFiles, Math.Max(1, options.InternalOptions.MaxDirectoryWidth), () => container.RequestsStatsFunc?.Invoke(false));
        }

        #region Properties

        public IObservable<string> EventLog => _eventLog.AsObservable();

        public IObservable<string> VerboseEventLog => _verboseEventLog.AsObservable();

        public IObservable<string> VeryVerboseEventLog => _veryVerboseEventLog.AsObservable();

        public IObservable<WarningException> Warnings => _warnings.AsObservable();

        public IProgressInfo2 Progress { get; }

        public Replicator.Options Options { get; set; } = new Replicator.Options();

        public List<Path> RestoredVMDs { get; } = new List<Path>();

        public Path BackupArtefactsPath { get; private set; }

        public Path BackupCataloguePath { get; private set; }

        #endregion

        #region Layout

        private static Path.Component ToComponent(string name)
        {
            // Names become one path component each; an empty name or a separator would change the
            // layout, so they are replaced.
            var safeName = string.IsNullOrEmpty(name) ? "_" : name.Replace('\\', '_').Replace('/', '_');
            return (Path.Component)safeName;
        }

        public static Path BackupPath(BackupIdentifier id)
        {
            return Path.RelativeFromComponents(new[] { backupsSubdirectory, ToComponent(id.ComputerName), ToComponent(id.JobId), ToComponent(id.ThirdIdComponent) });
        }

        public static Path CataloguePath(BackupIdentifier id)
        {
            return BackupPath(id) / catalogueFileName;
        }

        private static Path VmdPath(BackupIdentifier id)
        {
            return BackupPath(id) / vmdSubdirectory;
        }

        /// <summary>
        /// Where a volume goes under a backup's Volumes folder: its drive letter, volume GUID or
        /// share name, followed by the volume's own path components.
        /// </summary>
        private static Path BackupVolumeRelativePath(Path originalVolumePath)
        {
            var components = new List<Path.Component>();
            var driveLetter = originalVolumePath.DriveLetter;
            var volumeGuid = originalVolumePath.VolumeGuid;
            if (driveLetter.HasValue)
            {
                components.Add((Path.Component)char.ToUpperInvariant(driveLetter.Single()).ToString());
            }
            else if (volumeGuid.HasValue)
            {
                components.Add((Path.Component)volumeGuid.Single().ToString("D"));
            }
            else
            {
                var root = originalVolumePath.VolumeRoot.ToString().Trim('\\', '/', '?', '.', ':');
                if (root.Length > 0)
                {
                    components.Add(ToComponent(root));
                }
            }
            components.AddRange(originalVolumePath.PathWithoutVolumeRoot.Components);
            return Path.RelativeFromComponents(components);
        }

        #endregion

        #region Top level

        private CloudRootObjectArgs RootArgs(CancellationToken cancellationToken)
        {
            return coordinator.GetCloudRootObjectArgs(cancellationToken);
        }

        /// <summary>
        /// The tree the ROOT object names, read once; an uninitialised container gives an empty tree.
        /// </summary>
        private async Task<CloudTraverser> GetTopLevel(CancellationToken cancellationToken)
        {
            if (_topLevel != null)
            {
                return _topLevel;
            }
            if (_rootIdLocal == null)
            {
                _rootIdLocal = await CloudRootObject.GetCloudRootIdObject(RootArgs(cancellationToken));
            }
            _topLevel = _rootIdLocal == null || _rootIdLocal.Item1.IsDefault()
                ? CloudTraverser.CreateEmpty(DateTimeEx.UtcNow, coordinator)
                : new CloudTraverser(_rootIdLocal.Item1, coordinator, CancellationToken.None);
            return _topLevel;
        }

        /// <summary>
        /// Applies a change to the tree, uploads what changed and points ROOT at the new tree.
        /// </summary>
        private async Task ModifyTopLevel(Func<CloudTraverser, Task<CloudTraverser>> change, CancellationToken cancellationToken)
        {
            await _topLevelLock.WaitAsync(cancellationToken);
            try
            {
                var topLevel = await change(await GetTopLevel(cancellationToken));
                var chunkId = await topLevel.Synchronise(cancellationToken, TransferStats2.Empty);
                _rootIdLocal = Tuple.Create(chunkId, true);
                await CloudRootObject.SyncRootIdWithCloud(RootArgs(cancellationToken), false, _rootIdLocal);
                _topLevel = new CloudTraverser(chunkId, coordinator, CancellationToken.None);
                _eventLog.OnNext($"ROOT: {chunkId}");
            }
            finally
            {
                _topLevelLock.Release();
            }
        }

        private async Task<Maybe<CloudTraverser>> GetTraverserAtPath(Path path, CancellationToken cancellationToken, bool ignoreFailed, IList<CloudTraverser> traversers = null)
        {
            var topLevel = await GetTopLevel(cancellationToken);
            if (path.IsEmpty)
            {
                return topLevel;
            }
            return await topLevel.GetSubdirectoryAtPath(path, ignoreFailed, traversers);
        }

        private async Task<CloudFileRecord> GetFileAtPath(Path path, CancellationToken cancellationToken)
        {
            var directory = (await GetTraverserAtPath(path.Parent, cancellationToken, true)).FromMaybe(null);
            if (directory == null)
            {
                return null;
            }
            return (await directory.GetFile(path.FileName, true)).FromMaybe(null);
        }

        public async Task<Traverser.Traverser> TopLevel(CancellationToken cancellationToken)
        {
            return await GetTopLevel(cancellationToken);
        }

        /// <summary>
        /// The directory records above the backups themselves (the root, Backups, computers, jobs).
        /// </summary>
        public async Task<IEnumerable<ChunkHash>> ListTopLevelHashes(CancellationToken cancellationToken)
        {
            var hashes = new List<ChunkHash>();
            var topLevel = await GetTopLevel(cancellationToken);
            hashes.Add(await topLevel.DirectoryHash);
            var backups = (await topLevel.GetSubdirectory(backupsSubdirectory, true)).FromMaybe(null);
            if (backups != null)
            {
                hashes.Add(await backups.DirectoryHash);
                foreach (var computer in await backups.GetCloudDirectories(true))
                {
                    hashes.Add(await computer.DirectoryHash);
                    foreach (var job in await computer.GetCloudDirectories(true))
                    {
                        hashes.Add(await job.DirectoryHash);
                    }
                }
            }
            return hashes;
        }

        public async Task<bool> SetTopLevelChunksInSync(CancellationToken cancellationToken)
        {
            var allThere = true;
            foreach (var hash in await ListTopLevelHashes(cancellationToken))
            {
                try
                {
                    await coordinator.SynchroniseChunk(FileIdentifier.Default, new ChunkIdentifier(hash), cancellationToken, TransferStats2.Empty);
                }
                catch (FileNotFoundException e)
                {
                    LoggingHelper.LogError(e);
                    allThere = false;
                }
            }
            return allThere;
        }

        public async Task AddTopLevelChunksToBloomFilter(CancellationToken cancellationToken)
        {
            foreach (var hash in await ListTopLevelHashes(cancellationToken))
            {
                _topLevelChunks.Add(hash);
            }
        }

        #endregion

        #region Container and key

        public async Task InitializeContainer(CancellationToken cancellationToken)
        {
            if (await CloudRootObject.HasRootObject(RootArgs(cancellationToken)))
            {
                return;
            }
            await ModifyTopLevel(t => Task.FromResult(t.EnsureDirectoryExistsAtPath(Path.RelativeFromComponents(new[] { backupsSubdirectory }))), cancellationToken);
        }

        public async Task SyncRootIdWithCloud(CancellationToken cancellationToken, bool extendLock = false, bool topLevelSync = false)
        {
            var args = RootArgs(cancellationToken);
            if (_rootIdLocal == null || topLevelSync)
            {
                _rootIdLocal = await CloudRootObject.GetCloudRootIdObject(args);
                _topLevel = null;
            }
            if (_rootIdLocal != null)
            {
                await CloudRootObject.SyncRootIdWithCloud(args, extendLock, _rootIdLocal);
            }
        }

        public Task LoadCryptObjectStream(CancellationToken cancellationToken, MemoryStream ms)
        {
            return CloudRootObject.LoadCryptStream(RootArgs(cancellationToken), ms);
        }

        public Task ExtendLockForCryptObject(CancellationToken cancellationToken)
        {
            return CloudRootObject.ExtendLockForCryptObject(RootArgs(cancellationToken));
        }

        /// <summary>
        /// Reads the whole tree down to the backups, so a damaged ROOT or record is found before a
        /// backup starts, and refuses a backup identifier that is already in the container.
        /// </summary>
        public async Task ValidateTopLevelObject(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            _topLevel = null;
            _rootIdLocal = null;
            await ListTopLevelHashes(cancellationToken);
            var existing = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, true)).FromMaybe(null);
            if (existing != null)
            {
                throw new InvalidOperationException($"The backup {backupId} is already in the container.");
            }
        }

        public async Task<TopLevelChunksValidationResult> ValidateTopLevelChunks(IEnumerable<BackupIdentifier> backups, CancellationToken cancellationToken)
        {
            var invalid = new List<BackupIdentifier>();
            var indeterminate = new List<BackupIdentifier>();
            foreach (var backupId in backups)
            {
                try
                {
                    var backup = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, false)).FromMaybe(null);
                    if (backup == null || !await backup.DirectoryExistsAsync(cancellationToken))
                    {
                        invalid.Add(backupId);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e);
                    indeterminate.Add(backupId);
                }
            }
            return new TopLevelChunksValidationResult(invalid, indeterminate);
        }

        #endregion

        #region Backup list and properties

        public async Task<IEnumerable<BackupIdentifier>> ListBackups(CancellationToken cancellationToken, bool disableLog = false)
        {
            var result = new List<BackupIdentifier>();
            var backups = (await GetTraverserAtPath(Path.RelativeFromComponents(new[] { backupsSubdirectory }), cancellationToken, true)).FromMaybe(null);
            if (backups == null)
            {
                return result;
            }
            foreach (var computer in await backups.GetCloudDirectories(true))
            {
                foreach (var job in await computer.GetCloudDirectories(true))
                {
                    foreach (var backup in await job.GetCloudDirectories(true))
                    {
                        var info = backup.GetFileInfo();
                        var startTime = info.CreationTime;
                        var endTime = info.ModificationTime;
                        var properties = await ReadProperties(backup, cancellationToken);
                        if (properties != null)
                        {
                            startTime = ParseTime(properties.GetProperty(StartTimeKey, string.Empty), startTime);
                            endTime = ParseTime(properties.GetProperty(EndTimeKey, string.Empty), endTime);
                        }
                        var id = BackupIdentifierFactory.Create(CloudProperties.ContainerVersion, computer.GetName().Name, job.GetName().Name, startTime, endTime, backup.GetName().Name);
                        if (!disableLog)
                        {
                            _verboseEventLog.OnNext($"Backup {id}: {startTime:u} - {endTime:u}");
                        }
                        result.Add(id);
                    }
                }
            }
            return result.OrderByDescending(b => b.StartTime).ToList();
        }

        private static DateTime ParseTime(string s, DateTime defaultValue)
        {
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : defaultValue;
        }

        private static string FormatTime(DateTime time)
        {
            return time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }

        public async Task<IEnumerable<BackupIdentifier>> ListPrevBackupsNewerFirstAndInitRelatedInfo(bool ignoreParent, CancellationToken cancellationToken)
        {
            // Without the parent (ROOT), the backup starts from nothing: no earlier backup is
            // offered as a baseline.
            if (ignoreParent)
            {
                _usedBackups = new List<BackupIdentifier>();
                return _usedBackups;
            }
            var backups = (await ListBackups(cancellationToken)).ToList();
            _usedBackups = backups;
            return backups;
        }

        public Task InitUsedBackupsRelatedInfo(IList<BackupIdentifier> usedBackups, CancellationToken cancellationToken)
        {
            _usedBackups = usedBackups?.ToList() ?? new List<BackupIdentifier>();
            return Task.CompletedTask;
        }

        private async Task<PropertiesObj> ReadProperties(CloudTraverser backup, CancellationToken cancellationToken)
        {
            var record = (await backup.GetFile(propertiesFileName, true)).FromMaybe(null);
            if (record == null)
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                await WriteFileContent(record, ms, cancellationToken);
                ms.Position = 0;
                return PropertiesObj.ReadFromStream(ms);
            }
        }

        public async Task<PropertiesObj> GetBackupProperties(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            if (_pendingProperties.TryGetValue(backupId, out var pending))
            {
                return pending;
            }
            var backup = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, true)).FromMaybe(null);
            var properties = backup == null ? null : await ReadProperties(backup, cancellationToken);
            return properties ?? PropertiesObj.CreateDefault();
        }

        public async Task<string> GetBackupLabelAsync(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            var properties = await GetBackupProperties(backupId, cancellationToken);
            return properties.GetProperty(CloudProperties.BackupLabelKey, backupId.BackupLabel);
        }

        public Task InitializeBackupStartTimeAsync(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            var properties = _pendingProperties.GetOrAdd(backupId, id => PropertiesObj.CreateDefault());
            properties.SetProperty(StartTimeKey, FormatTime(backupId.StartTime));
            if (!string.IsNullOrEmpty(backupId.BackupLabel))
            {
                properties.SetProperty(CloudProperties.BackupLabelKey, backupId.BackupLabel);
            }
            return Task.CompletedTask;
        }

        public async Task FinalizeBackupEndTimeAsync(BackupIdentifier backupId, DateTime endTime, CancellationToken cancellationToken)
        {
            var properties = await GetBackupProperties(backupId, cancellationToken);
            properties.SetProperty(EndTimeKey, FormatTime(endTime));
            if (!_pendingProperties.ContainsKey(backupId))
            {
                await ModifyTopLevel(async t => await AddPropertiesFile(t, backupId, properties, cancellationToken), cancellationToken);
            }
        }

        private async Task<CloudTraverser> AddPropertiesFile(CloudTraverser topLevel, BackupIdentifier backupId, PropertiesObj properties, CancellationToken cancellationToken)
        {
            using (var ms = new MemoryStream())
            {
                properties.WriteToStream(ms);
                return await AddStreamAsFile(topLevel, BackupPath(backupId) / propertiesFileName, ms, DateTimeEx.UtcNow, cancellationToken, TransferStats2.Empty);
            }
        }

        #endregion

        #region Upload

        /// <summary>
        /// Stores a stream as a file at path in the tree (one chunk, or several and their list).
        /// </summary>
        private async Task<CloudTraverser> AddStreamAsFile(CloudTraverser topLevel, Path path, Stream stream, DateTime modificationTime, CancellationToken cancellationToken, TransferStats2 stats)
        {
            var chunkIds = new List<ChunkIdAndInfo>();
            var bufferWindow = new byte[Chunker.WindowSize];
            var bufferMinChunk = new byte[Chunker.MinChunkSize];
            stream.Position = 0;
            var chunkNumber = 0;
            Tuple<Maybe<ChunkAndInfo>, bool> next;
            do
            {
                next = await Chunker.GetChunk(stream, chunkNumber++, cancellationToken, bufferWindow, bufferMinChunk);
                foreach (var chunk in next.Item1)
                {
                    var hash = coordinator.FileStreamer.ComputeHash(chunk.ChunkStream);
                    var chunkId = await coordinator.SynchroniseChunk(FileIdentifier.Default, hash, cancellationToken, stats, chunk.ChunkStream, false);
                    chunkIds.Add(new ChunkIdAndInfo(chunk.ChunkInfo, chunkId));
                }
            } while (!next.Item2);
            bool isCompact = chunkIds.Count <= 1;
            var fileChunkId = isCompact
                ? chunkIds.Select(c => c.ChunkId).FirstOrDefault()
                : await coordinator.WriteChunkList(new CloudFileChunkList(chunkIds, coordinator), FileIdentifier.Default, cancellationToken, stats);
            var fileInfo = new FileInfo((ulong)stream.Length, modificationTime, modificationTime, FileAttributes.Normal);
            return topLevel.AddFileAtPath(path, fileInfo, isCompact, fileChunkId);
        }

        private async Task<CloudTraverser> AddLocalFile(CloudTraverser topLevel, Path filePath, Path virtualPath, CancellationToken cancellationToken)
        {
            using (var stream = new FileStream(filePath.NormalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var stats = Progress.NewTransferStats();
                stats.Path = filePath;
                stats.TotalFiles = 1;
                stats.TotalSize = (ulong)stream.Length;
                Progress.AddFileStats(stats);
                try
                {
                    var result = await AddStreamAsFile(topLevel, virtualPath, stream, File.GetLastWriteTimeUtc(filePath.NormalPath), cancellationToken, stats);
                    stats.TransferredFiles = 1;
                    return result;
                }
                finally
                {
                    Progress.RemoveFileStats(stats);
                }
            }
        }

        public Task UploadFile(Path filePath, CancellationToken cancellationToken, Path virtualPath)
        {
            return ModifyTopLevel(t => AddLocalFile(t, filePath, virtualPath, cancellationToken), cancellationToken);
        }

        public Task UploadVmdFile(BackupIdentifier backupId, Path filePath, CancellationToken cancellationToken)
        {
            return UploadVmdFile(backupId, filePath, filePath.FileName.Name, cancellationToken);
        }

        public Task UploadVmdFile(BackupIdentifier backupId, Path filePath, string newFileName, CancellationToken cancellationToken)
        {
            return UploadFile(filePath, cancellationToken, VmdPath(backupId) / (Path.Component)newFileName);
        }

        public Task DeleteVmdFolderInContainer(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            return ModifyTopLevel(t => Task.FromResult(t.DeleteDirectoryAtPath(VmdPath(backupId))), cancellationToken);
        }

        public async Task CreateBackup(BackupIdentifier backupId, IEnumerable<Traverser.Traverser> traversers, IReadOnlyDictionary<string, IFileUpdateIdProvider> fileUpdateIdProviders,
            Func<Path, Path> pathTranslator, Func<Path, Path> pathReverseTranslator, IDictionary<string, string> backupProperties, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            _eventLog.OnNext($"Creating backup {backupId}");
            var uploader = new CloudUploader(coordinator, w => _warnings.OnNext(w));
            var internalOptions = coordinator.Options.InternalOptions;
            var semaphores = new LazyList<SemaphoreSlim>(() => Enumerable.Repeat(0, int.MaxValue).Select(i => new SemaphoreSlim(Math.Max(1, internalOptions.MaxDirectoryWidth))));
            var previousBackupsTask = PreviousBackups(cancellationToken);
            var backupVolumesPath = BackupPath(backupId) / volumesSubdirectory;
            var volumes = new List<CloudFileRecordForVolume>();
            var maxTasks = Math.Max(1, internalOptions.MaxFileConcurrentTasks);
            using (var taskSemaphore = new SemaphoreSlim(maxTasks, maxTasks))
            {
                foreach (var traverser in traversers)
                {
                    volumes.Add(await BackupTraverserItems(BackupPhase.ReportSkippedFiles, traverser, pathReverseTranslator, cancellationToken, uploader,
                        previousBackupsTask, backupVolumesPath, semaphores, Progress, taskSemaphore));
                }
            }

            var properties = _pendingProperties.GetOrAdd(backupId, id => PropertiesObj.CreateDefault());
            if (!properties.HasProperty(StartTimeKey))
            {
                properties.SetProperty(StartTimeKey, FormatTime(backupId.StartTime));
            }
            foreach (var property in backupProperties ?? new Dictionary<string, string>())
            {
                properties.SetProperty(property.Key, property.Value);
            }
            properties.SetProperty(EndTimeKey, FormatTime(DateTimeEx.UtcNow));

            await ModifyTopLevel(async topLevel =>
            {
                foreach (var volume in volumes)
                {
                    topLevel = topLevel.AddDirectoryAtPath(volume.BackupPath, FileIdentifier.Default, volume.CloudFileRecord.ChunkId, cancellationToken);
                }
                topLevel = topLevel.EnsureDirectoryExistsAtPath(backupVolumesPath, backupId.StartTime);
                topLevel = await AddPropertiesFile(topLevel, backupId, properties, cancellationToken);
                using (var ms = new MemoryStream())
                {
                    uploader.UsedChunks.WriteToStream(ms);
                    topLevel = await AddStreamAsFile(topLevel, BackupPath(backupId) / hashFilterFileName, ms, DateTimeEx.UtcNow, cancellationToken, TransferStats2.Empty);
                }
                return topLevel;
            }, cancellationToken);
            _pendingProperties.TryRemove(backupId, out _);
            _eventLog.OnNext($"Backup {backupId} created in {stopwatch.Elapsed}");
        }

        /// <summary>
        /// The volumes folders of the earlier backups the engine chose, newest first, as baselines
        /// (each volume is looked up in them by its relative path, as it is stored).
        /// </summary>
        private async Task<IEnumerable<CloudTraverser>> PreviousBackups(CancellationToken cancellationToken)
        {
            var result = new List<CloudTraverser>();
            foreach (var backupId in _usedBackups)
            {
                var backup = (await GetTraverserAtPath(BackupPath(backupId) / volumesSubdirectory, cancellationToken, true)).FromMaybe(null);
                if (backup != null)
                {
                    result.Add(backup);
                }
            }
            return result;
        }

        #endregion

        #region Delete and garbage collection

        public Task DeleteBackup(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            _eventLog.OnNext($"Deleting backup {backupId}");
            return ModifyTopLevel(t => Task.FromResult(t.DeleteDirectoryAtPath(BackupPath(backupId))), cancellationToken);
        }

        /// <summary>
        /// Every object the tree uses: directory records, chunk lists and chunks.
        /// </summary>
        private async Task CollectUsedHashes(CloudTraverser directory, ConcurrentDictionary<ChunkHash, bool> used, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            used[await directory.DirectoryHash] = true;
            var record = await directory.CloudDirectoryRecord;
            if (record.NtfsStreamsHash.HasValue())
            {
                used[record.NtfsStreamsHash] = true;
            }
            foreach (var file in record.Files)
            {
                if (file.ChunkId.IsDefault())
                {
                    continue;
                }
                used[file.FileHash] = true;
                if (!file.IsCompact)
                {
                    var chunkList = await coordinator.ReadChunkList(file.ChunkId, cancellationToken);
                    foreach (var hash in chunkList.ChunkHashes)
                    {
                        used[hash] = true;
                    }
                }
            }
            foreach (var subdirectory in await directory.GetCloudDirectories())
            {
                await CollectUsedHashes(subdirectory, used, cancellationToken);
            }
        }

        /// <summary>
        /// Deletes the chunks no backup uses any more. fReportStats gets the number of chunks in the
        /// container, of unused ones, the seconds taken and the number deleted. Chunks still locked
        /// by immutability are kept. The time limit stops deleting, not the check.
        /// </summary>
        public async Task GarbageCollect(CancellationToken cancellationToken, TimeSpan timeout, Action<int, int, double, int> fReportStats = null)
        {
            var stopwatch = Stopwatch.StartNew();
            var used = new ConcurrentDictionary<ChunkHash, bool>();
            await CollectUsedHashes(await GetTopLevel(cancellationToken), used, cancellationToken);
            var all = new ConcurrentDictionary<ChunkHash, CloudObjectMetadata>();
            await coordinator.ListChunkHashes(cancellationToken, ListObjectsAsyncKind.Default, true, (h, m) => all[h] = m);
            var now = DateTimeEx.UtcNow;
            var unused = all.Where(kv => !used.ContainsKey(kv.Key) && !_topLevelChunks.Contains(kv.Key)).ToList();
            var deletable = unused.Where(kv => !coordinator.IsImmutabilityEnabled || kv.Value == null || kv.Value.RetainUntilDate <= now)
                .Select(kv => kv.Key).ToList();
            var deleted = 0;
            foreach (var batch in deletable.Select((h, i) => new { h, i }).GroupBy(x => x.i / 1000, x => x.h))
            {
                if (timeout > TimeSpan.Zero && stopwatch.Elapsed > timeout)
                {
                    _eventLog.OnNext("Garbage collection stopped: time limit reached");
                    break;
                }
                await coordinator.DeleteChunks(batch, cancellationToken);
                deleted += batch.Count();
            }
            _eventLog.OnNext($"Garbage collection: {all.Count} chunks, {unused.Count} unused, {deleted} deleted in {stopwatch.Elapsed}");
            fReportStats?.Invoke(all.Count, unused.Count, stopwatch.Elapsed.TotalSeconds, deleted);
        }

        public async Task<IEnumerable<string>> ListChunkObjectNames(CancellationToken cancellationToken)
        {
            return (await coordinator.ListChunkHashes(cancellationToken)).Select(CloudCoordinator.HashToObjectName).ToList();
        }

        /// <summary>
        /// The retain-until dates of the objects a backup's tree uses and the number of objects
        /// that had none. With noFiles only the directory records are read.
        /// </summary>
        private async Task<Tuple<DateTime[], int>> GetRetainUntilDateArrayForBackup(BackupIdentifier backupId, CancellationToken cancellationToken, bool noFiles)
        {
            var backup = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, false)).FromMaybe(null);
            if (backup == null || !coordinator.IsImmutabilityEnabled)
            {
                return Tuple.Create(new DateTime[0], 0);
            }
            var used = new ConcurrentDictionary<ChunkHash, bool>();
            if (noFiles)
            {
                used[await backup.DirectoryHash] = true;
            }
            else
            {
                await CollectUsedHashes(backup, used, cancellationToken);
            }
            var dates = new List<DateTime>();
            var missing = 0;
            foreach (var hash in used.Keys)
            {
                var metadata = await coordinator.Container.GetObjectMetadataAsync(new CloudObjectName(hash), cancellationToken);
                if (metadata == null || metadata.RetainUntilDate == default(DateTime))
                {
                    missing++;
                }
                else
                {
                    dates.Add(metadata.RetainUntilDate);
                }
            }
            return Tuple.Create(dates.ToArray(), missing);
        }

        public async Task<DateTime> GetMaxRetainUntilDateForBackup(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            var dates = (await GetRetainUntilDateArrayForBackup(backupId, cancellationToken, false)).Item1;
            return dates.Length == 0 ? default(DateTime) : CloudProperties.GetMaxRetainUntilDate(dates);
        }

        #endregion

        #region Restore and download

        private async Task WriteFileContent(CloudFileRecord record, Stream output, CancellationToken cancellationToken)
        {
            if (record.ChunkId.IsDefault())
            {
                return;
            }
            var chunkIds = record.IsCompact
                ? new[] { record.ChunkId }
                : (await coordinator.ReadChunkList(record.ChunkId, cancellationToken)).ChunkIdsAndInfo.OrderBy(c => c.Offset).Select(c => c.ChunkId).ToArray();
            foreach (var chunkId in chunkIds)
            {
                using (var chunk = await coordinator.DownloadChunk(chunkId, cancellationToken))
                {
                    await chunk.CopyToAsync(output);
                }
            }
        }

        public async Task<Maybe<Traverser.Traverser>> GetBackupTraverserVolumes(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            var traverser = (await GetTraverserAtPath(BackupPath(backupId) / volumesSubdirectory, cancellationToken, true)).FromMaybe(null);
            return traverser;
        }

        public async Task<Maybe<Traverser.Traverser>> GetBackupTraverserRoot(BackupIdentifier backupId, CancellationToken cancellationToken)
        {
            var traverser = (await GetTraverserAtPath(BackupPath(backupId), cancellationToken, true)).FromMaybe(null);
            return traverser;
        }

        public async Task<ChunkHash> GetTopLevelFileHash(BackupIdentifier backupId, Path.Component name, CancellationToken cancellationToken)
        {
            var record = await GetFileAtPath(BackupPath(backupId) / name, cancellationToken);
            return record == null ? ChunkHash.Default : record.FileHash;
        }

        public async Task<bool> CatalogueExistsInContainer(BackupIdentifier id, CancellationToken cancellationToken)
        {
            return await GetFileAtPath(CataloguePath(id), cancellationToken) != null;
        }

        private async Task DownloadSingleFile(Path cloudPath, Path targetPath, CancellationToken cancellationToken)
        {
            var record = await GetFileAtPath(cloudPath, cancellationToken);
            if (record == null)
            {
                throw new FileNotFoundException($"'{cloudPath}' is not in the backup.", cloudPath.ToString());
            }
            var downloader = new CloudDownloader(coordinator, new Replicator.Options(), null);
            await downloader.DownloadFile(targetPath, record, cancellationToken, Progress);
        }

        public async Task DownloadFile(BackupIdentifier backupId, Path relativeFilePath, Path downloadLocation, CancellationToken cancellationToken)
        {
            await DownloadSingleFile(BackupPath(backupId) / relativeFilePath, downloadLocation / relativeFilePath.FileName, cancellationToken);
        }

        public async Task DownloadFileCatalogue(BackupIdentifier backupId, Path cataloguePath, CancellationToken cancellationToken)
        {
            await DownloadSingleFile(CataloguePath(backupId), cataloguePath, cancellationToken);
            BackupCataloguePath = cataloguePath;
        }

        public async Task DownloadFileCatalogues(IEnumerable<BackupIdentifier> backups, string catalogueRootPath)
        {
            var root = Path.FromString(catalogueRootPath);
            foreach (var backupId in backups)
            {
                if (await CatalogueExistsInContainer(backupId, CancellationToken.None))
                {
                    await DownloadFileCatalogue(backupId, root / ToComponent(backupId.ToString() + ".bac"), CancellationToken.None);
                }
            }
        }

        public async Task RestoreFullBackup(BackupIdentifier backupId, Path targetDirectory, CancellationToken cancellationToken)
        {
            var volumes = (await GetTraverserAtPath(BackupPath(backupId) / volumesSubdirectory, cancellationToken, false)).FromMaybe(null);
            if (volumes == null)
            {
                throw new InvalidOperationException($"The backup {backupId} is not in the container.");
            }
            await DownloadDeletedItems(cancellationToken, backupId, new[] { new DownloadTask(targetDirectory, volumes) });
        }

        /// <summary>
        /// Restores each selected path (a directory or a file) of the backup to its restore path.
        /// </summary>
        public async Task RestoreSelected(BackupIdentifier backupId, IEnumerable<RestoreTask> restoreTasks, CancellationToken cancellationToken, Path tempFolderPath)
        {
            var volumesPath = BackupPath(backupId) / volumesSubdirectory;
            var downloadTasks = new List<DownloadTask>();
            foreach (var restoreTask in restoreTasks)
            {
                var backupPath = volumesPath / BackupVolumeRelativePath(restoreTask.OriginalPath);
                var directory = (await GetTraverserAtPath(backupPath, cancellationToken, true)).FromMaybe(null);
                if (directory != null)
                {
                    downloadTasks.Add(new DownloadTask(restoreTask.RestorePath, directory));
                    continue;
                }
                var parent = (await GetTraverserAtPath(backupPath.Parent, cancellationToken, true)).FromMaybe(null);
                var file = parent == null ? null : (await parent.GetFile(backupPath.FileName, true)).FromMaybe(null);
                if (file == null)
                {
                    _warnings.OnNext(new PathWarningException(restoreTask.OriginalPath, "'{0}' is not in the backup.", cancellationToken));
                    continue;
                }
                if (restoreTask.Filter == null || restoreTask.Filter.FilterFile(restoreTask.OriginalPath.Parent, file.FileName, file.FileInfo))
                {
                    downloadTasks.Add(new DownloadTask(restoreTask.RestorePath.Parent, parent, file));
                }
            }
            await DownloadDeletedItems(cancellationToken, backupId, downloadTasks, tempFolderPath);
        }

        private async Task<List<Path>> DownloadVmdFiles(BackupIdentifier backupId, Func<CloudFileRecord, bool> select, Path restorePath, CancellationToken cancellationToken)
        {
            var vmd = (await GetTraverserAtPath(VmdPath(backupId), cancellationToken, true)).FromMaybe(null);
            var downloaded = new List<Path>();
            if (vmd == null)
            {
                return downloaded;
            }
            var downloader = new CloudDownloader(coordinator, Options, null);
            foreach (var file in (await vmd.GetCloudFiles()).Where(select))
            {
                var target = restorePath / file.FileName;
                await downloader.DownloadFile(target, file, cancellationToken, Progress);
                downloaded.Add(target);
            }
            return downloaded;
        }

        public async Task RestoreArtefactsForSelected(BackupIdentifier backupId, CancellationToken cancellationToken, Path restorePath)
        {
            var files = await DownloadVmdFiles(backupId, f => f.FileName.Name.StartsWith(ArtefactsFilePrefix, StringComparison.OrdinalIgnoreCase), restorePath, cancellationToken);
            BackupArtefactsPath = files.FirstOrDefault();
        }

        public async Task RestoreVmdsForSelected(BackupIdentifier backupId, CancellationToken cancellationToken, Path restorePath)
        {
            var files = await DownloadVmdFiles(backupId, f => !f.FileName.Name.StartsWith(ArtefactsFilePrefix, StringComparison.OrdinalIgnoreCase), restorePath, cancellationToken);
            RestoredVMDs.AddRange(files);
        }

        #endregion

        #region Tests

        public async Task SanityTest(BackupIdentifier backupId)
        {
            var backup = (await GetTraverserAtPath(BackupPath(backupId), CancellationToken.None, false)).FromMaybe(null);
            if (backup == null)
            {
                throw new InvalidOperationException($"The backup {backupId} is not in the container.");
            }
            await backup.SanityTest();
        }

        public Task IntegrityTest(CancellationToken cancellationToken)
        {
            return new CloudTesting(this).IntegrityTest(cancellationToken);
        }

        #endregion

        public void Dispose()
        {
            _eventLog.OnCompleted();
            _verboseEventLog.OnCompleted();
            _veryVerboseEventLog.OnCompleted();
            _warnings.OnCompleted();
            coordinator.Dispose();
            _topLevelLock.Dispose();
        }
    }
}
