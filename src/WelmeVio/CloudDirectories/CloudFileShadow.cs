/*
 * Keeps chunks of a download that arrive ahead of the data file's write position in a side file,
 * then copies them into the data file once the position reaches them. The constructor gives each
 * chunk's data-file offset a fixed slot in the side file, laid out in reverse chunk order, and
 * then creates the side file. WriteChunkToShadow fills a slot. TryWriteShadowedChunks drains slots
 * while the data stream's position matches a shadowed chunk, and each drained chunk truncates the
 * side file. UseDataFileStream must be called before draining, since the drain loop reads that
 * stream's position. Dispose logs statistics and deletes the side file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.CloudDirectories
{
    class CloudFileShadow : ICloudFileShadow, ILogCategory, IDisposable
    {
        const string ShadowFileSuffix = ".shdw";

        /// <summary>
        /// Keyed by a chunk's offset in the data file. Every chunk given to the constructor has an
        /// entry, shadowed or not, so a lookup by the data stream's position finds the next chunk
        /// in sequence.
        /// </summary>
        readonly ConcurrentDictionary<long, ShadowChunkInfo> _shadowedChunks = new ConcurrentDictionary<long, ShadowChunkInfo>();

        readonly SemaphoreSlim
            _shadowFileSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Number of chunks now held in the shadow file. It goes up on each shadow write and goes
        /// down only when a chunk still marked shadowed leaves the shadow.
        /// </summary>
        volatile int
            _outOfSequenceChunkCount;

        Path
            _dataFilePath;

        Stream
            _dataFileStream;

        /// <summary>
        /// Per-stream statistics, cleared when UseDataFileStream swaps streams. The maximum is the
        /// peak of the current count, and the total counts every shadow write.
        /// </summary>
        int
            _maxNumberOfOOSChunks,
            _totalNumberOfOOSChunks;

        /// <summary>
        /// Largest shadow file position seen after a write. ResetStatistics does not clear it.
        /// </summary>
        long
            _maxShadowFileSize;

        string
            _logCategory;

        Path
            _shadowFilePath;

        Stream
            _shadowFileStream;

        /// <summary>
        /// _writingShadowedChunks makes a TryWriteShadowedChunks call return at once while a drain
        /// is already running. _cooperativeCopyFromShadow makes the drain loop yield the
        /// chunk-write semaphore between chunks.
        /// </summary>
        bool
            _writingShadowedChunks,
            _cooperativeCopyFromShadow;

        public CloudFileShadow(Path filePath,
            ICollection<ChunkHashAndInfo> chunkHashesAndInfo)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            if (chunkHashesAndInfo == null)
                throw new ArgumentNullException(nameof(chunkHashesAndInfo));

            // The instance hash code, as eight hex digits, tells log lines of separate instances
            // apart.
            _logCategory = typeof(CloudFileShadow).Name + string.Format(" {0:X8}", GetHashCode());
            _dataFilePath = filePath;
            // The field's own default, false, is the fallback when the setting is absent.
            _cooperativeCopyFromShadow = ConfigHelper.GetPropertyAsBool("", "CCCooperativeCopyFromShadow", _cooperativeCopyFromShadow);

            // The slot map is built before Open, and both complete before any chunk can be
            // written.
            PrepareShadowChunkList(chunkHashesAndInfo);

            Open();
        }

        public int OutOfSequenceChunkCount
        {
            get { return _outOfSequenceChunkCount; }
        }

        /// <summary>
        /// If a stream is already set, its statistics are logged and the counters cleared before
        /// the new stream replaces it. The slot map and the shadow file are kept.
        /// </summary>
        public void UseDataFileStream(Stream dataFileStream, WelmeVio.Traverser.FileInfo dataFileInfo)
        {
            if (dataFileStream == null)
                throw new ArgumentNullException(nameof(dataFileStream));

            if (_dataFileStream != null)
            {
                LogStatistics();
                ResetStatistics();
            }
            _dataFileStream = dataFileStream;
        }

        public async Task WriteChunkToShadow(DownloadedChunkHandlerArgs args)
        {
            if (args.CancellationToken.IsCancellationRequested)
                return;

            ChunkAndInfo chunkAndInfo = args.ChunkAndInfo;
            // The indexer throws KeyNotFoundException for an offset that was not passed to the
            // constructor.
            ShadowChunkInfo shadowChunkInfo = _shadowedChunks[chunkAndInfo.ChunkInfo.Offset];

            // Slots are fixed in advance, so chunks can arrive in any order. Writing beyond the
            // current length extends the file, and lower slots stay unfilled until their chunks
            // come.
            _shadowFileStream.Seek(shadowChunkInfo.ShadowOffset,
                SeekOrigin.Begin);

            await chunkAndInfo.ChunkStream.CopyToAsync(_shadowFileStream);

            shadowChunkInfo.Shadowed = true;
            _outOfSequenceChunkCount++;
            // Records how many chunks were in the shadow when this one entered, for statistics.
            shadowChunkInfo.NumberOfChunksInShadowOnEntry = _outOfSequenceChunkCount;

            _maxNumberOfOOSChunks = Math.Max(_maxNumberOfOOSChunks, _outOfSequenceChunkCount);
            _totalNumberOfOOSChunks++;
            // The position after the copy is this slot's end. Chunks early in the data file have
            // the highest slots, so they raise this value most.
            _maxShadowFileSize = Math.Max(_maxShadowFileSize, _shadowFileStream.Position);

            LoggingHelper.LogVerbose(this, () => $"stream:{_dataFileStream.GetHashCode():X8} OOS chunk #{chunkAndInfo.ChunkInfo.ChunkNumber} / {_outOfSequenceChunkCount} (chunk offset: {chunkAndInfo.ChunkInfo.Offset}, FileStream.Position: {_dataFileStream.Position})");
        }

        /// <summary>
        /// Restores shadowed chunks in file order, starting at the data stream's current position.
        /// It stops at the first position whose chunk is not shadowed.
        /// </summary>
        public async Task TryWriteShadowedChunks(DownloadedChunkHandlerArgs args)
        {
            if (_writingShadowedChunks
                ||
                args.CancellationToken.IsCancellationRequested)
                return;

            _writingShadowedChunks = true;
            try
            {
                // Example: chunks A (offset 0, 100 bytes), B (100, 100) and C (200, 50) get slots
                // C at 0, B at 50 and A at 150. Suppose B and C are shadowed and A has just been
                // written, so the position is 100. B is read from 50 and written, and the file is
                // cut to 50. The position is now 200, so C is read from 0 and written, and the
                // file is cut to 0.
                while (_shadowedChunks.TryGetValue(_dataFileStream.Position, out ShadowChunkInfo chunkInfo)
                        &&
                        chunkInfo.Shadowed
                        &&
                        !args.CancellationToken.IsCancellationRequested)
                {
                    // If the seek lands elsewhere, the loop stops with an IOException rather than
                    // copying bytes from the wrong slot.
                    if (_shadowFileStream.Seek(chunkInfo.ShadowOffset, SeekOrigin.Begin) != chunkInfo.ShadowOffset)
                        throw new IOException(
                            $"Failed to seek shadow file stream for '{_shadowFilePath}' to {chunkInfo.ShadowOffset}. Stream length: {_shadowFileStream.Length}.");

                    // Convert.ToInt32 throws OverflowException for a chunk size above
                    // int.MaxValue. The whole chunk is buffered in memory.
                    int bytesToRead = Convert.ToInt32(chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkSize);
                    byte[] chunkData = new byte[bytesToRead];
                    int bytesRead = 0;
                    // ReadAsync may return fewer bytes than asked, so reading repeats until the
                    // chunk is complete. A zero-byte read before then means the slot holds less
                    // than a full chunk.
                    while (bytesToRead > 0)
                    {
                        int readCount = await _shadowFileStream.ReadAsync(chunkData, bytesRead, bytesToRead, args.CancellationToken);
                        if (readCount == 0)
                            throw new EndOfStreamException(
                                $"Unexpected end of shadow file '{_shadowFilePath}' at {_shadowFileStream.Position}. Stream length: {_shadowFileStream.Length}.");
                        bytesRead += readCount;
                        bytesToRead -= readCount;
                    }

                    // Writing moves the data stream's position to the next chunk's offset, and the
                    // loop condition looks up that offset next.
                    await _dataFileStream.WriteAsync(chunkData, 0, chunkData.Length, args.CancellationToken);

                    // Truncates the shadow file at this chunk's slot. With the reverse layout,
                    // this drops only this chunk and the slots of earlier chunks, which the data
                    // file already holds.
                    InternalRemoveChunkFromShadow(chunkInfo);

                    LoggingHelper.LogVerbose(this, () => $"stream:{_dataFileStream.GetHashCode():X8} restored OOS chunk #{chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber} / {_outOfSequenceChunkCount} (FileStream.Position: {_dataFileStream.Position}, _shadowFileStream.Length: {_shadowFileStream.Length})");

                    // Releasing the semaphore and waiting again lets other holders of the
                    // chunk-write semaphore run between restored chunks. The caller is expected to
                    // hold the semaphore on entry, since the loop releases it first.
                    if (_cooperativeCopyFromShadow)
                    {
                        args.ChunkWriteSemaphore.ReleaseAndLog();
                        await args.ChunkWriteSemaphore.WaitAsync(args.CancellationToken);
                    }
                }
            }
            finally
            {
                // Cleared even when a read, write or cancellation throws, so later calls can drain
                // again.
                _writingShadowedChunks = false;
            }
        }

        /// <summary>
        /// Nothing is held outside the shadow file, so this completes at once.
        /// </summary>
        public Task CompleteChunksProcessing(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unknown offsets are ignored. For a known chunk, the shadow file is truncated at its slot
        /// whether or not the chunk was shadowed.
        /// </summary>
        public void RemoveChunkFromShadow(ChunkInfo chunkInfo)
        {
            if (_shadowedChunks.TryGetValue(chunkInfo.Offset, out ShadowChunkInfo shadowChunkInfo))
                InternalRemoveChunkFromShadow(shadowChunkInfo);
        }

        /// <summary>
        /// Empties only the shadow file. The slot map, Shadowed flags and counters stay as they
        /// are.
        /// </summary>
        public void Reset()
        {
            _shadowFileStream.Seek(0L, SeekOrigin.Begin);
            _shadowFileStream.SetLength(0L);
        }

        /// <summary>
        /// Returns false when the shadow file is closed, when the offset has no slot, or when the
        /// slot has not been filled.
        /// </summary>
        public bool IsShadowed(ChunkIdAndInfo chunkIdAndInfo)
        {
            bool result = false;

            if (!IsOpen)
                return result;

            result = _shadowedChunks.TryGetValue(chunkIdAndInfo.ChunkInfo.Offset, out ShadowChunkInfo shadowChunkInfo) &&
                     shadowChunkInfo.Shadowed;

            return result;
        }

        bool IsOpen
        {
            get { return _shadowFileStream != null; }
        }

        /// <summary>
        /// Walks the chunks in reverse, so the last chunk gets slot 0 and each earlier chunk sits
        /// just above the later ones. A duplicate offset replaces the earlier entry, but its size
        /// is still added to the running offset.
        /// </summary>
        void PrepareShadowChunkList(ICollection<ChunkHashAndInfo> chunkHashesAndInfo)
        {
            LoggingHelper.LogVerbose(this, () => $"Start. DataFilePath: '{_dataFilePath}'");

            long shadowOffset = 0L;
            foreach (ChunkHashAndInfo item in chunkHashesAndInfo.Reverse())
            {
                ShadowChunkInfo shadowChunkInfo = new ShadowChunkInfo(item, shadowOffset);
                _shadowedChunks[item.ChunkInfo.Offset] = shadowChunkInfo;
                shadowOffset += shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkSize;
            }

            LoggingHelper.LogVerbose(this, () => $"End. {_shadowedChunks.Count} chunks.");
        }

        void Open()
        {
            // The shadow file sits beside the data file, named as the data file's logical path
            // plus the suffix.
            _shadowFilePath = Path.FromString(_dataFilePath.LogicalPath + ShadowFileSuffix);

            // Closes, without deleting, any stream left from an earlier open.
            Close(false);

            if (_shadowFileStream == null)
            {
                // FileMode.Create truncates a leftover file of the same name. FileShare.Read lets
                // others read but not write while the file is open. WriteThrough sends each write
                // past the OS cache.
                _shadowFileStream = new FileStream(
                    _shadowFilePath.LogicalPath,
                    FileMode.Create,
                    FileAccess.ReadWrite,
                    FileShare.Read,
                    FileStreamer.StreamBufferSize,
                    FileOptions.WriteThrough | FileOptions.Asynchronous | FileOptions.RandomAccess
                );

                // On the new, empty file this leaves the position at 0. Writes seek to their own
                // slots anyway.
                _shadowFileStream.Seek(0, SeekOrigin.End);
            }
        }

        /// <summary>
        /// A deletion failure is logged and then rethrown, so it reaches the caller of Dispose.
        /// </summary>
        void Close(bool doDeleteExistingFile)
        {
            if (_shadowFileStream != null)
            {
                using (_shadowFileStream)
                    _shadowFileStream.Close();

                _shadowFileStream = null;
            }

            if (doDeleteExistingFile && File.Exists(_shadowFilePath.LogicalPath))
                try
                {
                    File.Delete(_shadowFilePath.LogicalPath);
                }
                catch (Exception e)
                {
                    EventLog.LogError(
                        sender: typeof(CloudFileShadow).Name,
                        text: $"Failed to delete '{_shadowFilePath.LogicalPath}'",
                        ex: e);
                    throw;
                }
        }

        /// <summary>
        /// The count goes down only for a chunk still marked shadowed, so a repeat call cannot
        /// lower it twice.
        /// </summary>
        void InternalRemoveChunkFromShadow(ShadowChunkInfo shadowChunkInfo)
        {
            if (shadowChunkInfo.Shadowed)
            {
                _outOfSequenceChunkCount--;
                shadowChunkInfo.Shadowed = false;
            }

            shadowChunkInfo.NumberOfChunksInShadowOnLeave = _outOfSequenceChunkCount;

            try
            {
                // Cutting at the slot start removes this chunk and every higher slot. A failure is
                // logged and not thrown, which leaves the file longer than needed.
                _shadowFileStream.SetLength(shadowChunkInfo.ShadowOffset);
            }
            catch (Exception e)
            {
                EventLog.LogError(
                    sender: typeof(CloudFileShadow).Name,
                    text: $"Failed to truncate shadow file '{_shadowFilePath}' to {shadowChunkInfo.ShadowOffset} bytes", 
                    ex: e);
            }
        }

        /// <summary>
        /// Timing comes from each entry's ShadowEntryTime and ShadowLeaveTime, where
        /// DateTime.MinValue means the time was not recorded. Only entries with both times count
        /// toward the minimum, maximum and total.
        /// </summary>
        void LogStatistics()
        {
            LoggingHelper.LogVerbose(this, () => $"Finalizing shadow file for '{_dataFilePath.LogicalPath}'");
            LoggingHelper.LogVerbose(this, () => $"Stream: {_dataFileStream.GetHashCode():X8}");
            LoggingHelper.LogVerbose(this, () => $"Maximum number of OOS chunks: {_maxNumberOfOOSChunks}");
            LoggingHelper.LogVerbose(this, () => $"Total number of OOS chunks: {_totalNumberOfOOSChunks}");
            LoggingHelper.LogVerbose(this, () => $"Total number of chunks: {_shadowedChunks.Count}");

            // If no chunk has both times, the minimum stays at int.MaxValue and is logged as that
            // value.
            double minTimeInShadowMs = int.MaxValue;
            double maxTimeInShadowMs = 0;
            double avgTimeInShadowMs = 0;

            double totalTimeInShadowMs = 0;
            int chunksInShadow = 0;
            int minShadowedChunkNumber = int.MaxValue;
            int maxShadowedChunkNumber = int.MinValue;

            foreach (ShadowChunkInfo shadowChunkInfo in _shadowedChunks.Values)
            {
                if (shadowChunkInfo.Shadowed)
                {
                    chunksInShadow++;
                    minShadowedChunkNumber = Math.Min(minShadowedChunkNumber, shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber);
                    maxShadowedChunkNumber = Math.Max(maxShadowedChunkNumber, shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber);
                }

                string entryTime = shadowChunkInfo.ShadowEntryTime != DateTime.MinValue
                    ? $"{shadowChunkInfo.ShadowEntryTime}"
                    : "N/A";

                string leaveTime = shadowChunkInfo.ShadowLeaveTime != DateTime.MinValue
                    ? $"{shadowChunkInfo.ShadowLeaveTime}"
                    : "N/A";

                if (shadowChunkInfo.ShadowEntryTime != DateTime.MinValue &&
                    shadowChunkInfo.ShadowLeaveTime != DateTime.MinValue)
                {
                    double chunkShadowTimeMs = (shadowChunkInfo.ShadowLeaveTime - shadowChunkInfo.ShadowEntryTime).TotalMilliseconds;
                    // A negative span, where leave comes before entry, is logged as an anomaly and
                    // kept out of the minimum. It still counts toward the maximum and the total.
                    if (chunkShadowTimeMs >= 0)
                        minTimeInShadowMs = Math.Min(minTimeInShadowMs, chunkShadowTimeMs);
                    else
                        LoggingHelper.LogVerbose(this, () => $"Shadowed chunk #{shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber} ({shadowChunkInfo.ChunkHashAndInfo.Hash}) anomaly: {entryTime} - {leaveTime}");

                    maxTimeInShadowMs = Math.Max(maxTimeInShadowMs, chunkShadowTimeMs);
                    totalTimeInShadowMs += chunkShadowTimeMs;
                }
                else if (shadowChunkInfo.Shadowed)
                {
                    // A chunk that is still shadowed but lacks a time is also logged as an
                    // anomaly.
                    LoggingHelper.LogVerbose(this, () => $"Shadowed chunk #{shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber} ({shadowChunkInfo.ChunkHashAndInfo.Hash}) anomaly: {entryTime} - {leaveTime}");
                }
            }

            // Divides by all shadow writes since the last reset, not by the timed entries. For
            // example, 3 writes whose spans sum to 90 ms give 30 ms.
            avgTimeInShadowMs = totalTimeInShadowMs / _totalNumberOfOOSChunks;

            LoggingHelper.LogVerbose(this, () => $"Current number of chunks in shadow: {chunksInShadow}");
            if (chunksInShadow > 0)
            {
                LoggingHelper.LogVerbose(this, () => $"Minimal chunk number currently in shadow: {minShadowedChunkNumber}");
                LoggingHelper.LogVerbose(this, () => $"Maximal chunk number currently in shadow: {maxShadowedChunkNumber}");
            }

            LoggingHelper.LogVerbose(this, () => $"Minimum time in shadow (ms): {Convert.ToInt32(minTimeInShadowMs)}");
            LoggingHelper.LogVerbose(this, () => $"Maximum time in shadow (ms): {Convert.ToInt32(maxTimeInShadowMs)}");
            LoggingHelper.LogVerbose(this, () => $"Average time in shadow (ms): {avgTimeInShadowMs:N0}");
            LoggingHelper.LogVerbose(this, () => $"Maximum shadow file size (bytes): {_maxShadowFileSize:N0}");
        }

        /// <summary>
        /// Clears only the per-stream counters. _maxShadowFileSize and the per-chunk data persist.
        /// </summary>
        void ResetStatistics()
        {
            _maxNumberOfOOSChunks = 0;
            _totalNumberOfOOSChunks = 0;
        }

        public string Category
        {
            get { return _logCategory; }
        }

        /// <summary>
        /// Logs statistics for the current stream, then closes and deletes the shadow file. A
        /// failed delete propagates to the caller.
        /// </summary>
        public void Dispose()
        {
            LogStatistics();
            Close(true);
        }
    }
}
