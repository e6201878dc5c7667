/*
 * Keeps a concurrent map from chunk hash to a per-chunk value T, filled in the background by
 * listing the chunk objects of the coordinator's container. The fill task is created on first use
 * and sets IsFull only when the whole listing finishes uncancelled. Add merges listing results and
 * caller updates through the supplied factory. Get answers with the stored value, with
 * GetDefault() when a complete listing proves the chunk absent, or with null when the answer is
 * not yet known. Wait reports progress while the fill runs and then cancels it, as Dispose does.
 */
using WelmeVio.Async;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Threading;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using ChunkKey = WelmeVio.Chunking.ChunkHash;

namespace WelmeVio.CloudDirectories
{
    internal abstract class ChunkHashesCache<T> : IChunkHashesCache<T>, IDisposable, ILogCategory where T : struct
    {
        private readonly string _logCategory;
        private readonly CloudCoordinator _coordinator;
        private readonly LazyTask<Unit> _cacheTask;
        private readonly CancellationTokenSource _cancellation;
        /// <summary>
        /// Receives the priority, the metadata and the current value (GetDefault() for a new entry)
        /// and returns the value to store.
        /// </summary>
        private readonly Func<ChunkHashesCacheAddPriority, CloudObjectMetadata, T, T> _funcFactory;
        private readonly Stopwatch _cacheTaskTimer = new Stopwatch();
        /// <summary>
        /// Set once, when FillCache finishes the listing without cancellation or error, and never
        /// reset.
        /// </summary>
        private readonly InterlockedOneWayFlag _cacheFull = new InterlockedOneWayFlag();
        /// <summary>
        /// Makes Get wait until the fill finishes before looking anything up.
        /// </summary>
        private readonly bool _waitToCompleteBeforeUse;
        /// <summary>
        /// When set, a miss in Get is reported as unknown (null) without starting or consulting the
        /// fill task.
        /// </summary>
        private readonly bool _cacheTaskIgnore;
        protected readonly ConcurrentDictionary<ChunkHash, T> _cache;
        protected readonly Lazy<BloomFilter> _fUsedChunks;
        /// <summary>
        /// Read from the registry value CCCacheUnusedMaxItems, default 200000, only when gcEnabled
        /// is true; otherwise it stays 0.
        /// </summary>
        protected readonly long _cacheUnusedMaxItems;
        /// <summary>
        /// Number of listed entries seen so far, including skipped default hashes. It is updated
        /// with Interlocked and passed to the progress callback.
        /// </summary>
        private int chunkHashCount = 0;
        public abstract Func<CloudObjectMetadata, T> FuncHashByMeta { get; }

        public abstract (IEnumerable<CloudObjectHash>, int, long) GetUnusedChunks();

        public abstract void SetMaxRetainUntilDateInExistingSyncCache(ChunkHash hash, DateTime retainUntilDate);
        public abstract bool SetChunkHashSyncInExistingCache(ChunkHash hash);

        protected abstract T GetDefault();
        public ChunkHashesCache( string logCategory, CloudCoordinator coordinator,bool listVersionsIfPresent, Func<ChunkHashesCacheAddPriority, CloudObjectMetadata, T, T> funcFactory,bool waitToCompleteBeforeUse, bool cacheTaskIgnore,bool gcEnabled, Func<BloomFilter> fUsedChunks)
        {
            _logCategory = logCategory;
            if (coordinator == null) throw new ArgumentNullException("coordinator");
            if (funcFactory == null) throw new ArgumentNullException("funcFactory");
            _coordinator = coordinator;
            _cancellation = new CancellationTokenSource();
            _funcFactory = funcFactory;
            _waitToCompleteBeforeUse = waitToCompleteBeforeUse;
            _cacheTaskIgnore = cacheTaskIgnore;
            // The used-chunks filter is built on first access, and a null result from the supplied
            // function becomes an exception.
            _fUsedChunks = new Lazy<BloomFilter>(() => {var usedChunks = fUsedChunks(); if (usedChunks != null) return usedChunks;  else throw new InvalidOperationException("unexpected usedChunks"); }  );
            if (gcEnabled)
            {
                _cacheUnusedMaxItems = ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "CCCacheUnusedMaxItems", 200000);
                WelmeVio.Logging.EventLog.LogDebug(nameof(ChunkHashesCache<T>), string.Format("{0}: {1}", nameof(_cacheUnusedMaxItems), _cacheUnusedMaxItems) );
            }

            // Concurrency level is twice the processor count.
            _cache  = new ConcurrentDictionary<ChunkKey, T>(2 * Environment.ProcessorCount, 32749);
            // Only wraps the fill; listing does not begin until _cacheTask.Value is first read.
            _cacheTask = new LazyTask<Unit>(() => FillCache(listVersionsIfPresent, _cancellation.Token));
        }
        public void Dispose()
        {
            try
            {
                Cancel();
            }
            catch(Exception ex)
            {
                ex.LogError("Cancel() failed!");
            }
        }
        public bool IsInitialized
        {
            get
            {
                // True once the fill has been started, whether or not it has finished.
                return _cacheTask?.IsValueCreated ?? false;
            }
        }
        public bool IsFull { get { return _cacheFull.Value; } }
        public IReadOnlyDictionary<ChunkKey, T> Items
        {
            get
            {
                if (_cache == null) throw new InvalidOperationException(string.Format("{0} is null", nameof(_cache)));
                return _cache;
            }
        }

        #region ILogCategory

        public string Category
        {
            get
            {
                return _logCategory;
            }
        }
        #endregion
        public void Cancel()
        {
            // Does nothing if the fill never started. Otherwise it signals cancellation and blocks
            // until the fill task ends.
            if (_cacheTask.IsValueCreated)
            {
                _cancellation.Cancel();
                _cacheTask.Value.Wait();
            }
        }

        protected void Update(ChunkKey hash, Func<T, T> funcUpdate)
        {
            if (_cache != null)
            {
                // Updates only an entry that already exists. The add branch throws, so calling
                // this for a hash not in the cache raises InvalidOperationException.
                _cache.AddOrUpdate(hash, (h) => { throw new InvalidOperationException(string.Format("UNEXPECTED: {0}", hash)); }, (h, v) => { return funcUpdate(v); });
            }
        }

        public virtual T Add(ChunkKey hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority)
        {
            bool factoryInvoked;
            return Add(hash, metadata, priority, out factoryInvoked);
        }

        /// <summary>
        /// Requires metadata for an existing, non-orphan object. Priorities other than Low always
        /// run the factory, merging into any existing value. Low keeps an existing value, and
        /// factoryInvoked reports whether the factory ran; ConcurrentDictionary may run it for a
        /// racing add whose value is then not kept.
        /// </summary>
        protected T Add(ChunkKey hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority, out bool factoryInvoked)
        {
            factoryInvoked = false;
            if (_cache == null) throw new InvalidOperationException(string.Format("{0} is null", nameof(_cache)));
            if (CloudHelper.ObjectExists(metadata) == false) throw new InvalidOperationException("UNEXPECTED METADATA");
            if ((metadata.IsNotOrphan ?? false) == false) throw new InvalidOperationException("UNEXPECTED IsNotOrphan");
            var defaultT = GetDefault();
            T newT;
            if (priority != ChunkHashesCacheAddPriority.Low)
            {
                newT = _cache.AddOrUpdate(hash, (h) => { return _funcFactory(priority, metadata, defaultT); }, (h, v) => { return _funcFactory(priority, metadata, v); });
            }
            else
            {
                bool tmpFactoryInvoked = false;
                newT = _cache.GetOrAdd(hash, (h) => {
                    tmpFactoryInvoked = true;
                    return _funcFactory(priority, metadata, defaultT);
                });
                factoryInvoked = tmpFactoryInvoked;
            }
            // Get reserves GetDefault() to mean known absent, so a factory result equal to it is
            // rejected.
            if (EqualityComparer<T>.Default.Equals(defaultT, newT)) { throw new InvalidOperationException(string.Format("UNEXPECTED HASHVALUE")); }
            return newT;
        }

        /// <summary>
        /// Without a progress callback, this awaits the fill with the timeout. With one, it polls
        /// every 4 seconds and stops early after the timeout; -1 ms means no limit. Example: with a
        /// 10 s timeout the checks fall at about 4, 8 and 12 s, so the loop breaks on the third.
        /// Errors, including cancellation, are logged and not rethrown.
        /// </summary>
        public async Task Wait(CancellationToken cancellationToken, TimeSpan timeout, Func<int,TransferStats2,TransferStats2> funcProgress)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                if (funcProgress == null)
                {
                    await _cacheTask.Value.AwaitFor(timeout, cancellationToken);
                    return;
                }
                Stopwatch sw = null;
                if (timeout != TimeSpan.FromMilliseconds(-1))
                {
                    sw=Stopwatch.StartNew();
                }
                TransferStats2 transferStats = null;
                var cacheTask = _cacheTask.Value;
                while (cacheTask != await Task.WhenAny(new Task[]{cacheTask, Task.Delay(4000, cancellationToken) }))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // CompareExchange with equal values serves as an atomic read of the counter;
                    // the callback also gets its previous TransferStats2 back.
                    transferStats =  funcProgress(Interlocked.CompareExchange(ref chunkHashCount,0,0), transferStats);
                    if (sw != null && sw.ElapsedMilliseconds > timeout.TotalMilliseconds)
                    {
                        LoggingHelper.LogDebug(this, string.Format("{0}.{1} completed because of timeout", Category,"Wait"));
                        break;
                    }
                }
                if(transferStats!=null)
                {
                    // A final call with -1 closes the progress reporting, made only if the
                    // callback ran at least once.
                    funcProgress(-1, transferStats);
                }
            }
            catch (Exception ex)
            {
                ex.LogError("");
            }
            finally
            {
                // Always cancels the fill afterwards, so a Wait that ends by timeout leaves the
                // cache not full.
                Cancel();
            }
        }
        /// <summary>
        /// Outcomes for a hash not in the map: null (unknown) when _cacheTaskIgnore is set or while
        /// the fill is still running. GetDefault() (known absent) after a fill that completed the
        /// listing. Null again after a fill that ended by error, by cancellation or with listing
        /// unsupported.
        /// </summary>
        public async Task<T?> Get(ChunkHash hash, CancellationToken cancellationToken)
        {
            if (_waitToCompleteBeforeUse)
            {
                if (!this.IsFull)
                {
                    await this.Wait(cancellationToken, TimeSpan.FromMilliseconds(-1), null);
                }
            }
            // Read before the lookup, so a fill that completes between the two steps cannot make a
            // miss look like a proven absence.
            bool isFull = this.IsFull;

            if (_cache == null) throw new InvalidOperationException(string.Format("{0} is null", nameof(_cache)));
            if (_cache.TryGetValue(hash, out T t))
            {
                return t;
            }
            else if (_cacheTaskIgnore || _cacheTask.Value.IsCompleted == false)
            {
                return default(T?);
            }
            else
            {
                if(isFull)
                {
                    return GetDefault();
                }
                return default(T?);
            }
        }
        /// <summary>
        /// Hook for subclasses to collect orphaned chunks found by the listing; returning true
        /// counts the chunk as one to be deleted. The base keeps nothing.
        /// </summary>
        protected virtual bool AddOrphanChunk(ChunkHash hash, CloudObjectMetadata metadata)
        {
            return false;
        }
        /// <summary>
        /// Runs the listing on the thread pool, checking and normalizing each listed object before
        /// it reaches the cache. Per-kind counters feed the summary log line at the end.
        /// </summary>
        private Task<Unit> FillCache(bool listVersionsIfPresent, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                var logMessage = string.Format("{0}.{1} Started", Category, nameof(FillCache));
                LoggingHelper.LogDebug(this, logMessage);
                LoggingHelper.LogVerbose(this, () => { return logMessage; });
                _cacheTaskTimer.Start();
                long invalidChunksCount = 0;
                long zeroChunksCount = 0;
                long orphanChunksCount = 0;
                long orphanChunksToBeDeletedCount = 0;
                long unversionedChunksCount = 0;

                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (_coordinator.Container.IsListObjectsAsyncSupported)
                    {
                        await _coordinator.ListChunkHashes(cancellationToken, listVersionsIfPresent ? ListObjectsAsyncKind.ListVersionsIfPresent : ListObjectsAsyncKind.Default, true, (h, metadata) =>
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // Default hashes are skipped but still counted in chunkHashCount.
                            if (h.IsDefault())
                            {
                                LoggingHelper.LogDebug(this, string.Format("INGORED (LIST): {0}:{1}", h, metadata));
                                Interlocked.Increment(ref chunkHashCount);
                                return;
                            }

                            if (metadata.IsNotOrphan == null) throw new InvalidOperationException("UNEXPECTED IsNotOrphan is NULL");
                            if (listVersionsIfPresent && metadata.VersionId==null)
                            {
                                unversionedChunksCount++;
                                LoggingHelper.LogDebug(this, string.Format("UNVERSIONED CHUNK (LIST): {0}:{1}", unversionedChunksCount,h));
                            }

                            // A negative size is counted as invalid and replaced by 0, so a
                            // non-orphan chunk of that kind is then also counted as zero-size.
                            if (metadata.Size < 0)
                            {
                                invalidChunksCount++;
                                LoggingHelper.LogDebug(this, string.Format("INVALID CHUNK (LIST): {0}:{1}:{2}", invalidChunksCount, h, CloudProperties.VersionIdToString(metadata.VersionId)));
                                metadata = metadata.WithSize(0);
                            }

                            if ((metadata.IsNotOrphan ?? false) == false)
                            {
                                orphanChunksCount++;
                                if (AddOrphanChunk(h, metadata))
                                {
                                    orphanChunksToBeDeletedCount++;
                                }
                            }
                            else
                            {
                                if (metadata.Size == 0)
                                {
                                    zeroChunksCount++;
                                    LoggingHelper.LogDebug(this, string.Format("ZERO CHUNK (LIST): {0}:{1}:{2}", zeroChunksCount, h, CloudProperties.VersionIdToString(metadata.VersionId)));
                                }
                                // Low priority keeps any value a caller has already added for this
                                // hash.
                                Add(h, metadata, ChunkHashesCacheAddPriority.Low);
                            }
                            Interlocked.Increment(ref chunkHashCount);
                        });
                        cancellationToken.ThrowIfCancellationRequested();
                        // Reached only when the whole listing ran without a cancellation request.
                        // Any exception skips it, leaving IsFull false.
                        _cacheFull.Value = true;
                    }
                    else
                    {
                        // Without listing support the cache is not filled and never becomes full,
                        // so Get reports misses as unknown.
                        LoggingHelper.LogDebug( this, string.Format("WARNING! {0} is False", nameof(_coordinator.Container.IsListObjectsAsyncSupported)));
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged rather than rethrown, so the summary below is still
                    // logged and the task returns Unit.
                    ex.LogError( string.Format("{0}.{1} has failed to complete", Category, nameof(FillCache)));
                    LoggingHelper.LogVerbose(this, () => { return string.Format("{0}.{1} has failed to complete: {2} {3}", Category, nameof(FillCache), ex.GetType().Name, ex.Message); });
                }

                _cacheTaskTimer.Stop();
                logMessage = string.Format("{0}.{1} finished ({2}). (Count: {3}; Orphans: {4}; OrphansToDelete: {5}; ZeroChunks: {6}; InvalidChunks: {7}; UnversionedChunks: {8}). Elapsed: {9:F4}",
                    Category, nameof(FillCache), IsFull, chunkHashCount, orphanChunksCount, orphanChunksToBeDeletedCount, zeroChunksCount,  invalidChunksCount, unversionedChunksCount, _cacheTaskTimer.Elapsed.TotalMinutes);
                LoggingHelper.LogDebug( this, logMessage);
                LoggingHelper.LogVerbose( this, () => { return logMessage; });

                return Unit.Instance;

            });
        }
    }
}
