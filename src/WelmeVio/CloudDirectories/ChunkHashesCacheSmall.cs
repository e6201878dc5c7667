/*
 * Keeps, for each chunk hash, a single int: the object size taken from its metadata, made negative
 * once the chunk is marked synchronized, with 0 meaning no value yet. HashValueFactory decides,
 * for each add priority, whether a new size replaces the stored one, and
 * SetChunkHashSyncInExistingCache turns a stored size negative. The explicit
 * IChunkHashesCache<ChunkIdentifierHash> members wrap the int in a ChunkIdentifierHash built from
 * the size alone, so no version id, retain date or MD5 is kept. Unused chunks are found on demand
 * by scanning every item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud;
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	internal class ChunkHashesCacheSmall: ChunkHashesCache<int>, IChunkHashesCache<ChunkIdentifierHash>
	{
		public ChunkHashesCacheSmall(string logCategory, CloudCoordinator coordinator,
			bool waitToCompleteBeforeUse, bool gcEnabled, Func<BloomFilter> fUsedChunks)
			: base(logCategory, coordinator, false, HashValueFactory, waitToCompleteBeforeUse, false, gcEnabled, fUsedChunks)
		{
		}

		protected override int GetDefault() {
			return 0;
		}

		/// <summary>
		/// Low replaces only an empty 0; Medium replaces any value not yet synchronized; High needs
		/// an unsynchronized value and stores the new size negated. E.g. stored 0, Low with size
		/// 4096 gives 4096; High with 4096 then gives -4096; a later Medium keeps -4096.
		/// </summary>
		private static int HashValueFactory(ChunkHashesCacheAddPriority p, CloudObjectMetadata m, int v) {
			bool update = false;
			switch (p) {
				case ChunkHashesCacheAddPriority.Low:
					// update only if still default (not synchronized)
					if (v == 0) update = true;
					break;

				case ChunkHashesCacheAddPriority.Medium:
					// keep synchronized if marked so
					if (!v.IsSynchronized()) update = true;
					break;

				case ChunkHashesCacheAddPriority.High:
					if (v.IsSynchronized()) throw new InvalidOperationException("unexpected synchronized");
					update = true;
					break;

				default:
					throw new InvalidOperationException("unexpected priority");
			}
			if (update) {
				int sizeKey = m.Size.Get();
				if (p == ChunkHashesCacheAddPriority.High) sizeKey = sizeKey.WithSynchronized();
				return sizeKey;
			}
			return v;
		}


		public override Func<CloudObjectMetadata, int> FuncHashByMeta
		{ get { return m => m.Size.Get(); } }

		Func<CloudObjectMetadata, ChunkIdentifierHash> IChunkHashesCache<ChunkIdentifierHash>.FuncHashByMeta
		{ get { return m => new ChunkIdentifierHash(FuncHashByMeta(m)); } }

		ChunkIdentifierHash IChunkHashesCache<ChunkIdentifierHash>.Add(ChunkHash hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority) {
			return new ChunkIdentifierHash(Add(hash, metadata, priority));
		}

		/// <summary>
		/// A null from the base Get stays null; otherwise the int becomes the size field as it is,
		/// so a negative value keeps its synchronized mark.
		/// </summary>
		async Task<ChunkIdentifierHash?> IChunkHashesCache<ChunkIdentifierHash>.Get(ChunkHash hash, CancellationToken cancellationToken) {
			int? r = await Get(hash, cancellationToken);
			return r == null ? (ChunkIdentifierHash?)null : new ChunkIdentifierHash(r.Value);
		}

		/// <summary>
		/// Skips synchronized entries and hashes the used-chunks Bloom filter reports, and stops
		/// once the list reaches _cacheUnusedMaxItems when that limit is non-negative. The version
		/// id is null because the int value holds none.
		/// </summary>
		public override ValueTuple<IEnumerable<CloudObjectHash>, int, long> GetUnusedChunks() {
			long size = 0;
			List<CloudObjectHash> result = new List<CloudObjectHash>();
			foreach (var kv in Items) {
				if (_cacheUnusedMaxItems >= 0 && result.Count >= _cacheUnusedMaxItems) break;
				if (!kv.Value.IsSynchronized() && !_fUsedChunks.Value.Contains(kv.Key, false)) {
					result.Add(new CloudObjectHash(kv.Key, null));
					size += Math.Abs(kv.Value);
				}
			}
			return ValueTuple.Create((IEnumerable<CloudObjectHash>)result, result.Count, size);
		}

		/// <summary>
		/// The int value holds no retain date, so there is nothing to update.
		/// </summary>
		public override void SetMaxRetainUntilDateInExistingSyncCache(ChunkHash hash, DateTime retainUntilDate) {
		}

		/// <summary>
		/// The lambda sets updated, which is read after Update returns; the result is true only
		/// when this call turned an unsynchronized value negative.
		/// </summary>
		public override bool SetChunkHashSyncInExistingCache(ChunkHash hash) {
			bool updated = false;
			Update(hash, hv => {
				if (hv.IsSynchronized())
					return hv;
				updated = true;
				return hv.WithSynchronized();
			});
			return updated;
		}
	}
}
