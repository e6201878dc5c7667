/*
 * Three priority levels, valued 0 to 2, that IChunkHashesCache.Add takes with each entry.
 */
namespace WelmeVio.CloudDirectories
{
    internal enum ChunkHashesCacheAddPriority : int
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
