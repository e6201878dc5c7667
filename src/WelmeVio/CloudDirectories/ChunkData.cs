/*
 * Holds one chunk's data in a memory stream and turns it, at most once, into its stored form
 * through the given FileStreamer: optionally compressed, then optionally encrypted. Transform must
 * run before TransformedStream, TransformedSize or GetHashMD5 is used, since TransformedStream
 * throws until then. Cleanup releases the held stream, honoring the leave-open request only for
 * the untransformed original.
 */
using System;
using System.IO;

using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
    internal sealed class ChunkData
    {
        private MemoryStream _chunkStream;
        /// <summary>
        /// When true, the caller keeps ownership of the original stream until Transform replaces
        /// it.
        /// </summary>
        private readonly bool _leaveOpen;
        private HashMD5 _hashMD5;
        private bool _transformed;
        public MemoryStream TransformedStream { get { if (_transformed) return _chunkStream; else throw new InvalidOperationException(string.Format("{0}() was not called.", "Transform")); } }
        public int TransformedSize { get { return ChunkUtils.Get(TransformedStream); } }
        public HashMD5 HashMD5 { get { return _hashMD5; } }
        public ChunkData(ChunkHash hash, MemoryStream chunkStream, bool leaveOpen)
        {
            if (chunkStream == null) { throw new ArgumentNullException("chunkStream");}
            _chunkStream = chunkStream;
            _leaveOpen = leaveOpen;
            _hashMD5 = HashMD5.Default;
            _transformed = false;
        }

        public async Task Transform(ChunkHash chunkHash, FileStreamer fileStreamer, CancellationToken cancellationToken, bool useCompression, bool useEncryption)
        {
            if (_transformed) return;
            var tsk1Stream = _chunkStream;
            // True once tsk1Stream is an intermediate stream created here. The first stage
            // therefore leaves the original alone, and the encryption stage disposes only a
            // compressed stream made by the first stage.
            bool disposeTheChunkStream = false;
            try
            {
                if (useCompression)
                {
                    var tsk1StreamPrev = tsk1Stream;
                    tsk1Stream = await fileStreamer.CompressChunkAsync(chunkHash, tsk1StreamPrev, cancellationToken);
                    if (disposeTheChunkStream) tsk1StreamPrev.Dispose();
                    disposeTheChunkStream = true;
                }

                if (useEncryption)
                {
                    var tsk2StreamPrev = tsk1Stream;
                    tsk1Stream = await fileStreamer.EncryptChunkAsync(chunkHash, tsk1Stream, cancellationToken);
                    if (disposeTheChunkStream) tsk2StreamPrev.Dispose();
                    disposeTheChunkStream = true;
                }
                // Rewinds so readers and the hash start at the first byte. An empty result after
                // the stages is rejected.
                tsk1Stream.Position = 0;
                if (tsk1Stream.Length == 0) throw new InvalidOperationException(string.Format("The chunk ({0}) is INVALID!", chunkHash));
            }
            catch
            {
                // Disposes only a stream created here; the original stays held by this object, so
                // a later Cleanup can release it.
                if (disposeTheChunkStream && false == object.ReferenceEquals(tsk1Stream, _chunkStream)) tsk1Stream.Dispose();
                throw;
            }
            // Runs only when a stage produced a new stream, while _transformed is still false, so the
            // original stream is disposed only when the caller did not ask to leave it open.
            if (false == object.ReferenceEquals(tsk1Stream, _chunkStream)) Cleanup();
            _chunkStream = tsk1Stream;
            // Once this is set, Cleanup disposes the held stream regardless of _leaveOpen,
            // including the original when neither stage ran.
            _transformed = true;
        }
        /// <summary>
        /// Computes the MD5 of the transformed stream on first call and caches it. While the cached
        /// value is still the default, it is recomputed on each call.
        /// </summary>
        public HashMD5 GetHashMD5() { if (!HashMD5Extensions.IsDefault(_hashMD5)) return _hashMD5; _hashMD5 = HashMD5.Compute(TransformedStream); return _hashMD5; }
        public void Cleanup(){ if (_transformed || !_leaveOpen) {_chunkStream?.Dispose(); _chunkStream = null;}}
    }
}
