using System.IO;

namespace WelmeVio.Chunking
{
    /// <summary>
    /// The bytes of one chunk read from a file, with its place in that file.
    /// </summary>
    public struct ChunkAndInfo : ICanGetChunkInfo
    {
        public MemoryStream ChunkStream { get; private set; }
        public ChunkInfo ChunkInfo { get; private set; }

        public ChunkAndInfo(MemoryStream chunkStream, ChunkInfo chunkInfo)
            : this()
        {
            ChunkStream = chunkStream;
            ChunkInfo = chunkInfo;
        }
    }
}
