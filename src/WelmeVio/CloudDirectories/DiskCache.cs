/*
 * Keeps chunk bytes in two tiers: an LRU of byte-array tasks in memory, and one file per hash in a
 * cache folder, with dict mapping each hash to a task that completes once its file is written. On
 * a memory hit GetOrAdd returns the shared task; otherwise the first caller for a hash starts
 * writing the file and gets the source task back, while later callers wait for that write and read
 * the file. A failed read drops the hash from both tiers and retries as a miss. TryRemove deletes
 * a file only after its pending write and any read finish.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Reactive.Linq;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using WelmeVio.Collections;
using WelmeVio.ErrorHandling;
using WelmeVio.Functional;
using Path = WelmeVio.Traverser.Path;


namespace WelmeVio.CloudDirectories
{
    internal class DiskCache : IDisposable
    {

        private readonly Path cacheFolderPath;

        /// <summary>
        /// Holds tasks rather than bytes, so concurrent callers for one hash share a single pending
        /// result.
        /// </summary>
        private readonly LruCache<ChunkHash, Task<byte[]>> memCache;

        /// <summary>
        /// Updated with Interlocked because GetOrAdd runs concurrently; reported only by Dispose.
        /// </summary>
        private int _memCacheHitCount = 0;
        private int _diskCacheHitCount = 0;
        private int _cacheMissCount = 0;

        /// <summary>
        /// Completes once the hash's file is fully written, or faults if writing fails.
        /// </summary>
        private readonly ConcurrentDictionary<ChunkHash, Task> dict = new ConcurrentDictionary<ChunkHash, Task>();

        private int _diskCacheCapacity = 500;

        public DiskCache(Path cacheFolderPath, int memCacheCapacity)
        {
            _diskCacheCapacity = 10 * memCacheCapacity;

            this.cacheFolderPath = cacheFolderPath;
            this.memCache = new LruCache<ChunkHash, Task<byte[]>>(memCacheCapacity);

            Directory.CreateDirectory(cacheFolderPath.NormalPath);
        }

        public Task<byte[]> GetOrAdd(ChunkHash hash, Task<byte[]> task)
        {
            // The placeholder goes in first so that later callers for this hash get the same task;
            // a different returned task means an entry already existed.
            var memCacheTcs = new AutoCancelTaskCompletionSource<byte[]>();
            var memCacheTask = memCache.GetOrAdd(hash, memCacheTcs.Task);
            if (memCacheTask != memCacheTcs.Task)
            {
                Interlocked.Increment(ref _memCacheHitCount);
                memCacheTcs.Dispose();
                return memCacheTask;
            }

            var diskCacheTcs = new AutoCancelTaskCompletionSource<Unit>();
            // Only the caller whose task lands in dict writes the file; the others fall through to
            // reading it.
            var cachedTask = dict.GetOrAdd(hash, diskCacheTcs.Task);
            if (cachedTask == diskCacheTcs.Task)
            {
                Interlocked.Increment(ref _cacheMissCount);
                // Not awaited: the write runs in the background, and the caller gets the source
                // task without waiting for disk.
                WriteToDiskCache(hash, task, diskCacheTcs);

                // The memory entry takes the source task's outcome, so callers already waiting on
                // it see the same bytes or error.
                memCacheTcs.TrySetFromTask(task);

                return task;
            }
            else
            {
                Interlocked.Increment(ref _diskCacheHitCount);
                diskCacheTcs.Dispose();

                Task<byte[]> ret = Task.FromResult<byte[]>(null);

                try
                {
                    ret = cachedTask.ThenAsync(() => ReadFromDiskCache(hash)); // then add to memCache
                    // Blocks until both the write and the read finish; a failure in either
                    // surfaces here as an exception.
                    var bytes = ret.Result;
                    memCacheTcs.SetResult(bytes);
                }
                catch (Exception e)
                {
                    ret = null;
                    EventLog.LogError(ErrorLevel.Error, "ChunkCache", "", "Error reading cached chunk " + hash.ToString(), e);
                }

                if (ret == null)
                {
                    // Clears both tiers and waits for the deletion, so the retry below starts from
                    // a miss and rewrites the file. memCacheTcs has left the LRU at this point, so
                    // setting it only reaches callers that already hold it.
                    if(TryRemove(hash, false, out var ignore, out Task removeTask))
                    {
                        removeTask.Wait();
                    }

                    ret = GetOrAdd(hash, task);
                    memCacheTcs.TrySetFromTask(ret);
                }

                return ret;
            }
        }

        public bool TryRemove(ChunkHash hash, bool readBeforeRemoval, out Task<byte[]> task, out Task removeTask)
        {
            var removed = false;
            task = null;
            removeTask = TaskEx.Empty;

            // With a memory entry, task is that entry and readBeforeRemoval is not consulted; the
            // file is deleted once its write task ends.
            if (memCache.TryRemove(hash, out task))
            {
                if (dict.TryRemove(hash, out var _removeTask))
                {
                    removeTask = _removeTask.Then(() => Remove(hash));
                }

                removed = true;
            }
            else
            {
                if (dict.TryRemove(hash, out var _task))
                {
                    if (readBeforeRemoval)
                    {
                        // Deletion is chained after the read so the file still exists while it is
                        // being read.
                        task = _task.ThenAsync(() => ReadFromDiskCache(hash));
                        removeTask = task.Then(() => Remove(hash));
                    }
                    else
                    {
                        removeTask = _task.Then(() => Remove(hash));
                    }

                    removed = true;
                }
            }

            // False when neither tier holds the hash; task is then null and removeTask is an empty
            // task.
            return removed;
        }

        private void Remove(ChunkHash hash)
        {
            try
            {
                // Failures are logged, not thrown, so they do not fault the removal task chained
                // onto this.
                System.IO.File.Delete(GetPath(hash).NormalPath);
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, "ChunkCache", "", "Error deleting temporary file for hash " + hash.ToString(), e);
            }
        }

        public void Dispose()
        {
            try
            {
                EventLog.LogDebug("DiskCacheStats", string.Format("Memory Cache hits: {0}, Disk Cache hits: {1}, Cache misses: {2}",
                    _memCacheHitCount, _diskCacheHitCount, _cacheMissCount));

                memCache.CaheEntryRemoved -= OnHashRemovedFromMemCache;

                if (Directory.Exists(cacheFolderPath.NormalPath))
                {
                    // Deletes every cached file along with the folder; errors here are logged, not
                    // thrown.
                    Directory.Delete(cacheFolderPath.NormalPath, true);
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, "ChunkCache", "", "Error deleting ChunkCache temporary directory", e);
            }
        }

        private Path GetPath(ChunkHash hash)
        {
            // Each hash's file is named by the hash's string form inside the cache folder.
            return (Path)cacheFolderPath / (Path.Component)hash.ToString();
        }

        /// <summary>
        /// If the write fails or is cancelled, the partial file is deleted, the hash leaves dict and tcs is failed.
        /// Cancellation is not logged.
        /// </summary>
        private async Task WriteToDiskCache(ChunkHash hash, Task<byte[]> task, TaskCompletionSource<Unit> tcs)
        {
            string diskCachePath = null;
            try
            {
                diskCachePath = GetPath(hash).NormalPath;

                // A faulted or cancelled source task throws here and takes the cleanup path.
                var inputBytes = await task;
                using(var ms = new MemoryStream(inputBytes))
                using(var fs = File.OpenWrite(diskCachePath))
                {
                    await ms.CopyToAsync(fs);
                }

                tcs.SetResult(Unit.Instance);
                
            }
            catch (Exception e)
            {
                // The dict removal below matches both key and value, so an entry re-added for this
                // hash in the meantime is kept.
                Remove(hash);
                ((ICollection<KeyValuePair<ChunkHash, Task>>)dict).Remove(new KeyValuePair<ChunkHash, Task>(hash, tcs.Task));
                tcs.TrySetException(e);
                if(e is OperationCanceledException == false)
                { 
                    EventLog.LogError(ErrorLevel.Warning, "DiskCache", "", "Error writing to disk cache : " + (diskCachePath ?? "Unknown"), e);
                }                
            }
        }

        private async Task<byte[]> ReadFromDiskCache(ChunkHash hash)
        {
            using (var fs = File.Open(GetPath(hash).NormalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var ms = new MemoryStream((int)fs.Length))
            {
                await fs.CopyToAsync(ms);
                // The stream's capacity equals the file length, so for a file whose size does not
                // change during the read, GetBuffer's array holds exactly its bytes.
                return ms.GetBuffer();
            }
        }



        private void OnHashRemovedFromMemCache(object sender, CacheEntryEventArgs<ChunkHash, Task<byte[]>> args)
        {
            RemoveWithRetry(args.Key);
        }

        private void RemoveWithRetry(ChunkHash hash)
        {
            try
            {
                Task<byte[]> ignoretask = null;
                Task removeTask = null;
                Retry.Do(() =>
                {
                    if (TryRemove(hash, false, out ignoretask, out removeTask))
                    {
                        removeTask.Wait();
                    }
                }, null, TimeSpan.FromSeconds(1), 15);
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Error, "ChunkCache", "", "Error deleting ChunkCache temporary directory", e);
            }
        }
    }
}
