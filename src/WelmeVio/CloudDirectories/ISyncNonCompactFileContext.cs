/*
 * Contract for syncing a file's non-compact chunks. Next yields the next item as a Maybe, paired
 * with a flag. Per-item functions supply the hash and the async step that turns a hash into a
 * ChunkIdentifier, and OnCompletedChunk receives that result.
 */
using WelmeVio.Chunking;
using WelmeVio.Functional;
using System;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;

namespace WelmeVio.CloudDirectories
{
    internal interface ISyncNonCompactFileContext<T> where T : ICanGetChunkInfo
    {
        string NameForLog { get; }
        SemaphoreSlim SyncSemaphore { get; }
        Task<Tuple<Maybe<T>, bool>> Next(CancellationToken cancellationToken);
        void OnCompletedChunk(ChunkIdentifier chunkId, T info);
        Func<ChunkHash> GetHashFunc(T info);
        Func<ChunkHash, CancellationToken, Task<ChunkIdentifier>> GetSyncChunkFunc(
            T info, TransferStats2 fileStats);
    }
}
