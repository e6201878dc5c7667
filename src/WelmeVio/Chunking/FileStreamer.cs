/*
 * Turns chunk data held in MemoryStreams into stored form and back, by hashing with a key-derived
 * Hasher, GZip compression and AES encryption whose IV comes from the chunk hash. Each transform
 * reads its input from position 0 and returns a new MemoryStream left positioned at its end. The
 * decoding methods rewind their own input, so results can be passed straight on. The hash used to
 * encrypt a chunk must be given again to decrypt it. When verbose logging is on, each step is
 * timed and logged with its input and output sizes.
 */
using WelmeVio.Encryption;
using WelmeVio.Logging;
using System;
using System.Diagnostics;
using EventLog = WelmeVio.Logging.EventLog;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Chunking
{
    public class FileStreamer
    {
        private readonly Hasher hasher;
        private readonly Key key;

        public static int MaxChunkSize
        {
            get => Chunker.MaxChunkSize;
        }
        public static int StreamBufferSize {
            get => MaxChunkSize;
        }

        /// <summary>
        /// Block size for the manual copy loop and for CopyToAsync in encryption and decryption.
        /// </summary>
        private const int BUFFER_SIZE = 4096;

        public FileStreamer(Key key)
        {
            hasher = new Hasher(key);
            this.key = key;
        }

        public ChunkHash ComputeHash(MemoryStream stream, bool enableLog = false)
        {
            // Timing runs only when the caller asks for logging and verbose logging is on;
            // otherwise the logged elapsed time is empty.
            var stopWatch = enableLog && EventLog.VerboseLoggingEnabled ? Stopwatch.StartNew() : null;
            var hash = hasher.ComputeHash(stream);
            stopWatch?.Stop();
            if (enableLog)
            {
                LoggingHelper.LogVerbose(this, () => $"Chunk {hash}, {stream.Length}, {stopWatch?.ElapsedMilliseconds}");
            }
            return hash;
        }

        public void LogStatistics()
        {
            Chunker.LogStatistics();
        }

        private readonly Compressor compressor = new Compressor();

        public async Task<MemoryStream> CompressChunkAsync(ChunkHash hash, MemoryStream stream, CancellationToken cancellationToken)
        {
            var stopWatch = EventLog.VerboseLoggingEnabled ? Stopwatch.StartNew() : null;
            var output = new MemoryStream();
            try
            {
                // leaveOpen keeps output usable after the GZip wrapper is disposed; disposal
                // writes the GZip trailer, so output.Length is only read after this block.
                using (var compressedStream = compressor.CompressStream(output))
                {
                    stream.Position = 0;
                    await Task.Run(() => CopyToStream(stream, compressedStream, cancellationToken), cancellationToken);
                    // CopyToStream stops silently on cancellation, so this turns a partial copy
                    // into an OperationCanceledException rather than returning truncated data.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            finally
            {
                stopWatch?.Stop();
            }
            LoggingHelper.LogVerbose(this, () => $"Chunk(c) {hash}, {stream.Length} -> {output.Length}, {stopWatch?.ElapsedMilliseconds}");
            return output;
        }

        /// <summary>
        /// Decompresses compressedChunk from its start and throws if the result differs byte for
        /// byte from chunk.
        /// </summary>
        private void CheckCompression(MemoryStream chunk, MemoryStream compressedChunk)
        {
            compressedChunk.Position = 0;
            var decompressedChunk = new MemoryStream();
            using (var decompressedStream = compressor.Decompress(compressedChunk))
            {
                decompressedStream.CopyTo(decompressedChunk);
            }

            var bytes = chunk.ToArray();
            if (decompressedChunk.ToArray().SequenceEqual(bytes) == false)
            {
                throw new ApplicationException("Compression not reversible");
            }
        }

        private void CopyToStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken)
        {
            var buffer = new byte[BUFFER_SIZE];
            int read;
            // Cancellation is checked after each read, so the block just read is dropped once it
            // is requested.
            while ((read = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                outputStream.Write(buffer, 0, read);
            };
        }

        public async Task<MemoryStream> EncryptChunkAsync(ChunkHash hash, MemoryStream stream, CancellationToken cancellationToken)
        {
            var stopWatch = EventLog.VerboseLoggingEnabled ? Stopwatch.StartNew() : null;
            var output = new MemoryStream();
            try
            {
                // A new Encryptor per chunk is needed because the IV comes from this chunk's hash;
                // DecryptChunkAsync must receive the same hash.
                using (var encryptor = new Encryptor(key, hash))
                {
                    output.Position = 0;
                    using (var cs = encryptor.Encrypt(output))
                    {
                        stream.Position = 0;
                        await stream.CopyToAsync(cs, BUFFER_SIZE, cancellationToken);
                        // Writes the final padded block; with AES's default PKCS7 padding, 100
                        // input bytes become 112, and 96 also become 112 because a full block of
                        // padding is added.
                        cs.FlushFinalBlock();
                    }
                }
            }
            finally
            {
                stopWatch?.Stop();
            }
            LoggingHelper.LogVerbose(this, () => $"Chunk(e) {hash}, {stream.Length} -> {output.Length}, {stopWatch?.ElapsedMilliseconds}");
            return output;
        }

        public async Task<MemoryStream> DecompressChunkAsync(ChunkHash hash, MemoryStream stream, CancellationToken cancellationToken, bool leaveOpenInCaseOfSuccess)
        {
            var stopWatch = EventLog.VerboseLoggingEnabled ? Stopwatch.StartNew() : null;
            var output = new MemoryStream();
            try
            {
                stream.Position = 0;
                // Unlike the compressing wrapper, this one reads from the input, so output
                // receives plain bytes.
                using (var decompressStream = compressor.Decompress(stream))
                {
                    await Task.Run(() => CopyToStream(decompressStream, output, cancellationToken), cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            finally
            {
                stopWatch?.Stop();
            }
            LoggingHelper.LogVerbose(this, () => $"Chunk(dc) {hash}, {stream.Length} -> {output.Length}, {stopWatch?.ElapsedMilliseconds}");
            // The input is disposed only on success; if anything above throws, this line is
            // skipped and the caller still owns stream.
            if (!leaveOpenInCaseOfSuccess)
            {
                stream.Dispose();
            }
            return output;
        }

        public async Task<MemoryStream> DecryptChunkAsync(ChunkHash hash, MemoryStream stream, CancellationToken cancellationToken, bool leaveOpenInCaseOfSuccess)
        {
            var stopWatch = EventLog.VerboseLoggingEnabled ? Stopwatch.StartNew() : null;
            var output = new MemoryStream();
            try
            {
                using (var encryptor = new Encryptor(key, hash))
                {
                    using (var cs = encryptor.Decrypt(output))
                    {
                        stream.Position = 0;
                        await stream.CopyToAsync(cs, BUFFER_SIZE, cancellationToken);
                        // Completes decryption and strips the padding, so output has the original
                        // plaintext length.
                        cs.FlushFinalBlock();
                    }
                }
            }
            finally
            {
                stopWatch?.Stop();
            }
            LoggingHelper.LogVerbose(this, () => $"Chunk(de) {hash}, {stream.Length} -> {output.Length}, {stopWatch?.ElapsedMilliseconds}");
            if (!leaveOpenInCaseOfSuccess)
            {
                stream.Dispose();
            }
            return output;
        }
    }
}
