/*
 * Contract for a disposable cache that maps chunk hashes to a value type T. Add takes cloud object
 * metadata and a priority and returns a T, and FuncHashByMeta exposes the mapping from metadata to
 * T. Get is asynchronous and yields a nullable T, while GetUnusedChunks reports the unused hashes,
 * their count and their total size.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.BA.Core;

namespace WelmeVio.CloudDirectories
{
    internal interface IChunkHashesCache<T> : IDisposable where T : struct
    {
        bool IsInitialized { get; }

        Func<CloudObjectMetadata, T> FuncHashByMeta { get; }

        T Add(ChunkHash hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority);

        Task Wait(CancellationToken cancellationToken, TimeSpan timeout, Func<int, TransferStats2, TransferStats2> funcProgress);

        Task<T?> Get(ChunkHash hash, CancellationToken cancellationToken);

        (IEnumerable<CloudObjectHash> unusedHashes, int unusedHashesCount, long unusedHashesTotalSize) GetUnusedChunks();

        void SetMaxRetainUntilDateInExistingSyncCache(ChunkHash hash, DateTime retainUntilDate);

        bool SetChunkHashSyncInExistingCache(ChunkHash hash);
    }
}
