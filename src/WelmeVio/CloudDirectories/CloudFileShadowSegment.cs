/*
 * Appends downloaded chunks to one side file per segment and replays them into a data stream whose
 * position falls inside the segment. NewShadowSegment builds a segment, opens its file and appends
 * the first chunk. AddChunk appends later chunks, and CopyToAsync copies the stored bytes from the
 * destination's current position onward. A single-slot semaphore serializes appends and copies,
 * since both move the one file stream position. Dispose closes the file, clears the chunks'
 * Shadowed flags and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    class CloudFileShadowSegment
    {
        const string ShadowFileSuffix = ".shdw";

        /// <summary>
        /// FirstChunkNumber is fixed at construction and becomes part of the file name.
        /// LastChunkNumber is set on each append.
        /// </summary>
        public int FirstChunkNumber;
        public int LastChunkNumber;

        readonly List<ShadowChunkInfo> _chunks = new List<ShadowChunkInfo>();
        readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        Path _segmentFilePath;
        FileStream _segmentFileStream;

        CloudFileShadowSegment(Path dataFilePath, ShadowChunkInfo chunkInfo, Path shadowDataPath)
        {
            FirstChunkNumber = chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber;
            // Appending the first chunk number after the suffix keeps several segments of one data
            // file apart.
            _segmentFilePath = Path.FromString(dataFilePath.FullPath + ShadowFileSuffix + $"{FirstChunkNumber}");

            // Defaults to true. When a shadow folder is also given, only the file name is kept and
            // the file goes into that folder.
            bool useTempFolderForShadow = ConfigHelper.GetPropertyAsBool("", "CCUseTempFolderForShadow", true);
            LoggingHelper.LogVerbose(this, () => $"CCUseTempFolderForShadow: {useTempFolderForShadow}");
            if (useTempFolderForShadow && shadowDataPath != null)
            {
                Path.Component segmentFileName = _segmentFilePath.FileName;
                _segmentFilePath = shadowDataPath / segmentFileName;
            }
        }

        public static async Task<CloudFileShadowSegment> NewShadowSegment(Path dataFilePath, ShadowChunkInfo chunkInfo, Stream chunkStream, CancellationToken cancellationToken, Path shadowDataPath = null)
        {
            LoggingHelper.LogVerbose(dataFilePath, () => $"dataFilePath: {dataFilePath}, chunk#: {chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber}, chunk size: {chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkSize}, chunkStream.Length: {chunkStream.Length}");

            CloudFileShadowSegment result = new CloudFileShadowSegment(dataFilePath, chunkInfo, shadowDataPath);
            
            // Open runs before AddChunk, because AddChunk throws on a closed segment.
            await result.Open(cancellationToken);
            await result.AddChunk(chunkInfo, chunkStream, cancellationToken); 

            return result;
        }

        public IList<ShadowChunkInfo> Chunks
        {
            get { return _chunks; }
        }

        public long Size
        {
            // Reads 0 while the file is closed, so CopyToAsync returns early in that case without
            // calling CheckOpen.
            get { return _segmentFileStream?.Length ?? 0L; }
        }

        public async Task AddChunk(ShadowChunkInfo chunkInfo, Stream chunkStream, CancellationToken cancellationToken = default)
        {
            CheckOpen();

            using (await _semaphore.UseAsync())
            {
                // Set before the copy, so it changes even when the append then fails.
                LastChunkNumber = chunkInfo.ChunkHashAndInfo.ChunkInfo.ChunkNumber;

                long posBeforeAdd = _segmentFileStream.Position;
                try
                {
                    await chunkStream.CopyToAsync(_segmentFileStream, FileStreamer.StreamBufferSize, cancellationToken);
                    Chunks.Add(chunkInfo);
                }
                catch
                {
                    _segmentFileStream.SetLength(posBeforeAdd);     // rollback the chunk
                    // Keeps the next append at the end of the truncated file.
                    _segmentFileStream.Seek(0, SeekOrigin.End);
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies from the destination's current position through the end of the segment.
        /// </summary>
        public async Task CopyToAsync(Stream destination, CancellationToken cancellationToken)
        {
            if (Size == 0 || Chunks.Count == 0)
                return;

            CheckOpen();

            using (await _semaphore.UseAsync(cancellationToken))
            {
                long offsetStart = Chunks[0].ChunkHashAndInfo.ChunkInfo.Offset;
                // Treats the segment as one contiguous run of the data file that starts at the
                // first chunk's offset. Example: with a first offset of 1000, the destination at
                // 1300 and 500 bytes stored, the segment seeks to 300 and copies the last 200
                // bytes.
                long nextDestinationOffset = destination.Position - offsetStart;

                // A destination position before the segment, or at or past its end, copies
                // nothing.
                if (0 <= nextDestinationOffset && nextDestinationOffset < _segmentFileStream.Length)
                {
                    _segmentFileStream.Seek(nextDestinationOffset, SeekOrigin.Begin);

                    await _segmentFileStream.CopyToAsync(destination, FileStreamer.StreamBufferSize, cancellationToken);
                }
            }
        }

        public override string ToString()
        {
            return $"segment: {FirstChunkNumber}-{LastChunkNumber}, segment.size: {Size}";
        }

        bool IsOpen
        {
            get { return _segmentFileStream != null; }
        }

        async Task Open(CancellationToken cancellationToken)
        {
            Close(false);

            if (_segmentFileStream == null)
            {
                _segmentFileStream = await OpenOrCreateStreamWithRetries(_segmentFilePath.FullPath, cancellationToken);

                LoggingHelper.LogVerbose(this, () => $"Opened segment file '{_segmentFilePath.FullPath}'");
            }
        }

        async Task<FileStream> OpenOrCreateStreamWithRetries(string path, CancellationToken cancellationToken)
        {
            Retrier retrier = Retrier.GetRetrier(
                    "CCFileShadowSegmentOpenOrCreateRetrier",
                    4,
                    TimeSpan.FromMilliseconds(5000),
                    1,
                    TimeSpan.FromMinutes(30));

            // Each retry is logged at debug level with the wait, the attempts left and the
            // exception.
            retrier.OnRetry += (sender, args) => EventLog.LogDebug(
                sender: $"{nameof(CloudFileShadowSegment)}",
                text: $"Retrying {nameof(OpenOrCreateStreamWithRetries)} ('{path}') in {args.IntervalUntilNextRetry}, attempts remaining: {args.RetriesRemaining}, exception: {args.Exception}"
            );

            // The blocking FileStream constructor runs on the thread pool inside each attempt.
            FileStream result = await retrier.Retry<FileStream>(
                rct => Task.Run(() =>
                {
                    FileStream stream = new FileStream(
                        path,
                        FileMode.Create,
                        FileAccess.ReadWrite,
                        FileShare.Read,
                        FileStreamer.StreamBufferSize,
                        FileOptions.WriteThrough | FileOptions.Asynchronous | FileOptions.RandomAccess
                    );

                    // Create discards any existing content, and seeking to the end makes new
                    // chunks append after what this segment has written.
                    stream.Seek(0L, SeekOrigin.End);
                    return stream;
                }, rct),
                cancellationToken);
            
            return result;
        }

        void Close(bool doDeleteExistingFile)
        {
            if (_segmentFileStream != null)
            {
                try
                {
                    using (_segmentFileStream)
                    {
                        // Flush(true) also flushes OS buffers to disk before closing. A failure is
                        // only logged, and the stream reference is still dropped.
                        _segmentFileStream.Flush(true);
                        _segmentFileStream.Close();
                    }
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(this, $"Failed to close FileStream for '{_segmentFilePath.FullPath}'", e);
                }

                _segmentFileStream = null;
            }

            if (doDeleteExistingFile && File.Exists(_segmentFilePath.FullPath))
            {
                try
                {
                    // Chunks are unmarked before the delete, so they read as not shadowed even if
                    // the delete fails, which is only logged.
                    _chunks?.ForEach(shadowChunkInfo => { shadowChunkInfo.Shadowed = false; });
                    if (File.Exists(_segmentFilePath.FullPath))
                        File.Delete(_segmentFilePath.FullPath);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(this, $"Failed to delete '{_segmentFilePath.FullPath}'", e);
                }
            }
        }

        void CheckOpen()
        {
            if (!IsOpen)
                throw new InvalidOperationException($"Cannot operate on closed shadow segment ({FirstChunkNumber}-{LastChunkNumber})");
        }

        /// <summary>
        /// Closes and deletes the segment file. Errors here are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            LoggingHelper.LogVerbose(this, () => $"Disposing segment file '{_segmentFilePath}'");

            Close(true);
        }
    }
}
