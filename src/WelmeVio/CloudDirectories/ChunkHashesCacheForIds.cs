/*
 * Adapts one of two chunk hash caches to a single interface keyed by chunk hash. The constructor
 * builds a cache of full identifier values when version listing is requested, and otherwise a
 * cache of compact integers. Only one of the two fields is ever set. Every member forwards to
 * whichever field is non-null and wraps integer results into identifier values, so callers see a
 * single value type either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;

namespace WelmeVio.CloudDirectories
{
	internal class ChunkHashesCacheForIds : IChunkHashesCache<ChunkIdentifierHash>, IDisposable
	{
		private readonly ChunkHashesCache<ChunkIdentifierHash> _cacheBig;
		private readonly ChunkHashesCache<int> _cacheSmall;

		public ChunkHashesCacheForIds(string logCategory, CloudCoordinator coordinator, bool listVersionsIfPresent, bool waitToCompleteBeforeUse, bool cacheTaskIgnore)
		{
			if (listVersionsIfPresent)
			{
				// The merge function picks what to store for priority p, metadata m and current
				// value v. Low fills only an empty (default) entry. Medium overwrites any entry
				// not yet synchronized. High requires an unsynchronized entry and replaces it with
				// a synchronized one, so a second High add of the same hash throws.
				_cacheBig=new ChunkHashesCache<ChunkIdentifierHash>(logCategory, coordinator, false, listVersionsIfPresent,
					(p, m, v) =>
					{
						switch (p)
						{
							case ChunkHashesCacheAddPriority.Low:
								return v.IsDefault() ? new ChunkIdentifierHash(m, false) : v;
							case ChunkHashesCacheAddPriority.Medium:
								return !v.IsSynchronized ? new ChunkIdentifierHash(m, false) : v;
							case ChunkHashesCacheAddPriority.High:
								if (v.IsSynchronized)
									throw new InvalidOperationException("unexpected synchronized");
								return new ChunkIdentifierHash(m, true);
							default: throw new InvalidOperationException("unexpected priority");
						}
					}, () => ChunkIdentifierHash.Default, waitToCompleteBeforeUse, cacheTaskIgnore);
			}
			else
			{
				// Same rules as the identifier cache, but the stored integer is derived from the
				// object size and carries the synchronized flag inside it; zero is the empty
				// value.
				_cacheSmall=new ChunkHashesCache<int>(logCategory, coordinator, false, listVersionsIfPresent,
					(p, m, v) =>
					{
						switch (p)
						{
							case ChunkHashesCacheAddPriority.Low:
								return v==0 ? ChunkUtils.Get(m.Size) : v;
							case ChunkHashesCacheAddPriority.Medium:
								return !v.IsSynchronized() ? ChunkUtils.Get(m.Size) : v;
							case ChunkHashesCacheAddPriority.High:
								if (v.IsSynchronized())
									throw new InvalidOperationException("unexpected synchronized");
								return ChunkUtils.Get(m.Size).WithSynchronized();
							default: throw new InvalidOperationException("unexpected priority");
						}
					}, () => 0, waitToCompleteBeforeUse, cacheTaskIgnore);
			}
		}

		public bool IsInitialized=>_cacheBig!=null? _cacheBig.IsInitialized : _cacheSmall.IsInitialized;

		public bool IsFull=>_cacheBig!=null? _cacheBig.IsFull : _cacheSmall.IsFull;

		public Task Wait(CancellationToken cancellationToken, TimeSpan timeout, Func<int, TransferStats2, TransferStats2> funcProgress)
		{
			return _cacheBig!=null? _cacheBig.Wait(cancellationToken, timeout, funcProgress) : _cacheSmall.Wait(cancellationToken, timeout, funcProgress);
		}

		public void Cancel()
		{
			if (_cacheBig!=null)
				_cacheBig.Cancel();
			else
				_cacheSmall.Cancel();
		}

		public void Dispose()
		{
			if (_cacheBig!=null)
				_cacheBig.Dispose();
			else
				_cacheSmall?.Dispose();
		}

		/// <summary>
		/// The exclusion filter is applied lazily and only when given. Identifier entries are
		/// reduced to their storage size, while integer entries are returned unchanged.
		/// </summary>
		public IEnumerable<KeyValuePair<ChunkHash, int>> GetItems(Func<ChunkHash, bool> funcExclude)
		{
			if (_cacheBig!=null)
			{
				IEnumerable<KeyValuePair<ChunkHash, ChunkIdentifierHash>> items=_cacheBig.Items;
				if (funcExclude!=null)
					items=items.Where(kvp => !funcExclude(kvp.Key));
				return items.Select(kvp => KeyValuePair.Create(kvp.Key, kvp.Value.SizeOnStorage));
			}
			IEnumerable<KeyValuePair<ChunkHash, int>> smallCacheItems=_cacheSmall.Items;
			if (funcExclude!=null)
				smallCacheItems=smallCacheItems.Where(kvp => !funcExclude(kvp.Key));
			return smallCacheItems;
		}

		/// <summary>
		/// Only the identifier cache tracks retention dates, so with the integer cache this call
		/// does nothing.
		/// </summary>
		public void SetMaxRetainUntilDateInExistingSyncCache(ChunkHash hash, DateTime retainUntilDate)
		{
			if (_cacheBig!=null)
			{
				_cacheBig.Update(hash, (hv) => hv.WithMaxRetainUntilDateSynchronized(retainUntilDate));
			}
		}

		/// <summary>
		/// In identifier mode, sync is recorded through the retention-date update. In integer mode
		/// the entry gains the synchronized flag, and an entry that is already synchronized throws.
		/// </summary>
		public void SetChunkHashSyncInExistingCache(ChunkHash hash, DateTime retainUntilDate)
		{
			if (_cacheBig!=null)
				_cacheBig.Update(hash, hv => hv.WithMaxRetainUntilDateSynchronized(retainUntilDate));
			else
				_cacheSmall.Update(hash, hv =>
				{
					if (hv.IsSynchronized())
						throw new InvalidOperationException("unexpected synchronized");
					return hv.WithSynchronized();
				});
		}

		public ChunkIdentifierHash Add(ChunkHash hash, CloudObjectMetadata metadata, ChunkHashesCacheAddPriority priority)
		{
			return _cacheBig!=null? _cacheBig.Add(hash, metadata, priority) : new ChunkIdentifierHash(_cacheSmall.Add(hash, metadata, priority));
		}

		public async Task<ChunkIdentifierHash?> Get(ChunkHash hash, CancellationToken cancellationToken)
		{
			if (_cacheBig!=null)
				return await _cacheBig.Get(hash, cancellationToken);
			var hashIdSmall=await _cacheSmall.Get(hash, cancellationToken);
			// A missing hash stays null rather than becoming a default identifier.
			return hashIdSmall==null ? (ChunkIdentifierHash?)null : new ChunkIdentifierHash(hashIdSmall.Value);
		}

		/// <summary>
		/// Builds an unsynchronized value from metadata, the same kind that Low and Medium adds
		/// store.
		/// </summary>
		public Func<CloudObjectMetadata, ChunkIdentifierHash> FuncHashByMeta=>_cacheBig!=null? (Func<CloudObjectMetadata, ChunkIdentifierHash>)(m => new ChunkIdentifierHash(m, false)) : (m => new ChunkIdentifierHash(ChunkUtils.Get(m.Size)));
	}
}
