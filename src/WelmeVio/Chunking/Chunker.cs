using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.Chunking
{
    /// <summary>
    /// Cuts a file into content-defined chunks: a rolling hash over the last WindowSize bytes marks
    /// a boundary where its low bits are zero, never before MinChunkSize and always at MaxChunkSize,
    /// so an insertion in a file moves only the chunks around it.
    /// </summary>
    public static class Chunker
    {
        public const int WindowSize = 64;
        public const int MinChunkSize = 256 * 1024;
        public const int MaxChunkSize = 4 * 1024 * 1024;
        private const uint BoundaryMask = (1u << 20) - 1;

        private static readonly uint[] Table = CreateTable();
        private static long _chunkCount;
        private static long _byteCount;

        private static uint[] CreateTable()
        {
            // A fixed table (xorshift from a fixed seed): the boundaries must be the same on every run.
            var table = new uint[256];
            var x = 2463534242u;
            for (var i = 0; i < table.Length; i++)
            {
                x ^= x << 13;
                x ^= x >> 17;
                x ^= x << 5;
                table[i] = x;
            }
            return table;
        }

        private static uint Rotate(uint x, int n)
        {
            n &= 31;
            return n == 0 ? x : (x << n) | (x >> (32 - n));
        }

        /// <summary>
        /// Reads the next chunk from the stream's current position. Item2 is true when the stream
        /// has no more bytes after this chunk; Item1 is empty when it had none at all.
        /// </summary>
        public static async Task<Tuple<Maybe<ChunkAndInfo>, bool>> GetChunk(Stream stream, int chunkNumber, CancellationToken cancellationToken, byte[] bufferWindow, byte[] bufferMinChunk)
        {
            var offset = stream.Position;
            var chunk = new MemoryStream();

            var read = 0;
            while (read < bufferMinChunk.Length)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var n = await stream.ReadAsync(bufferMinChunk, read, bufferMinChunk.Length - read, cancellationToken);
                if (n == 0)
                {
                    break;
                }
                read += n;
            }
            chunk.Write(bufferMinChunk, 0, read);

            var endOfStream = read < bufferMinChunk.Length;
            if (!endOfStream)
            {
                // The window starts as the last WindowSize bytes of the minimum chunk.
                uint hash = 0;
                var windowPos = 0;
                for (var i = read - bufferWindow.Length; i < read; i++)
                {
                    bufferWindow[windowPos++] = bufferMinChunk[i];
                    hash = Rotate(hash, 1) ^ Table[bufferMinChunk[i]];
                }
                windowPos = 0;

                await Task.Run(() =>
                {
                    while ((hash & BoundaryMask) != 0 && chunk.Length < MaxChunkSize)
                    {
                        var b = stream.ReadByte();
                        if (b < 0)
                        {
                            endOfStream = true;
                            return;
                        }
                        if ((chunk.Length & 0xffff) == 0)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        chunk.WriteByte((byte)b);
                        var outgoing = bufferWindow[windowPos];
                        bufferWindow[windowPos] = (byte)b;
                        windowPos = (windowPos + 1) % bufferWindow.Length;
                        hash = Rotate(hash, 1) ^ Rotate(Table[outgoing], bufferWindow.Length) ^ Table[(byte)b];
                    }
                }, cancellationToken);

                if (!endOfStream && stream.CanSeek && stream.Position >= stream.Length)
                {
                    endOfStream = true;
                }
            }

            if (chunk.Length == 0)
            {
                return Tuple.Create(Maybe<ChunkAndInfo>.Nothing, true);
            }

            Interlocked.Increment(ref _chunkCount);
            Interlocked.Add(ref _byteCount, chunk.Length);
            chunk.Position = 0;
            var chunkAndInfo = new ChunkAndInfo(chunk, new ChunkInfo(chunkNumber, offset, (int)chunk.Length));
            return Tuple.Create(Maybe.Create(chunkAndInfo), endOfStream);
        }

        public static void LogStatistics()
        {
            var count = Interlocked.Read(ref _chunkCount);
            var bytes = Interlocked.Read(ref _byteCount);
            EventLog.LogDebug("Chunker", $"Chunks read: {count}, bytes: {bytes}, average chunk size: {(count == 0 ? 0 : bytes / count)}");
        }
    }
}
