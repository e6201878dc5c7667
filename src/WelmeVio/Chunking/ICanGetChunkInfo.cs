/*
 * Declares one read-only ChunkInfo property for types that report chunk information.
 */
using WelmeVio.Logging;

namespace WelmeVio.Chunking
{
    public interface ICanGetChunkInfo
    {
        ChunkInfo ChunkInfo { get; }
    }
}
