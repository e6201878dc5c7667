using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Stores and fetches the content-addressed objects of a cloud backup container: file chunks,
    /// chunk lists and directory records. Every object is compressed and then encrypted with the
    /// container's key, and is named by the keyed hash of its plain bytes, so a chunk already in
    /// the container is never uploaded again.
    /// </summary>
    internal class CloudCoordinator : IDisposable
    {
        private readonly ICanGetCloudImmutabilitySettings _immutabilitySettings;
        private readonly ICanGetCloudThrottleSettings _throttleSettings;
        /// <summary>
        /// Chunks known to be in the container, with the task that put or found them there, so
        /// that two files holding the same chunk upload it once.
        /// </summary>
        private readonly ConcurrentDictionary<ChunkHash, Lazy<Task<ChunkIdentifier>>> _knownChunks = new ConcurrentDictionary<ChunkHash, Lazy<Task<ChunkIdentifier>>>();
        private readonly SemaphoreSlim _uploadSemaphore;
        private readonly SemaphoreSlim _downloadSemaphore;

        public CloudCoordinator(ICloudFileContainerAsync container, FileStreamer fileStreamer, ICloudDirectoriesOptions options, ICanGetCloudThrottleSettings throttleSettings, ICanGetCloudImmutabilitySettings immutabilitySettings)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
            FileStreamer = fileStreamer ?? throw new ArgumentNullException(nameof(fileStreamer));
            Options = options ?? throw new ArgumentNullException(nameof(options));
            _throttleSettings = throttleSettings;
            _immutabilitySettings = immutabilitySettings;
            var maxUploads = Math.Max(1, options.InternalOptions.MaxParallelUploads);
            var maxDownloads = Math.Max(1, options.InternalOptions.MaxParallelDownloads);
            _uploadSemaphore = new SemaphoreSlim(maxUploads, maxUploads);
            _downloadSemaphore = new SemaphoreSlim(maxDownloads, maxDownloads);
        }

        public ICloudFileContainerAsync Container { get; }

        public FileStreamer FileStreamer { get; }

        public ICloudDirectoriesOptions Options { get; }

        public bool IsImmutabilityEnabled => _immutabilitySettings != null && _immutabilitySettings.IsImmutabilityEnabled();

        public ICanGetCloudImmutabilitySettings ImmutabilitySettings => _immutabilitySettings;

        public ICanGetCloudThrottleSettings ThrottleSettings => _throttleSettings;

        public CloudRootObjectArgs GetCloudRootObjectArgs(CancellationToken cancellationToken)
        {
            return new CloudRootObjectArgs(Container, cancellationToken, _immutabilitySettings);
        }

        public static string HashToObjectName(ChunkHash hash)
        {
            return CloudProperties.HashToObjectName(hash.ToHashString());
        }

        /// <summary>
        /// The chunk hash an object name stands for, or Nothing for names outside the chunk folder.
        /// </summary>
        public static Functional.Maybe<ChunkHash> ObjectNameToHash(string objectName)
        {
            var hashString = CloudProperties.ObjectNameToHash(objectName);
            if (hashString == null || hashString.Length != ChunkHash.Length * 2 || !hashString.All(Uri.IsHexDigit))
            {
                return Functional.Maybe<ChunkHash>.Nothing;
            }
            return Functional.Maybe<ChunkHash>.Just(new ChunkHash(hashString));
        }

        /// <summary>
        /// Makes sure the chunk with this hash is in the container, uploading chunkStream when it
        /// is not, and returns its identifier. The stream is disposed afterwards unless leaveOpen.
        /// </summary>
        public async Task<ChunkIdentifier> SynchroniseChunk(FileIdentifier fileId, ChunkHash hash, CancellationToken cancellationToken, TransferStats2 stats, MemoryStream chunkStream, bool leaveOpen)
        {
            if (chunkStream == null) throw new ArgumentNullException(nameof(chunkStream));
            var originalSize = (int)chunkStream.Length;
            var uploadedHere = false;
            var entry = _knownChunks.GetOrAdd(hash, h => new Lazy<Task<ChunkIdentifier>>(async () =>
            {
                // Some containers throw for the metadata of a missing object, so existence is
                // asked first.
                if (await Container.ObjectExistsAsync(new CloudObjectName(h), true, cancellationToken))
                {
                    var existing = await Container.GetObjectMetadataAsync(new CloudObjectName(h), cancellationToken);
                    return new ChunkIdentifier(h, originalSize, (int)existing.Size, existing.HashMD5, existing.VersionId);
                }
                uploadedHere = true;
                return await UploadChunk(h, chunkStream, cancellationToken, stats);
            }));
            try
            {
                var chunkId = await entry.Value;
                if (!uploadedHere)
                {
                    UpdateStats(stats, s => s.ProcessedSize += (ulong)originalSize);
                }
                return chunkId;
            }
            catch
            {
                // A failed upload is forgotten so a later attempt can try again.
                _knownChunks.TryRemove(hash, out _);
                throw;
            }
            finally
            {
                if (!leaveOpen)
                {
                    chunkStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Confirms that a chunk a previous backup stored is still in the container and returns
        /// its identifier; nothing is uploaded.
        /// </summary>
        public async Task<ChunkIdentifier> SynchroniseChunk(FileIdentifier fileId, ChunkIdentifier chunkId, CancellationToken cancellationToken, TransferStats2 stats)
        {
            var entry = _knownChunks.GetOrAdd(chunkId.Hash, h => new Lazy<Task<ChunkIdentifier>>(async () =>
            {
                if (!await Container.ObjectExistsAsync(chunkId, true, cancellationToken))
                {
                    throw new FileNotFoundException($"The chunk {chunkId} is missing from the container.", HashToObjectName(chunkId.Hash));
                }
                return chunkId;
            }));
            try
            {
                var result = await entry.Value;
                UpdateStats(stats, s => s.ProcessedSize += (ulong)chunkId.OriginalSize);
                return result;
            }
            catch
            {
                _knownChunks.TryRemove(chunkId.Hash, out _);
                throw;
            }
        }

        private async Task<ChunkIdentifier> UploadChunk(ChunkHash hash, MemoryStream chunkStream, CancellationToken cancellationToken, TransferStats2 stats)
        {
            var originalSize = (int)chunkStream.Length;
            var chunkData = new ChunkData(hash, chunkStream, true);
            await _uploadSemaphore.WaitAsync(cancellationToken);
            try
            {
                await chunkData.Transform(hash, FileStreamer, cancellationToken, true, true);
                var hashMD5 = chunkData.GetHashMD5();
                var transformedSize = chunkData.TransformedSize;
                var retainUntilDate = IsImmutabilityEnabled
                    ? CloudProperties.AddDaysToRetainUntilDate(DateTimeEx.UtcNow, _immutabilitySettings.ImmutabilityRetentionDays ?? 0)
                    : default(DateTime);
                var metadata = await Container.CreateObjectAsync(HashToObjectName(hash),
                    new CreateObjectAsyncArgs(chunkData.TransformedStream, false, hashMD5, retainUntilDate), cancellationToken);
                UpdateStats(stats, s =>
                {
                    s.TransferredChunks++;
                    s.ProcessedSize += (ulong)originalSize;
                    s.TransferredSize += (ulong)originalSize;
                    s.ActualTransferredSize += (ulong)transformedSize;
                });
                return new ChunkIdentifier(hash, originalSize, transformedSize, hashMD5, metadata?.VersionId);
            }
            finally
            {
                chunkData.Cleanup();
                _uploadSemaphore.Release();
            }
        }

        /// <summary>
        /// Adds the counts to a file's stats as a delta, so its progress passes them on to the
        /// volume's and the overall totals.
        /// </summary>
        internal static void UpdateStats(TransferStats2 stats, Action<TransferStats2> update)
        {
            if (stats == null || stats.IsEmpty)
            {
                return;
            }
            var delta = new TransferStats2();
            update(delta);
            stats.AddDelta(delta);
        }

        /// <summary>
        /// Downloads a chunk and returns its plain bytes, positioned at the start.
        /// </summary>
        public async Task<MemoryStream> DownloadChunk(ChunkIdentifier chunkId, CancellationToken cancellationToken)
        {
            var hash = chunkId.Hash;
            var stored = new MemoryStream();
            await _downloadSemaphore.WaitAsync(cancellationToken);
            try
            {
                await Container.GetObjectAsync(chunkId, stored, cancellationToken);
            }
            catch
            {
                stored.Dispose();
                throw;
            }
            finally
            {
                _downloadSemaphore.Release();
            }
            var decrypted = await FileStreamer.DecryptChunkAsync(hash, stored, cancellationToken, false);
            var plain = await FileStreamer.DecompressChunkAsync(hash, decrypted, cancellationToken, false);
            plain.Position = 0;
            return plain;
        }

        public Task<MemoryStream> DownloadChunk(ChunkHash hash, CancellationToken cancellationToken)
        {
            return DownloadChunk(new ChunkIdentifier(hash), cancellationToken);
        }

        /// <summary>
        /// Reads the chunk list of a non-compact file. With a chunk cache, the list's bytes are
        /// kept there for other readers.
        /// </summary>
        public async Task<CloudFileChunkList> ReadChunkList(ChunkIdentifier chunkId, CancellationToken cancellationToken, TransferStats2 stats = null, ChunkCache chunkCache = null)
        {
            byte[] bytes;
            if (chunkCache != null)
            {
                bytes = await chunkCache.GetOrAdd(chunkId.Hash, DownloadBytes(chunkId, cancellationToken), false);
            }
            else
            {
                bytes = await DownloadBytes(chunkId, cancellationToken);
            }
            UpdateStats(stats, s => s.ProcessedSize += (ulong)bytes.Length);
            using (var ms = new MemoryStream(bytes))
            {
                return CloudFileChunkList.FromStream(ms, this);
            }
        }

        public Task<CloudFileChunkList> ReadChunkList(ChunkHash hash, CancellationToken cancellationToken, TransferStats2 stats = null, ChunkCache chunkCache = null)
        {
            return ReadChunkList(new ChunkIdentifier(hash), cancellationToken, stats, chunkCache);
        }

        private async Task<byte[]> DownloadBytes(ChunkIdentifier chunkId, CancellationToken cancellationToken)
        {
            using (var ms = await DownloadChunk(chunkId, cancellationToken))
            {
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Stores the chunk list of a non-compact file and returns the list's identifier.
        /// </summary>
        public async Task<ChunkIdentifier> WriteChunkList(CloudFileChunkList chunkList, FileIdentifier fileId, CancellationToken cancellationToken, TransferStats2 stats)
        {
            var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
            {
                chunkList.WriteToBinary(bw);
            }
            ms.Position = 0;
            var hash = FileStreamer.ComputeHash(ms);
            // The list is none of the file's chunks or bytes: only what its upload sent counts.
            var listStats = new TransferStats2();
            var chunkId = await SynchroniseChunk(fileId, hash, cancellationToken, listStats, ms, false);
            UpdateStats(stats, s => s.ActualTransferredSize = listStats.ActualTransferredSize);
            return chunkId;
        }

        /// <summary>
        /// Hashes of every chunk object in the container.
        /// </summary>
        public async Task<IEnumerable<ChunkHash>> ListChunkHashes(CancellationToken cancellationToken)
        {
            var hashes = new ConcurrentBag<ChunkHash>();
            await ListChunkHashes(cancellationToken, ListObjectsAsyncKind.Default, true, (h, metadata) => hashes.Add(h));
            return hashes.Distinct().ToList();
        }

        public async Task ListChunkHashes(CancellationToken cancellationToken, ListObjectsAsyncKind listKind, bool threadSafe, Action<ChunkHash, CloudObjectMetadata> resultHandler)
        {
            var token = CloudHelper.CreateListObjectsAsyncToken((name, metadata) =>
            {
                var hash = ObjectNameToHash(name);
                if (hash.HasValue)
                {
                    resultHandler(hash.Single(), metadata);
                }
            }, threadSafe, true);
            await Container.ListObjectsAsync(CloudProperties.ChunksPrefix, cancellationToken, listKind, token);
        }

        /// <summary>
        /// Lists the chunk hashes with their stored sizes (or CloudHelper.ObjectFound when sizes
        /// are not asked for).
        /// </summary>
        public Task ListChunkHashes(CancellationToken cancellationToken, Action<ChunkHash, long> resultHandler, bool loadChunkSizes)
        {
            return ListChunkHashes(cancellationToken, ListObjectsAsyncKind.Default, true,
                (h, metadata) => resultHandler(h, loadChunkSizes && metadata != null ? metadata.Size : CloudHelper.ObjectFound));
        }

        /// <summary>
        /// Deletes chunk objects; forgets them first so no later backup counts on them.
        /// </summary>
        public async Task DeleteChunks(IEnumerable<ChunkHash> hashes, CancellationToken cancellationToken)
        {
            var names = hashes.Select(h =>
            {
                _knownChunks.TryRemove(h, out _);
                return new CloudObjectName(h);
            }).ToList();
            if (names.Count == 0)
            {
                return;
            }
            await CloudHelper.DeleteObjectsAsync(Container, names, CloudHelper.CreateDeleteObjectsAsyncToken(), cancellationToken);
        }

        /// <summary>
        /// Checks that the object behind a restored item is present with the stored size and,
        /// under immutability, still locked. Failures are logged against path when logErrors.
        /// </summary>
        public async Task<bool> TestMetadataSimple(Path path, FileIdentifier fileId, ChunkIdentifier chunkId, CancellationToken cancellationToken, bool logErrors)
        {
            if (chunkId.IsDefault())
            {
                return true;
            }
            string problem = null;
            var metadata = await Container.ObjectExistsAsync(chunkId, true, cancellationToken)
                ? await Container.GetObjectMetadataAsync(chunkId, cancellationToken)
                : null;
            if (metadata == null || !CloudHelper.ObjectExistsStrong(metadata))
            {
                problem = "object missing";
            }
            else if (chunkId.SizeOnStorage > 0 && metadata.Size != chunkId.SizeOnStorage)
            {
                problem = $"size {metadata.Size} != {chunkId.SizeOnStorage}";
            }
            else if (IsImmutabilityEnabled && metadata.RetainUntilDate < DateTimeEx.UtcNow)
            {
                problem = $"retain-until date {CloudProperties.RetainUntilDateToString(metadata.RetainUntilDate)} has passed";
            }
            if (problem != null && logErrors)
            {
                EventLog.LogError(ErrorLevel.Warning, nameof(CloudCoordinator), "", $"Metadata test failed for '{path}' ({chunkId}): {problem}");
            }
            return problem == null;
        }

        /// <summary>
        /// Checks the key and root objects: both present and, under immutability, locked for now.
        /// </summary>
        public async Task<bool> TestMetadataRootObjects(Path path, CancellationToken cancellationToken)
        {
            var args = GetCloudRootObjectArgs(cancellationToken);
            if (!await CloudRootObject.IsInitialized(args) || !await CloudRootObject.HasRootObject(args))
            {
                EventLog.LogError(ErrorLevel.Warning, nameof(CloudCoordinator), "", $"Metadata test failed for '{path}': root objects missing");
                return false;
            }
            if (!IsImmutabilityEnabled)
            {
                return true;
            }
            var notMatched = await CloudRootObject.CheckRetainUntilDateForTopObjects(args, DateTimeEx.UtcNow);
            if (!string.IsNullOrEmpty(notMatched))
            {
                EventLog.LogError(ErrorLevel.Warning, nameof(CloudCoordinator), "", $"Metadata test failed for '{path}': {notMatched} is not locked");
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            _uploadSemaphore.Dispose();
            _downloadSemaphore.Dispose();
        }
    }
}
