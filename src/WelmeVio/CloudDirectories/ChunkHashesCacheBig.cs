using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Cloud;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	/// <summary>
	/// Cache whose values keep storage size, version-id hash, retain date and MD5 per chunk; when
	/// GC is enabled it also tracks orphan and unused chunks with running item and size totals.
	/// </summary>
	internal class ChunkHashesCacheBig: ChunkHashesCache<ChunkIdentifierHash>
	{
		readonly Dictionary<ChunkHash, string> _cacheOrphans;
		readonly Lazy<ConcurrentDictionary<ChunkHash, string>> _cacheUnusedChunks;
		long _cacheUnusedTotalItems;
		long _cacheUnusedTotalSize;

		// fUsedChunks as function because contents updated at GC after init
		public ChunkHashesCacheBig(string logCategory, CloudCoordinator coordinator,
			bool listVersionsIfPresent, bool waitToCompleteBeforeUse, bool cacheTaskIgnore, bool gcEnabled, Func<BloomFilter> fUsedChunks)
			: base(logCategory, coordinator, listVersionsIfPresent, HashValueFactory, waitToCompleteBeforeUse, cacheTaskIgnore, gcEnabled, fUsedChunks)
		{
			if (gcEnabled) {
				// Both unused stores stay null when GC is disabled, so every use below checks for
				// null first.
				_cacheOrphans = new Dictionary<ChunkHash, string>(4093);
				// The concurrent store is created on first use; readers test IsValueCreated so
				// they never force its creation.
				_cacheUnusedChunks = new Lazy<ConcurrentDictionary<ChunkHash, string>>(() => 
					new ConcurrentDictionary<ChunkHash, string>(2 * Environment.ProcessorCount, 16381));
			}
		}

		protected override ChunkIdentifierHash GetDefault() {
			return ChunkIdentifierHash.Default;
		}

		/// <summary>
		/// Merges an incoming listing into the cached value: Low fills only an empty entry, Medium
		/// refreshes unless already synchronized, High marks synchronized and must not find it
		/// synchronized already.
		/// </summary>
		private static ChunkIdentifierHash HashValueFactory(ChunkHashesCacheAddPriority p, CloudObjectMetadata m, ChunkIdentifierHash v) {
			switch (p) {
				case ChunkHashesCacheAddPriority.Low:
					// update only if still default (not synchronized for sure nor retainDate)
					if (v.IsDefault()) return new ChunkIdentifierHash(m);
					break;

				case ChunkHashesCacheAddPriority.Medium:
					// keep synchronized if marked so
					if (!v.IsSynchronized) {
						ChunkIdentifierHash r = new ChunkIdentifierHash(m);
						// update retain date only if of medium priority and item not synchronized
						return r.WithMaxRetainUntilDate(v.RetainUntilDate);
					}
					break;

				case ChunkHashesCacheAddPriority.High:
					if (v.IsSynchronized) throw new InvalidOperationException("unexpected synchronized");
					return new ChunkIdentifierHash(m, true);

				default:
					throw new InvalidOperationException("unexpected priority");
			}
			return v;
		}


		public override Func<CloudObjectMetadata, ChunkIdentifierHash> FuncHashByMeta
		{ get { return m => new ChunkIdentifierHash(m); } }

		public override ChunkIdentifierHash Add(ChunkHash hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority) {
			bool isNew;
			ChunkIdentifierHash result = Add(hash, metadata, priority, out isNew);
			// Only new, unsynchronized Low-priority entries are candidates for the unused set.
			if (_cacheUnusedChunks != null && priority == ChunkHashesCacheAddPriority.Low && isNew && !result.IsSynchronized) {
				// add to unused-cache the new item if the cache-unused was created
				if (_cacheUnusedMaxItems < 0 || Interlocked.Read(ref _cacheUnusedTotalItems) < _cacheUnusedMaxItems) {
					// Chunks the bloom filter reports as used are skipped; TryAdd failing means
					// the hash is already tracked, so stats are counted once.
					if (!_fUsedChunks.Value.Contains(hash, false) && _cacheUnusedChunks.Value.TryAdd(hash, metadata.VersionId)) {
						// TryAdd may fails if there is already the hash, state unknown, but not dangerous because
						// probably still missing synch-mark and added also to other cache
						AddUnusedItemStats(metadata.Size);
						// test if we are in the already synchronized case, in that case not added
						ChunkIdentifierHash cached;
						// Re-checked after adding because a concurrent synchronize may have run
						// between Add and TryAdd; removing here keeps the totals consistent.
						if (_cache.TryGetValue(hash, out cached) && cached.IsSynchronized) {
							RemoveFromUnusedCache(hash, metadata.Size);
						}
					}
				}
			}
			return result;
		}

		public override ValueTuple<IEnumerable<CloudObjectHash>, int, long> GetUnusedChunks() {
			// Returns early on a zero total, which also covers GC being disabled.
			if (Interlocked.Read(ref _cacheUnusedTotalItems) <= 0)
				return ValueTuple.Create(Enumerable.Empty<CloudObjectHash>(), 0, 0L);

			var result = Enumerable.Empty<CloudObjectHash>();
			int size = 0;
			if (_cacheOrphans != null) {
				size += _cacheOrphans.Count;
				result = result.Concat(
					_cacheOrphans.Select(i => new CloudObjectHash(i.Key, i.Value)));
			}
			// Skipped when the unused store was never created, so a read does not allocate it.
			if (_cacheUnusedChunks != null && _cacheUnusedChunks.IsValueCreated) {
				size += _cacheUnusedChunks.Value.Count;
				result = result.Concat(
					// an item could have been synchronized and should be filtered to avoid
					// garbage collection
					_cacheUnusedChunks.Value.Where(i => {
						ChunkIdentifierHash v;
						return !_cache.TryGetValue(i.Key, out v) || !v.IsSynchronized;
					})
					.Select(i => new CloudObjectHash(i.Key, i.Value)));
			}

			// could happen that the total-size is slightly higher that the actual list-size
			// because the items in cache could have been synchronized in the meantime
			// but the time to remove cached items is longer that the possible diff (if any)
			long totalItems = Interlocked.Read(ref _cacheUnusedTotalItems);
			// The count is taken before filtering, so it must match the running total exactly; a
			// mismatch means the stats drifted.
			if (size != totalItems)
				throw new InvalidOperationException(string.Format("unexpected total items: {0} != {1}", size, totalItems));

			return ValueTuple.Create(
				result, (int)totalItems,
				Interlocked.Read(ref _cacheUnusedTotalSize));
		}

		public override void SetMaxRetainUntilDateInExistingSyncCache(ChunkHash hash, DateTime retainUntilDate) {
			Update(hash, hv => hv.WithMaxRetainUntilDate(retainUntilDate));
		}

		public override bool SetChunkHashSyncInExistingCache(ChunkHash hash) {
			bool updated = false;
			long size = 0;
			// The lambda records the stored size so the unused totals can be reduced outside the
			// update.
			Update(hash, hv => {
				if (hv.IsSynchronized) return hv;
				updated = true;
				size = hv.SizeOnStorage;
				return hv.WithSynchronized();
			});
			// Only a real transition to synchronized removes the entry, so the totals are never
			// decremented twice.
			if (updated) RemoveFromUnusedCache(hash, size);
			return updated;
		}

		/// <summary>
		/// Orphans use a plain Dictionary, so callers must not add concurrently; the same item
		/// limit as the unused store applies.
		/// </summary>
		protected override bool AddOrphanChunk(ChunkHash hash, CloudObjectMetadata metadata) {
			if (_cacheOrphans != null) {
				if (_cacheUnusedMaxItems < 0 || Interlocked.Read(ref _cacheUnusedTotalItems) < _cacheUnusedMaxItems) {
					if (!_cacheOrphans.ContainsKey(hash)) {
						_cacheOrphans.Add(hash, metadata.VersionId);
						AddUnusedItemStats(metadata.Size);
						return true;
					}
				}
			}
			return false;
		}

		private void AddUnusedItemStats(long size) {
			// to avoid numeric overflow and extreme values
			if (size < 0 || size > Int32.MaxValue) throw new ArgumentOutOfRangeException("size");
			Interlocked.Increment(ref _cacheUnusedTotalItems);
			Interlocked.Add(ref _cacheUnusedTotalSize, size);
		}

		private void RemoveFromUnusedCache(ChunkHash hash, long size) {
			if (_cacheUnusedChunks != null && _cacheUnusedChunks.IsValueCreated) {
				string dummy;
				// Totals change only when the entry was actually present, keeping the item count
				// equal to the stored entries.
				if (_cacheUnusedChunks.Value.TryRemove(hash, out dummy)) {
					// to avoid numeric overflow and extreme values
					if (size < 0 || size > Int32.MaxValue) throw new ArgumentOutOfRangeException("size");
					Interlocked.Decrement(ref _cacheUnusedTotalItems);
					Interlocked.Add(ref _cacheUnusedTotalSize, -size);
				}
			}
		}
	}
}
