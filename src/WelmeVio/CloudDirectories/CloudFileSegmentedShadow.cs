/*
 * Writes downloaded chunks into a data file stream in offset order and holds back chunks that
 * arrive early. A chunk whose offset equals the stream position is appended at once. Any other
 * chunk goes into a sorted in-memory buffer of up to six chunks, and the lowest-numbered overflow
 * is stored in shadow segments, which are runs of consecutive chunk numbers kept outside the
 * stream. TryWriteShadowedChunks later drains the buffer, copies back each segment covering the
 * current position, and then drops segments the stream has already passed. The buffer and segment
 * list are shared state guarded by _segmentsSemaphore, and UseDataFileStream must supply a stream
 * before any chunk is written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Collections;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    internal class CloudFileSegmentedShadow : ICloudFileShadow, ILogCategory, IDisposable
    {
        private string _logCategory;
        private Path _shadowDataPath;
        private Path _dataFilePath;
        private Stream _dataFileStream;
        private FileInfo _dataFileInfo;

        /// <summary>
        /// Set only while TryWriteShadowedChunks holds both semaphores; other callers read it to
        /// leave early.
        /// </summary>
        private bool _writingShadowedChunks = false;
        private bool _cooperativeCopyFromShadow = false;

        /// <summary>
        /// Volatile, so readers of OutOfSequenceChunkCount see the latest value. It is raised once
        /// per chunk sent to the shadow path, duplicates included, and lowered by the chunk count
        /// of each removed segment.
        /// </summary>
        private volatile int _outOfSequenceChunkCount = 0;

        private const int _chunksBufferSize = 6;
        /// <summary>
        /// Keyed by chunk number, so First() and index 0 yield the lowest-numbered buffered chunk;
        /// it holds at most _chunksBufferSize entries between calls.
        /// </summary>
        private SortedList<long, ChunkAndInfo> _chunksBuffer = new SortedList<long, ChunkAndInfo>();

        /// <summary>
        /// Keyed by each segment's first chunk number; the binary searches in GetSegmentForChunk
        /// and GetSegmentForOffset rely on the values being in that order.
        /// </summary>
        private SortedList<int, CloudFileShadowSegment> _segments = new SortedList<int, CloudFileShadowSegment>();
        private SemaphoreSlim _segmentsSemaphore;
        /// <summary>
        /// Only used with WaitAsync(0) in TryWriteShadowedChunks, so a second caller skips the
        /// copy-back instead of queueing for it.
        /// </summary>
        private SemaphoreSlim _segmentsReadSemaphore;
        /// <summary>
        /// One entry per chunk number supplied to the constructor, carrying the Shadowed flag and
        /// the timing data read by IsShadowed and LogStatistics.
        /// </summary>
        private ConcurrentDictionary<int, ShadowChunkInfo> _shadowedChunks = new ConcurrentDictionary<int, ShadowChunkInfo>();

        private int _maxNumberOfOOSChunks = 0;
        private int _totalNumberOfOOSChunks = 0;
        private long _shadowedDataSize = 0;
        private long _maxShadowedDataSize = 0;

        private int _numberOfSegments = 0;
        private int _maxNumberOfSegments = 0;

        public CloudFileSegmentedShadow(Path filePath, IEnumerable<ChunkHashAndInfo> chunkHashesAndInfo, Path shadowDataPath = null)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (chunkHashesAndInfo == null)
            {
                throw new ArgumentNullException("chunkHashesAndInfo");
            }

            // Both semaphores start with one free slot, so each acts as a mutex.
            _segmentsSemaphore = new SemaphoreSlim(1, 1);
            _segmentsReadSemaphore = new SemaphoreSlim(1, 1);
            _logCategory = string.Format("{0}", GetType().Name) + $" {GetHashCode():X8}";
            // Without an explicit shadow directory, segments are created in the data file's parent
            // directory.
            _shadowDataPath = shadowDataPath ?? filePath.Parent;
            _dataFilePath = filePath;
            // Defaults to false when the configuration has no value; when true, the copy-back loop
            // yields the caller's chunk write semaphore between segments.
            _cooperativeCopyFromShadow = ConfigHelper.GetPropertyAsBool("", "CCCooperativeCopyFromShadow", _cooperativeCopyFromShadow);

            LoggingHelper.LogVerbose(_segmentsSemaphore, () => string.Format("_segmentsSemaphore: {0:X8}", _segmentsSemaphore.GetHashCode()), nameof(CloudFileSegmentedShadow));
            LoggingHelper.LogVerbose(_segmentsReadSemaphore, () => string.Format("_segmentsReadSemaphore: {0:X8}", _segmentsReadSemaphore.GetHashCode()), nameof(CloudFileSegmentedShadow));

            PrepareShadowChunkList(chunkHashesAndInfo);
        }

        public int OutOfSequenceChunkCount
        {
            get { return _outOfSequenceChunkCount; }
        }

        public bool IsShadowed(ChunkIdAndInfo chunkIdAndInfo)
        {
            bool retval = false;

            // Chunk numbers missing from the constructor's list report false rather than throwing.
            if (_shadowedChunks.TryGetValue(chunkIdAndInfo.ChunkInfo.ChunkNumber, out ShadowChunkInfo shadowChunkInfo))
            {
                retval = shadowChunkInfo.Shadowed;
            }

            return retval;
        }

        public void RemoveChunkFromShadow(ChunkInfo chunkInfo)
        {
            CloudFileShadowSegment segment = null;

            using (_segmentsSemaphore.WaitAndReleaseWhenDisposed())
            {
                // Segments are keyed by first chunk number, so this finds only a segment that
                // starts at this chunk; it is removed only when that chunk is its sole member, and
                // a longer segment is left in place.
                _segments.TryGetValue(chunkInfo.ChunkNumber, out segment);

                if (segment != null && segment.FirstChunkNumber == segment.LastChunkNumber)
                {
                    InternalRemoveSegment(segment);
                }
            }
        }

        /// <summary>
        /// Pushes out everything still in the memory buffer, either into the data stream or into
        /// shadow segments.
        /// </summary>
        public Task CompleteChunksProcessing(CancellationToken cancellationToken)
        {
            return FlushChunksBuffer(cancellationToken);
        }

        public void Reset()
        {
            using (_segmentsSemaphore.WaitAndReleaseWhenDisposed())
            {
                try
                {
                    // Clearing in finally empties the list even if one segment's Dispose throws.
                    foreach (var segment in _segments.Values) { segment.Dispose(); }
                }
                finally
                {
                    _segments.Clear();
                }
            }
        }

        public async Task TryWriteShadowedChunks(DownloadedChunkHandlerArgs args)
        {
            // Cheap early exit when a copy-back is already running or the download is cancelled;
            // the semaphore test below is the real guard.
            if (_writingShadowedChunks || args.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A zero timeout returns false at once when another caller holds this semaphore, so
            // concurrent calls skip the work rather than wait.
            if (await _segmentsReadSemaphore.WaitAsync(0))
            {
                try
                {
                    // The main lock is needed as well, because WriteChunkToShadow and
                    // FlushChunksBuffer change the same buffer and segment list under it.
                    using (await _segmentsSemaphore.UseAsync(args.CancellationToken))
                    {
                        _writingShadowedChunks = true;
                        await InternalTryWriteShadowedChunks(args);
                    }
                }
                finally
                {
                    // Runs even when waiting for the lock is cancelled, so the flag and the read
                    // semaphore are never left held.
                    _writingShadowedChunks = false;
                    _segmentsReadSemaphore.Release();
                }
            }
        }

        public void UseDataFileStream(Stream dataFileStream, FileInfo dataFileInfo)
        {
            if (dataFileStream == null)
            {
                throw new ArgumentNullException("dataFileStream");
            }

            // Switching to a new stream logs the previous stream's statistics and zeroes the
            // counters; buffered chunks and segments are kept.
            if (_dataFileStream != null)
            {
                LogStatistics();
                ResetStatistics();
            }

            _dataFileStream = dataFileStream;
            _dataFileInfo = dataFileInfo;
        }

        public async Task WriteChunkToShadow(DownloadedChunkHandlerArgs args)
        {
            ChunkAndInfo chunkAndInfo = args.ChunkAndInfo;
            int chunkNumber = chunkAndInfo.ChunkInfo.ChunkNumber;

            // The direct write is tried before the lock is taken. It succeeds only when the
            // chunk's offset equals the current stream position, and it advances that position by
            // the chunk length.
            if (await InternalTryWriteChunkToDataFile(chunkAndInfo, args.CancellationToken))
            {
                LoggingHelper.LogVerbose(this, () => string.Format("stream:{0:X8} * restored chunk #{1} / {2} (FileStream.Position: {3})",
                    _dataFileStream.GetHashCode(), chunkAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount,
                    _dataFileStream.Position));
            }
            else
            {
                using (await _segmentsSemaphore.UseAsync(args.CancellationToken))
                {
                    if (_chunksBuffer.ContainsKey(chunkNumber))
                    {
                        // found existing chunk #: we have a duplicate chunk! Bypass the chunks buffer!
                        await InternalWriteChunkToShadow(chunkAndInfo, args.CancellationToken);
                    }
                    else
                    {
                        // add chunk into the buffer; if we exceed buffer size - pop out the first chunk
                        _chunksBuffer.Add(chunkNumber, chunkAndInfo);

                        // Example: with chunks #10 to #15 buffered, adding #20 makes seven
                        // entries, so #10, the lowest number, moves to the shadow, and #11 to #15
                        // plus #20 remain.
                        if (_chunksBuffer.Count > _chunksBufferSize)
                        {
                            chunkAndInfo = _chunksBuffer.First().Value;

                            _chunksBuffer.RemoveAt(0);

                            await InternalWriteChunkToShadow(chunkAndInfo, args.CancellationToken);
                        }
                    }
                }
            }
        }

        private void PrepareShadowChunkList(IEnumerable<ChunkHashAndInfo> chunkHashesAndInfo)
        {
            LoggingHelper.LogVerbose(this, () => string.Format("Start. DataFilePath: '{0}'", _dataFilePath));

            // Reversing before assigning by index means that, for a repeated chunk number, the
            // entry nearest the start of the original list is kept. Example: entries A and B both
            // for chunk #3 are visited B then A, which leaves A.
            foreach (ChunkHashAndInfo chunkHashAndInfo in chunkHashesAndInfo.Reverse())
            {
                _shadowedChunks[chunkHashAndInfo.ChunkInfo.ChunkNumber] =
                    new ShadowChunkInfo(chunkHashAndInfo, 0);
            }

            LoggingHelper.LogVerbose(this, () => string.Format("End. {0} chunks.", _shadowedChunks.Count));
        }

        private async Task FlushChunksBuffer(CancellationToken cancellationToken)
        {
            using (await _segmentsSemaphore.UseAsync(cancellationToken))
            {
                // Buffered chunks are visited in ascending chunk number. Each one that now lines
                // up with the stream position is appended, which advances the position so the next
                // consecutive chunk can line up too.
                foreach (ChunkAndInfo chunkAndInfo in _chunksBuffer.Values)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (await InternalTryWriteChunkToDataFile(chunkAndInfo, cancellationToken))
                    {
                        LoggingHelper.LogVerbose(this, () => string.Format("stream:{0:X8} restored chunk #{1} / {2} (FileStream.Position: {3})",
                            _dataFileStream.GetHashCode(), chunkAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount,
                            _dataFileStream.Position));
                    }
                    else
                    {
                        // A cancel arriving during this store does not interrupt it; cancellation
                        // is checked only between chunks above.
                        await InternalWriteChunkToShadow(chunkAndInfo, CancellationToken.None);
                    }
                }
            }
        }

        private void ClearChunksBuffer()
        {
            _chunksBuffer.Clear();
        }

        private void LogStatistics()
        {
            // _shadowedChunks holds every known chunk, not only shadowed ones, so files with fewer
            // than six chunks in total are never reported.
            if (_shadowedChunks.Count < _chunksBufferSize)
            {
                // do not log if we haven't written anything
                return;
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"Finalizing shadow file(s) for '{_dataFilePath.LogicalPath}'");
            sb.AppendLine($"Stream: {_dataFileStream?.GetHashCode():X8}");
            sb.AppendLine($"Chunks buffer size: {_chunksBufferSize}");

            sb.AppendLine($"Maximum number of OOS chunks: {_maxNumberOfOOSChunks:N0}");
            sb.AppendLine($"Total number of OOS chunks: {_totalNumberOfOOSChunks:N0}");

            sb.AppendLine($"Total number of chunks: {_shadowedChunks.Count:N0}");
            sb.AppendLine($"Maximum size of data in shadow: {_maxShadowedDataSize:N0}");

            sb.AppendLine($"Number of segments: {_numberOfSegments}");
            sb.AppendLine($"Maximum number of segments: {_maxNumberOfSegments}");

            // The minimum starts at Int32.MaxValue so the first measured duration replaces it; if
            // no chunk has both timestamps, that value is what gets reported.
            Double minTimeInShadow_ms = Int32.MaxValue,
                maxTimeInShadow_ms = 0,
                avgTimeInShadow_ms = 0,
                totalTimeInShadow_ms = 0;

            Int32 chunksInShadow = 0,
                minChunkInShadow = Int32.MaxValue,
                maxChunkInShadow = Int32.MinValue;

            foreach (var shadowChunkInfo in _shadowedChunks.Values)
            {
                if (shadowChunkInfo.Shadowed)
                {
                    ++chunksInShadow;
                    minChunkInShadow = Math.Min(minChunkInShadow, shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber);
                    maxChunkInShadow = Math.Max(maxChunkInShadow, shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber);
                }

                // DateTime.MinValue marks a timestamp that was never set.
                string seDateTime =
                    shadowChunkInfo.ShadowEntryTime == DateTime.MinValue ? "N/A" : $"{shadowChunkInfo.ShadowEntryTime}";
                string slDateTime =
                    shadowChunkInfo.ShadowLeaveTime == DateTime.MinValue ? "N/A" : $"{shadowChunkInfo.ShadowLeaveTime}";

                if (shadowChunkInfo.ShadowEntryTime != DateTime.MinValue && shadowChunkInfo.ShadowLeaveTime != DateTime.MinValue)
                {
                    Double timeInShadow_ms = (shadowChunkInfo.ShadowLeaveTime - shadowChunkInfo.ShadowEntryTime).TotalMilliseconds;

                    // A negative duration, where the leave time comes before the entry time, is
                    // reported as an anomaly and kept out of the minimum, but it still counts
                    // toward the maximum and the total.
                    if (timeInShadow_ms >= 0)
                    {
                        minTimeInShadow_ms = Math.Min(minTimeInShadow_ms, timeInShadow_ms);
                    }
                    else
                    {
                        sb.AppendLine(
                            $"Shadowed chunk #{shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber} ({shadowChunkInfo.ChunkHashAndInfo.Hash}) anomaly: {seDateTime} - {slDateTime}");
                    }

                    maxTimeInShadow_ms = Math.Max(maxTimeInShadow_ms, timeInShadow_ms);
                    totalTimeInShadow_ms += timeInShadow_ms;
                }
                else if (shadowChunkInfo.Shadowed)
                {
                    sb.AppendLine(
                        $"Shadowed chunk #{shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber} ({shadowChunkInfo.ChunkHashAndInfo.Hash}) anomaly: {seDateTime} - {slDateTime}");
                }
            }

            // The average divides by every call that sent a chunk to the shadow path, not only by
            // the chunks that have both timestamps.
            avgTimeInShadow_ms = (totalTimeInShadow_ms / _totalNumberOfOOSChunks);

            sb.AppendLine($"Current number of chunks in shadow: {chunksInShadow}");

            if (chunksInShadow > 0)
            {
                sb.AppendLine($"Minimal chunk number currently in shadow: {minChunkInShadow}");
                sb.AppendLine($"Maximal chunk number currently in shadow: {maxChunkInShadow}");
            }

            sb.AppendLine($"Minimum time in shadow (ms): {Convert.ToInt32(minTimeInShadow_ms):N0}");
            sb.AppendLine($"Maximum time in shadow (ms): {Convert.ToInt32(maxTimeInShadow_ms):N0}");
            sb.AppendLine($"Average time in shadow (ms): {avgTimeInShadow_ms:N0}");

            string logMessage = sb.ToString();

            LoggingHelper.LogVerbose(this, () => logMessage);

            // 1024 cubed is 1,073,741,824, so the event log entry is written only for data files
            // of at least 5,368,709,120 bytes; a null file info skips it.
            const ulong GigaByte = 1024 * 1024 * 1024;

            if (_dataFileInfo?.Size >= (5 * GigaByte))
            {
                EventLog.LogDebug("CloudFileSegmentedShadow", logMessage);
            }
        }

        private void ResetStatistics()
        {
            _maxNumberOfOOSChunks = 0;
            _totalNumberOfOOSChunks = 0;
            _shadowedDataSize = 0;
            _outOfSequenceChunkCount = 0;
            _numberOfSegments = 0;
            _maxNumberOfSegments = 0;
        }

        private void InternalRemoveSegment(CloudFileShadowSegment shadowSegment)
        {
            // A failed removal is logged, but the counters are still reduced and the segment is
            // still disposed.
            if (!_segments.Remove(shadowSegment.FirstChunkNumber))
            {
                EventLog.LogError(
                    ErrorLevel.Severe, _logCategory, "", string.Format("Failed to remove segment ({0}) from shadow.", shadowSegment));
            }

            // Example: removing a segment of three chunks totalling 300 bytes lowers the
            // out-of-sequence count by 3 and the shadowed size by 300.
            _outOfSequenceChunkCount -= shadowSegment.Chunks.Count;
            _shadowedDataSize -= shadowSegment.Size;
            --_numberOfSegments;

            shadowSegment.Dispose();
        }

        private async Task InternalWriteChunkToShadow(ChunkAndInfo chunkAndInfo, CancellationToken cancellationToken)
        {
            int chunkNumber = chunkAndInfo.ChunkInfo.ChunkNumber;

            // A chunk that already lines up with the stream is only noted in the log here; the
            // code below shadows it like any other chunk.
            if (chunkAndInfo.ChunkInfo.Offset == _dataFileStream.Position)
            {
                LoggingHelper.LogVerbose(this,
                    () => string.Format("stream:{0:X8} _NOT_ OOS chunk #{1} / {2} (chunk offset: {3}, FileStream.Position: {4})",
                    _dataFileStream.GetHashCode(), chunkAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount, chunkAndInfo.ChunkInfo.Offset,
                    _dataFileStream.Position));
            }

            // shadow the chunk content
            CloudFileShadowSegment segment = null;

            // The indexer throws KeyNotFoundException for a chunk number that was not in the
            // constructor's list.
            ShadowChunkInfo shadowChunkInfo = _shadowedChunks[chunkNumber];

            // A chunk that is already shadowed, such as a duplicate, is not stored again but is
            // still counted below.
            if (!shadowChunkInfo.Shadowed)
            {
                // Extends the segment whose last chunk comes just before this one; otherwise the
                // chunk starts a new segment keyed by its own number. Example: with a segment
                // holding #5 to #7, chunk #8 is appended to it, while #9 starts a new one.
                segment = GetSegmentForChunk(chunkNumber);

                if (segment == null)
                {
                    segment = await CloudFileShadowSegment.NewShadowSegment(_dataFilePath, shadowChunkInfo, chunkAndInfo.ChunkStream, cancellationToken, _shadowDataPath);

                    _segments[segment.FirstChunkNumber] = segment;
                    ++_numberOfSegments;
                    _maxNumberOfSegments = Math.Max(_maxNumberOfSegments, _numberOfSegments);
                }
                else
                {
                    await segment.AddChunk(shadowChunkInfo, chunkAndInfo.ChunkStream, cancellationToken);
                }
            }

            ++_outOfSequenceChunkCount;
            _maxNumberOfOOSChunks = Math.Max(_maxNumberOfOOSChunks, _outOfSequenceChunkCount);
            ++_totalNumberOfOOSChunks;

            if (!shadowChunkInfo.Shadowed)
            {
                shadowChunkInfo.Shadowed = true;
                // Records how many chunks were out of sequence when this one entered the shadow.
                // The size counters grow only on first entry, so duplicates do not inflate them.
                shadowChunkInfo.NumberOfChunksInShadowOnEntry = _outOfSequenceChunkCount;
                _shadowedDataSize += chunkAndInfo.ChunkInfo.ChunkSize;
                _maxShadowedDataSize = Math.Max(_maxShadowedDataSize, _shadowedDataSize);
            }

            LoggingHelper.LogVerbose(this,
                () => string.Format("stream:{0:X8} OOS chunk #{1} / {2} (chunk offset: {3}, FileStream.Position: {4}, {5} / {6})",
                    _dataFileStream.GetHashCode(), chunkAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount, chunkAndInfo.ChunkInfo.Offset,
                    _dataFileStream.Position, segment, _segments.Count));
        }

        private async Task<bool> InternalTryWriteChunkToDataFile(ChunkAndInfo chunkAndInfo, CancellationToken cancellationToken)
        {
            bool writtenToDataFile = false;

            if (_dataFileStream.Position == chunkAndInfo.ChunkInfo.Offset)
            {
                // A chunk that lines up with the stream must have content; a zero-length one
                // throws instead of being reported as written.
                if (chunkAndInfo.ChunkStream.Length == 0)
                {
                    throw new InvalidOperationException("UNEXPECTED!");
                }

                // Rewinding copies the whole chunk whatever the chunk stream's current position;
                // the copy moves the data stream's position to the end of this chunk.
                chunkAndInfo.ChunkStream.Seek(0, SeekOrigin.Begin);
                await chunkAndInfo.ChunkStream.CopyToAsync(_dataFileStream, FileStreamer.StreamBufferSize, cancellationToken);

                writtenToDataFile = true;
            }

            return writtenToDataFile;
        }

        /// <summary>
        /// Drains the lowest-numbered buffered chunks for as long as each one starts at the stream
        /// position.
        /// </summary>
        private async Task InternalTryWriteBufferedChunks(DownloadedChunkHandlerArgs args)
        {
            ChunkAndInfo? bufferedChunk = null;

            if (_chunksBuffer.Count > 0)
            {
                bufferedChunk = _chunksBuffer.Values[0];
            }

            while (!args.CancellationToken.IsCancellationRequested && bufferedChunk.HasValue)
            {
                ChunkAndInfo chunkAndInfo = bufferedChunk.Value;

                if (!await InternalTryWriteChunkToDataFile(chunkAndInfo, args.CancellationToken))
                {
                    break;
                }

                LoggingHelper.LogVerbose(this, () => string.Format("stream:{0:X8} ** restored chunk #{1} / {2} (FileStream.Position: {3})",
                    _dataFileStream.GetHashCode(), chunkAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount, _dataFileStream.Position));

                _chunksBuffer.RemoveAt(0);

                // When the buffer empties, bufferedChunk keeps the chunk just written. On the next
                // pass its offset is behind the advanced position, so the write is refused and the
                // loop ends.
                if (_chunksBuffer.Count > 0)
                {
                    bufferedChunk = _chunksBuffer.Values[0];
                }
            }
        }

        private async Task InternalTryWriteShadowedChunks(DownloadedChunkHandlerArgs args)
        {
            // Buffered chunks go first, since the chunk that lines up may be held in memory rather
            // than in a segment.
            await InternalTryWriteBufferedChunks(args);

            // Finds the segment whose byte range, from its first chunk's offset to the end of its
            // last chunk, contains the position.
            CloudFileShadowSegment segment = GetSegmentForOffset(_dataFileStream.Position);

            while (!args.CancellationToken.IsCancellationRequested && segment != null)
            {
                // write to disk
                await segment.CopyToAsync(_dataFileStream, args.CancellationToken);

                foreach (var shadowChunkInfo in segment.Chunks)
                {
                    LoggingHelper.LogVerbose(this, () => string.Format(
                        "stream:{0:X8} restored OOS chunk #{1} / {2} (FileStream.Position: {3}, {4} / {5})",
                        _dataFileStream.GetHashCode(), shadowChunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber, _outOfSequenceChunkCount, _dataFileStream.Position,
                        segment, _segments.Count));
                }

                // Removal lowers the out-of-sequence count and the shadowed size, and disposes the
                // segment once its data has been copied.
                InternalRemoveSegment(segment);

                // Releasing and re-acquiring the caller's chunk write semaphore between segments
                // lets other waiters on it run during a long copy-back.
                if (_cooperativeCopyFromShadow)
                {
                    args.ChunkWriteSemaphore.ReleaseAndLog();

                    await args.ChunkWriteSemaphore.WaitAsync(args.CancellationToken);
                }

                // Copying a segment moves the position, which may now line up with a buffered
                // chunk or with the start of another segment.
                await InternalTryWriteBufferedChunks(args);

                segment = GetSegmentForOffset(_dataFileStream.Position);
            }

            // anomaly
            while (_segments.Count > 0)
            {
                // Segments are visited in ascending first chunk number. A leading segment whose
                // last chunk ends at or before the position holds data already passed and is
                // discarded. Example: at position 1,000, a last chunk at offset 800 of size 200
                // ends at 1,000, so its segment is removed; the first segment reaching past the
                // position stops the loop.
                segment = _segments.Values[0];

                var chunk = segment.Chunks[segment.Chunks.Count - 1];

                if ((chunk.ChunkHashAndInfo.ChunkInfo.Offset + chunk.ChunkHashAndInfo.ChunkInfo.ChunkSize) <= _dataFileStream.Position)
                {
                    InternalRemoveSegment(segment);
                }
                else
                {
                    break;
                }
            }
        }

        private int SegmentFinderByLastChunkNumber(int chunkNumber, CloudFileShadowSegment shadowSegment)
        {
            // Returns zero when the chunk number directly follows the segment's last chunk, which
            // marks the segment the chunk should extend.
            return Comparer<int>.Default.Compare(chunkNumber, shadowSegment.LastChunkNumber + 1);
        }

        /// <summary>
        /// Example: chunks at offsets 100 and 150, each 50 bytes, give the range 100 to 199; offset
        /// 99 yields -1, 150 yields 0, and 200 yields 1.
        /// </summary>
        private int SegmentFinderByChunkOffset(long offset, CloudFileShadowSegment shadowSegment)
        {
            int comparison = 0;

            ChunkInfo firstChunkInfo = shadowSegment.Chunks[0].ChunkHashAndInfo.ChunkInfo;
            ChunkInfo lastChunkInfo = shadowSegment.Chunks[shadowSegment.Chunks.Count - 1].ChunkHashAndInfo.ChunkInfo;

            if (offset < firstChunkInfo.Offset)
            {
                comparison = -1;
            }
            else if (offset >= (lastChunkInfo.Offset + lastChunkInfo.ChunkSize))
            {
                comparison = 1;
            }
            else
            {
                comparison = 0;
            }

            return comparison;
        }

        private CloudFileShadowSegment GetSegmentForChunk(int chunkNumber)
        {
            CloudFileShadowSegment segment = null;
            IList<CloudFileShadowSegment> values = _segments.Values;
            // A negative index means no segment matched.
            int i = BinarySearchAlgorithm.BinarySearch(values, chunkNumber, SegmentFinderByLastChunkNumber);

            if (i > -1)
            {
                segment = values[i];
            }

            return segment;
        }

        private CloudFileShadowSegment GetSegmentForOffset(long offset)
        {
            CloudFileShadowSegment segment = null;
            IList<CloudFileShadowSegment> values = _segments.Values;
            int i = BinarySearchAlgorithm.BinarySearch(values, offset, SegmentFinderByChunkOffset);

            if (i > -1)
            {
                segment = values[i];
            }

            return segment;
        }

        public string Category
        {
            get { return _logCategory; }
        }

        /// <summary>
        /// Buffered chunks that were never written are dropped. The statistics are logged and all
        /// segments disposed even if clearing the buffer throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                LoggingHelper.LogVerbose(this, () => "Disposing");

                ClearChunksBuffer();
            }
            finally
            {
                LogStatistics();
                Reset();
            }
        }
    }
}
