/*
 * Keeps a set of chunk hashes known to be in cloud storage, filled once on the thread pool by
 * listing chunk hashes through the coordinator. The fill task is only created when
 * `_cacheTask.Value` is first read. Each listed chunk with a positive size goes through Add into
 * either a concurrent dictionary or a Bloom filter, chosen in the constructor. Contains answers
 * true, false or null (unknown), depending on whether the fill has ended and whether it listed
 * everything. Cancel, Dispose and every Wait cancel the shared token and block until the fill task
 * ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
    internal class ChunkHashesCache : IDisposable, ILogCategory
    {
        private readonly string _logCategory;
        private readonly CloudCoordinator _coordinator;
        private readonly LazyTask<Unit> _cacheTask;
        private readonly CancellationTokenSource _cancellation;
        /// <summary>
        /// The constructor sets exactly one of `_cache` and `_cacheOptimized`: `_cache` when
        /// optimizedStorage is false, the Bloom filter otherwise.
        /// </summary>
        private readonly ConcurrentDictionary<ChunkHash, long>? _cache;
        /// <summary>
        /// Only used in dictionary mode; it decides how a hash and size are merged into `_cache`,
        /// and its result is what Add returns.
        /// </summary>
        private readonly Func<ConcurrentDictionary<ChunkHash, long>, ChunkHash, long, bool>? _cacheUpdateFunc;
        private readonly BloomFilter? _cacheOptimized;
        private readonly Stopwatch _cacheTaskTimer = new Stopwatch();
        
        /// <summary>
        /// Becomes true only after the listing finishes with no cancellation or error; volatile so
        /// that Contains on other threads sees the change.
        /// </summary>
        private volatile bool _cacheFull;
        /// <summary>
        /// Counts positive-size chunks added during the fill; Wait reads it atomically to report
        /// progress.
        /// </summary>
        private int chunkHashCount;
        
        public ChunkHashesCache(string logCategory, CloudCoordinator coordinator, bool optimizedStorage, Func<ConcurrentDictionary<ChunkHash, long>, ChunkHash, long, bool>? cacheUpdateFunc)
        {
            _logCategory = logCategory;
            _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));

            _cancellation = new CancellationTokenSource();
            if (optimizedStorage)
            {
                _cacheOptimized = new BloomFilter();
            }
            else
            {
                _cache = new ConcurrentDictionary<ChunkHash, long>();
            }
            
            // Wrapping FillCache defers the listing until Value is first read, so building the
            // cache costs nothing until a caller needs it.
            _cacheTask = new LazyTask<Unit>(() =>
            {
                return FillCache(_cancellation.Token);
            });
            _cacheUpdateFunc = cacheUpdateFunc;
        }

        public void Dispose()
        {
            try
            {
                Cancel();
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e, "Cancel() failed!");
            }
        }
        
        public bool IsInitialized { get => _cacheTask?.IsValueCreated ?? false; }
        public bool IsFull { get => _cacheFull; }
        
        public IReadOnlyDictionary<ChunkHash, long> Items
        {
            get
            {
                // Only available in dictionary mode; with optimized storage this always throws.
                if (_cache == null)
                    throw new InvalidOperationException($@"{nameof(_cache)} is null");
                return _cache;
            }
        }
        
        public String Category { get => _logCategory; }

        public void Cancel()
        {
            // If the fill never started there is nothing to stop, so the token is left
            // uncancelled. Otherwise the caller blocks until FillCache returns; its body catches
            // exceptions from the listing.
            if (_cacheTask.IsValueCreated)
            {
                _cancellation.Cancel();
                _cacheTask.Value.Wait();
            }
        }
        
        public bool Add(ChunkHash hash, long chunkSize)
        {
            if (_cache == null)
            {
                if (_cacheOptimized == null)
                    throw new InvalidOperationException($@"{nameof(_cacheOptimized)} is null");
                _cacheOptimized.Add(hash);
                // Bloom filter mode always reports false and never consults the update function.
                return false;
            }
            if (_cacheUpdateFunc == null)
            {
                throw new InvalidOperationException($@"{nameof(_cacheUpdateFunc)} is not provided");
            }
            return _cacheUpdateFunc(_cache, hash, chunkSize);
        }

        public async Task Wait(CancellationToken cancellationToken, TimeSpan timeout,
            Func<int, TransferStats2, TransferStats2> funcProgress)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // With no progress callback, the whole timeout and cancellation handling is left
                // to AwaitFor.
                if (funcProgress == null)
                {
                    await _cacheTask.Value.AwaitFor(timeout, cancellationToken);
                    return;
                }
                
                Stopwatch? sw = null;
                // A timeout of -1 ms means no limit, so no stopwatch is kept and only completion
                // or cancellation ends the loop.
                if (timeout != TimeSpan.FromMilliseconds(-1))
                {
                    sw = Stopwatch.StartNew();
                }
                TransferStats2? stats = null;
                var traverseChunkTask = _cacheTask.Value;
                while (true)
                {
                    // Polls every 4 seconds. With a 10 s timeout, progress is reported at about 4,
                    // 8 and 12 s, and the loop breaks after the 12 s report because 12000 > 10000.
                    // A cancelled token ends the delay early and the next line throws.
                    var completed = await Task.WhenAny(traverseChunkTask, Task.Delay(4000, cancellationToken));
                    if (completed == traverseChunkTask)
                    {
                        break;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    stats = funcProgress(Interlocked.CompareExchange(ref chunkHashCount, 0, 0), stats);
                    if (sw != null && sw.ElapsedMilliseconds > timeout.TotalMilliseconds)
                    {
                        this.LogDebug($@"{Category}.Wait completed because of timeout");
                        break;
                    }
                }
                // A final call with -1 marks the end of progress, made only if at least one report
                // was sent.
                if (stats != null)
                {
                    funcProgress(-1, stats);
                }
            }
            catch (Exception e)
            {
                // Errors, including cancellation, are logged and not rethrown to the caller.
                LoggingHelper.LogError(e, "");
            }
            finally
            {
                // Runs even after a timeout, so a Wait that gives up also stops the background
                // listing and blocks until it returns.
                Cancel();
            }
        }
        
        public bool? Contains(ChunkHash hash)
        {
            // Taken before the lookup. This way false is returned only if the fill was already
            // complete before the hash was searched, not if it completed in between.
            bool saveCacheFull = _cacheFull;
            if (_cache == null)
            {
                if (_cacheOptimized == null)
                    throw new InvalidOperationException($@"{nameof(_cacheOptimized)} is null");
                if (_cacheOptimized.Contains(hash))
                    return true;
            }
            else if (_cache.ContainsKey(hash))
            {
                return true;
            }
            
            // Reading Value here also creates the fill task if nothing has done so yet.
            if (!_cacheTask.Value.IsCompleted)
            {
                return null;
            }
            // A finished fill that failed, was cancelled or was unsupported leaves `_cacheFull`
            // false, so a miss stays unknown (null) rather than false.
            if (saveCacheFull)
            {
                return false;
            }
            
            return null;
        }
        
        private Task<Unit> FillCache(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                var logMessage = $@"{Category}.FillCache Started";
                this.LogDebug(logMessage);
                this.LogVerbose(() => logMessage);

                _cacheTaskTimer.Start();
                long invalidChunksCount = 0;
                long zeroChunksCount = 0;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // When listing is unsupported, `_cacheFull` stays false, so Contains can never
                    // answer false.
                    if (_coordinator.Container.IsListObjectsAsyncSupported)
                    {
                        await _coordinator.ListChunkHashes(cancellationToken,
                            (ch, chunkSize) =>
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                // Only positive sizes are added and counted; zero-size and
                                // negative-size chunks are just tallied for the final log line.
                                if (chunkSize > 0)
                                {
                                    Add(ch, chunkSize);
                                    Interlocked.Increment(ref chunkHashCount);
                                }
                                else if (chunkSize == 0)
                                {
                                    Interlocked.Increment(ref zeroChunksCount);
                                    this.LogDebug($@"ZERO CHUNK (LIST): {zeroChunksCount}:{ch}");
                                }
                                else
                                {
                                    Interlocked.Increment(ref invalidChunksCount);
                                }
                            },
                            loadChunkSizes: true);
                        // Checked again so that a listing which returns normally after
                        // cancellation does not mark the cache as full.
                        cancellationToken.ThrowIfCancellationRequested();
                        _cacheFull = true;
                    }
                    else
                    {
                        this.LogDebug($@"WARNING! {nameof(_coordinator.Container.IsListObjectsAsyncSupported)} is False");
                    }
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e, $@"{Category}.FillCache has failed to complete");
                    this.LogVerbose(() =>
                        $@"{Category}.FillCache has failed to complete: {(e.GetType().Name)} {e.Message}");
                }

                // The summary is logged whether the fill succeeded or failed; the first value
                // shown is `_cacheFull`.
                _cacheTaskTimer.Stop();
                logMessage = $@"{Category}.FillCache finished ({_cacheFull}). (Count: {chunkHashCount}; ZeroChunks: {zeroChunksCount}; InvalidChunks: {invalidChunksCount}). Elapsed: {_cacheTaskTimer.Elapsed.TotalMinutes:F4}";
                this.LogDebug(logMessage);
                this.LogVerbose(() => logMessage);
                
                return Unit.Instance;
            });
        }
    }
}
