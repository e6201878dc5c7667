/*
 * Provides two sources of chunks for syncing one file. SourceSyncNonCompactFileContext cuts a live
 * file stream into chunks with Chunker, hashes each chunk's data and uploads its stream. It
 * records each finished chunk id by offset in a list the caller owns. SyncNonCompactFileContext
 * replays an existing chunk list and reuses the stored hashes and chunk ids without reading any
 * data. A caller pulls items through Next, uses GetHashFunc and GetSyncChunkFunc for each one, and
 * shares the supplied semaphore as SyncSemaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    class SourceSyncNonCompactFileContext : ISyncNonCompactFileContext<ChunkAndInfo>
    {
        readonly CloudCoordinator _coordinator;
        readonly Stream _fileStream;
        /// <summary>
        /// Caller-owned; OnCompletedChunk fills it keyed by chunk offset, so it ends in file order
        /// whatever order chunks complete in.
        /// </summary>
        readonly SortedList<long, ChunkIdAndInfo> _chunkIdsAndInfo;
        readonly Func<int, Unit> _fThrowErrorOnceOnChunkSourceRead;
        readonly SemaphoreSlim _semaphore;
        readonly FileIdentifier _fileId;
        /// <summary>
        /// These scratch buffers are reused by every Next call, together with _chunkNumber, so Next
        /// calls on one instance must not overlap.
        /// </summary>
        readonly byte[] _bufferWindow;
        readonly byte[] _bufferMinChunk;

        int _chunkNumber;

        public string NameForLog => "SOURCE";
        public SemaphoreSlim SyncSemaphore => _semaphore;

        public SourceSyncNonCompactFileContext(CloudCoordinator coordinator, FileIdentifier fileId, Stream fileStream, SemaphoreSlim semaphore, SortedList<long, ChunkIdAndInfo> chunkIdsAndInfo, Func<int, Unit> fThrowErrorOnceOnChunkSourceRead)
        {
            if (coordinator == null) throw new ArgumentNullException(nameof(coordinator));
            if (fileStream == null) throw new ArgumentNullException(nameof(fileStream));
            if (semaphore == null) throw new ArgumentNullException(nameof(semaphore));
            if (chunkIdsAndInfo == null) throw new ArgumentNullException(nameof(chunkIdsAndInfo));
            if (fThrowErrorOnceOnChunkSourceRead == null) throw new ArgumentNullException(nameof(fThrowErrorOnceOnChunkSourceRead));

            _coordinator = coordinator;
            _fileId = fileId;
            _fileStream = fileStream;
            _semaphore = semaphore;
            _chunkIdsAndInfo = chunkIdsAndInfo;
            _fThrowErrorOnceOnChunkSourceRead = fThrowErrorOnceOnChunkSourceRead;

            _chunkNumber = 0;

            _bufferWindow = new byte[Chunker.WindowSize];
            _bufferMinChunk = new byte[Chunker.MinChunkSize];
        }

        public async Task<Tuple<Maybe<ChunkAndInfo>, bool>> Next(CancellationToken cancellationToken)
        {
            try
            {
                // Invoked with the index of the chunk about to be read, before any data is taken
                // from the stream.
                _fThrowErrorOnceOnChunkSourceRead(_chunkNumber);
                var result = await Chunker.GetChunk(_fileStream, _chunkNumber, cancellationToken, _bufferWindow, _bufferMinChunk);

                // Incremented only after a successful read, so a failed read leaves the same index
                // for the next call.
                _chunkNumber++;
                return result;
            }
            catch (BackupReadException backupReadException)
            {
                backupReadException.LogError(errorLevel: ErrorLevel.Error);
                // Read errors from the backup source are logged, then rethrown as retryable cloud
                // errors with the original kept as the inner exception.
                throw new Cloud.Exceptions.RetryableCloudException(backupReadException.Message, backupReadException);
            }
        }

        public void OnCompletedChunk(ChunkIdentifier chunkId, ChunkAndInfo chunkAndInfo)
        {
            // The lock serialises concurrent completions; Add throws ArgumentException if two
            // chunks report the same offset.
            lock (_chunkIdsAndInfo)
            {
                _chunkIdsAndInfo.Add(chunkAndInfo.ChunkInfo.Offset, new ChunkIdAndInfo(chunkAndInfo.ChunkInfo, chunkId));
            }
        }

        public Func<ChunkHash> GetHashFunc(ChunkAndInfo chunkAndInfo)
        {
            // The hash is taken from the whole chunk stream (the hasher rewinds it), so the stream is
            // meant to stay usable for upload.
            return () => _coordinator.FileStreamer.ComputeHash(chunkAndInfo.ChunkStream);
        }

        public Func<ChunkHash, CancellationToken, Task<ChunkIdentifier>> GetSyncChunkFunc(ChunkAndInfo chunkAndInfo, TransferStats2 fileStats)
        {
            // The hash produced by GetHashFunc arrives as h and is passed on with the chunk's
            // stream for upload.
            return (h, c) => _coordinator.SynchroniseChunk(_fileId, h, c, fileStats, chunkAndInfo.ChunkStream, false);
        }
    }

    class SyncNonCompactFileContext : ISyncNonCompactFileContext<ChunkIdAndInfo>
    {
        readonly CloudCoordinator _coordinator;
        readonly FileIdentifier _fileId;
        readonly IEnumerator<ChunkIdAndInfo> _chunkIdsEnumerator;
        readonly SemaphoreSlim _semaphore;

        public string NameForLog => "CHUNKLIST";
        public SemaphoreSlim SyncSemaphore => _semaphore;

        public SyncNonCompactFileContext(CloudCoordinator coordinator, FileIdentifier fileId, CloudFileChunkList chunkList, SemaphoreSlim semaphore)
        {
            if (coordinator == null) throw new ArgumentNullException(nameof(coordinator));
            if (chunkList == null) throw new ArgumentNullException(nameof(chunkList));
            if (semaphore == null) throw new ArgumentNullException(nameof(semaphore));

            _coordinator = coordinator;
            _fileId = fileId;
            // The enumerator is taken once here, so one context instance walks the chunk list a
            // single time.
            _chunkIdsEnumerator = chunkList.ChunkIdsAndInfo.GetEnumerator();
            _semaphore = semaphore;
        }

        public Task<Tuple<Maybe<ChunkIdAndInfo>, bool>> Next(CancellationToken cancellationToken)
        {
            // The loop returns on its first pass: each call yields the next stored chunk with
            // false, and once the list is exhausted it yields Nothing with true.
            while (_chunkIdsEnumerator.MoveNext())
            {
                return Task.FromResult(Tuple.Create(Maybe<ChunkIdAndInfo>.Just(_chunkIdsEnumerator.Current), false));
            }
            return Task.FromResult(Tuple.Create(Maybe<ChunkIdAndInfo>.Nothing, true));
        }

        /// <summary>
        /// There is nothing to record, because the ids already come from the chunk list.
        /// </summary>
        public void OnCompletedChunk(ChunkIdentifier chunkId, ChunkIdAndInfo chunkIdAndInfo)
        {
        }

        public Func<ChunkHash> GetHashFunc(ChunkIdAndInfo chunkIdAndInfo)
        {
            // The stored hash is reused and no chunk data is read.
            return () => chunkIdAndInfo.ChunkId.Hash;
        }

        public Func<ChunkHash, CancellationToken, Task<ChunkIdentifier>> GetSyncChunkFunc(ChunkIdAndInfo chunkIdAndInfo, TransferStats2 fileStats)
        {
            // The hash argument h is ignored, and the stored chunk id is synced instead.
            return (h, c) => _coordinator.SynchroniseChunk(_fileId, chunkIdAndInfo.ChunkId, c, fileStats);
        }
    }
}
