using System.IO;

namespace WelmeVio.Chunking
{
    /// <summary>
    /// The bytes of one chunk read from a file, with its place in that file.
    /// </summary>
    public class ChunkAndInfo : ICanGetChunkInfo
    {
        public MemoryStream ChunkStream { get; private set; }
        public ChunkInfo ChunkInfo { get; private set; }

        public ChunkAndInfo(MemoryStream chunkStream, ChunkInfo chunkInfo)
        {
            ChunkStream = chunkStream;
            ChunkInfo = chunkInfo;
        }
    }
}
