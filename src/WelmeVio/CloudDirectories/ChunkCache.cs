/*
 * Caches chunk bytes only while more reads of them are expected. Setup counts how often each hash
 * appears in a stream, and each non-forced GetOrAdd decrements that count. While reads remain, the
 * call passes through to DiskCache; once the count reaches zero, the entry is pulled out of
 * DiskCache, its bytes are handed back and its file is deleted. Setup must count a hash before
 * reads of it arrive. When disabled, every call returns the source task unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using System.Reactive.Linq;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using WelmeVio.Collections;
using WelmeVio.ErrorHandling;
using WelmeVio.IO;
using WelmeVio.Functional;

namespace WelmeVio.CloudDirectories
{
    internal class ChunkCache : IDisposable
    {
        private readonly DiskCache diskCache;

        private readonly bool _enabled;
       
        /// <summary>
        /// Remaining expected reads per hash; it goes negative for hashes that Setup never saw.
        /// </summary>
        private readonly ConcurrentDictionary<ChunkHash, int> referenceCountDict = new ConcurrentDictionary<ChunkHash, int>();

        public ChunkCache(Path cacheFolderPath, int memCacheCapacity, bool enabled)
        { 
            diskCache = new DiskCache(cacheFolderPath, memCacheCapacity);
            _enabled = enabled;
        }

        public Task<byte[]> GetOrAdd(ChunkHash hash, Task<byte[]> task, bool forceAddToCache)
        { 
            if (!_enabled)
            {
                return task;
            }
                                 
            if (!forceAddToCache)
            {
                // A hash with no entry starts at -1 and is never cached. Example: Setup saw the
                // hash twice, so the count is 2; the first read leaves 1 and is cached, and the
                // second leaves 0 and takes the removal path below.
                var referenceCount = referenceCountDict.AddOrUpdate(hash, -1, (_, rc) => rc - 1);
                if (referenceCount <= 0)
                {
                    // We have read too many times (referenceCount <= 0) - that 
                    // means the reference count was wrong and we don't need to cache
                    if(diskCache.TryRemove(hash, true, out var chunkTask, out var removeTask))
                    {
                        // Blocks until the file is deleted; that deletion is chained after the
                        // pending write or read, so chunkTask is settled by then.
                        removeTask.Wait();
                        return chunkTask;
                    }

                    return task;
                }
            }

            return diskCache.GetOrAdd(hash, task);
        }

        public bool AddIfReferenced(ChunkHash hash, Func<byte[]> f)
        {
            if (!_enabled)
            {
                return false;
            }

            // f runs only for referenced hashes, so unreferenced chunks are never copied; forcing
            // the add leaves the count untouched for the later real read.
            if (referenceCountDict.TryGetValue(hash, out var referenceCount) && referenceCount > 0)
            {
                var task = Task.FromResult(f());

                var ret = GetOrAdd(hash, task, true);

                // True only when this task became the cached entry; if an entry already existed,
                // that entry is returned instead and the result is false.
                return ret == task;
            }

            return false;
        }

        public Task AddChunksIfReferenced(IObservable<Async.Resource<HashedChunk>> hashedChunks)
        {
            if (!_enabled)
            {
                return TaskEx.Empty;
            }
           
            return hashedChunks.ForEachAsync(resource =>
            {
                using(resource)
                {
                    // The array is built inside the using block, before the resource and its
                    // stream are disposed.
                    AddIfReferenced(resource.Value.Hash, () =>
                    {
                        return resource.Value.ChunkStream.ToArray();
                    });
                }
            });
        }

        public void Setup(IObservable<ChunkHash> hashes, CancellationToken cancellationToken)
        {
            if (!_enabled)
            {
                return;
            }

            hashes.Subscribe(hash =>
            {
                referenceCountDict.AddOrUpdate(hash, 1, (_, n) => n + 1);
            }, cancellationToken);
        }

        public void Dispose()
        {
            diskCache.Dispose();
        }
    }
}
