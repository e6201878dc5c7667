/*
 * Keeps one process-wide MemoryCache of catalogue items, each holding an opened catalogue,
 * traversers keyed by path and VSS writer metadata for one catalogue ID. Every public method turns
 * the ID into the key "fc-<id>" and does its work under a single static lock. The two add methods
 * create the item on first use through CreateCacheItem, while lookups just return null when no
 * item exists. Items expire after a configurable idle period, and removal or expiry disposes them,
 * closing their catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using WelmeVio.Config;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.FileCatalogue
{
    public class FileCatalogueCache
    {
        private static readonly FileCatalogueCache _instance;
        private static readonly object _lock;
        private static readonly TimeSpan _expiry;
        private readonly ObjectCache _cache;

        static FileCatalogueCache()
        {
            _instance = new FileCatalogueCache();
            _lock = new object();
            // Read once, in minutes, with 60 passed as the fallback value; the same span applies
            // to every item.
            _expiry = TimeSpan.FromMinutes(ConfigHelper.Default.GetPropertyAsInt("", "FileCatalogueCacheItemExpiryMinutes", 60));
        }
        private FileCatalogueCache()
        {
            _cache = new MemoryCache("catalogueTraverser");
        }
        public static FileCatalogueCache Instance => _instance;

        #region Public Methods

        public void AddOrUpdateTraverser(string catalogueId, string path, FileCatalogueTraverser fcTrav)
        {
            string cacheItemName = GetCacheItemKeyForTraverser(catalogueId);
            lock (_lock)
            {
                // When no item exists yet, the traverser's own catalogue is passed, so the new
                // item reuses it instead of opening the file a second time.
                FileCatalogueCacheItem ci = _cache.GetCacheItem(cacheItemName)?.Value as FileCatalogueCacheItem ?? CreateCacheItem(cacheItemName, catalogueId, fcTrav.FileCatalogue) ;
                // Null means the ID is not known to BackupSummaryCache or the catalogue's UID
                // differs from it; the traverser is then simply not cached.
                if (ci == null)
                    return;
                ci.AddOrUpdateTraverser(path, fcTrav);
            }
        }
        public Traverser.Traverser GetTraverser(string catalogueId, string path)
        {
            string cacheItemName = GetCacheItemKeyForTraverser(catalogueId);
            lock (_lock)
            {
                // The "as" cast gives null for a missing or already expired entry, and the
                // null-conditional call then returns null to the caller.
                FileCatalogueCacheItem cacheItem = _cache.GetCacheItem(cacheItemName)?.Value as FileCatalogueCacheItem; 
                return cacheItem?.GetTraverser(path);
            }
        }

        public WriterMetadataCollection GetVssMetadata(string catalogueId)
        {
            string cacheItemName = GetCacheItemKeyForTraverser(catalogueId);
            lock (_lock)
            {
                FileCatalogueCacheItem cacheItem = _cache.GetCacheItem(cacheItemName)?.Value as FileCatalogueCacheItem;
                return cacheItem?.VssMetadata;
            }
        }

        public void AddOrUpdateVssMetadata(string catalogueId, WriterMetadataCollection wmc, FileCatalogue catalogue)
        {
            string cacheItemName = GetCacheItemKeyForTraverser(catalogueId);
            lock (_lock)
            {
                FileCatalogueCacheItem ci = _cache.GetCacheItem(cacheItemName)?.Value as FileCatalogueCacheItem ?? CreateCacheItem(cacheItemName, catalogueId, catalogue);            
                if (ci != null)
                {
                    ci.VssMetadata = wmc;
                }
            }
        }

        public void RemoveTraverser(string catalogueId)
        {
            string cacheItemName = GetCacheItemKeyForTraverser(catalogueId);
            lock (_lock)
            {
                LoggingHelper.LogDebug(this, $"Removing FileCatalogueTraverser for catalogueId='{catalogueId}' from cache.");
                // Removal fires the policy's RemovedCallback, which disposes the item and so its
                // catalogue.
                _cache.Remove(cacheItemName);
            }
            
        }
        #endregion


        #region Private Methods

        private FileCatalogueCacheItem CreateCacheItem(string key, string catalogueId, FileCatalogue catalogue)
        {
            Path catalogueFilename = BackupSummaryCache.AllCataloguesCache.GetCataloguePath(catalogueId);
            if (catalogueFilename == null)
            {
                LoggingHelper.LogDebug(this, $"Catalogue '{catalogueId}' not found in {nameof(BackupSummaryCache)}.");
                return null;
            }
            Guid? fcGuid = catalogue?.BackupSummary.CatalogueUId;

            // The check runs only when a catalogue was supplied and its UID is non-empty; the ID
            // must equal the UID's default lowercase hyphenated text exactly, so the same GUID
            // given in uppercase is rejected.
            if (fcGuid.HasValue && fcGuid != Guid.Empty && fcGuid.ToString() != catalogueId)
            {
                LoggingHelper.LogError(this, $"Unable to create catalogue cache item for catalogue due to ID mismatch (catalogueUID={fcGuid}, catalogueId={catalogueId}).");
                return null;
            }
            var item = new FileCatalogueCacheItem(catalogueId, catalogueFilename.LogicalPath, catalogue);
            // Add does not replace an existing entry, but under the lock no entry for this key was
            // found a moment before.
            _cache.Add(key, item, GetCachePolicy());
            return item;
        }

        private string GetCacheItemKeyForTraverser(string catalogueId)
        {
            return $"fc-{catalogueId}";
        }

        private CacheItemPolicy GetCachePolicy()
        {
            // Each read resets the sliding window; once an item goes unread for the whole span it
            // is evicted and disposed.
            var policy = new CacheItemPolicy()
            {
                SlidingExpiration = _expiry,
                RemovedCallback = arguments =>
                             (arguments?.CacheItem?.Value as IDisposable)?.Dispose()
            };
            return policy;
        }
        #endregion
    }
}
