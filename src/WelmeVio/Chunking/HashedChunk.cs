/*
 * Pairs a chunk's hash with its chunk-and-info record; both are set once in the constructor and
 * only readable from outside.
 */
using System.IO;

using WelmeVio.Encryption;

namespace WelmeVio.Chunking
{
    public class HashedChunk
    {
        public ChunkHash Hash { get; private set; }
        /// <summary>
        /// Reads through ChunkAndInfo on each access instead of holding its own stream reference.
        /// </summary>
        public Stream ChunkStream { get { return ChunkAndInfo.ChunkStream; } }
        public ChunkAndInfo ChunkAndInfo { get; private set;}
        
        public HashedChunk(ChunkHash hash, ChunkAndInfo chunkAndInfo)
        {
            Hash = hash;
            ChunkAndInfo = chunkAndInfo;
        }
    }
}
