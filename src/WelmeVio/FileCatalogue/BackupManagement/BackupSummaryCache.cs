/*
 * Keeps BackupSummary records read from *.bac catalogue files under a directory, indexed both by
 * catalogue path and by catalogue GUID, so ids and paths can be mapped to each other without
 * reopening files. Instances come only from GetCacheForDirectory and are kept in a static registry
 * keyed by directory. LocalCataloguesCache builds the cache for the preferences' catalogues path
 * on first use. AllCataloguesCache is a separate instance outside the registry; it answers by
 * asking every registered cache and does not rescan. A directory cache rebuilds its two maps in
 * UnsafePopulateCache under its own lock, and a lookup miss triggers a rescan; with
 * CacheUniqueCataloguesOnly set, it leaves out ids already held by other registered caches.
 */
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Threading;
using WelmeVio.Traverser;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WelmeVio.FileCatalogue.BackupManagement {
    public class BackupSummaryCache : IBackupSummaryCache, ILogCategory, IDisposable {
        /// <summary>
        /// Registry with one cache per catalogues directory; Dispose removes its entry, so the next
        /// GetCacheForDirectory for that path builds a new cache.
        /// </summary>
        static ConcurrentDictionary<Path, BackupSummaryCache> _backupSummaryCaches = new ConcurrentDictionary<Path, BackupSummaryCache>();
        /// <summary>
        /// ExecutionAndPublication runs the factory at most once even under concurrent first
        /// access, and the factory registers the cache through GetCacheForDirectory.
        /// </summary>
        static Lazy<IBackupSummaryCache> _localCataloguesCache =
            new Lazy<IBackupSummaryCache>(() => {
                return GetCacheForDirectory(Path.FromString(BasicPreferences.GetInstance().CataloguesPath));
            }, LazyThreadSafetyMode.ExecutionAndPublication);
        /// <summary>
        /// Built directly by the constructor rather than through GetOrAdd, so it is not in the
        /// registry and BackupSummaries on it cannot recurse into itself.
        /// </summary>
        static BackupSummaryCache _allCataloguesCache = new BackupSummaryCache(Path.Empty);

        /// <summary>
        /// Serialises rebuilds and lookups-with-rescan on this instance; UnsafePopulateCache relies
        /// on the caller holding it.
        /// </summary>
        SemLock _cacheLock = new SemLock();
        WelmeVio.Traverser.Path _cachedDirectory;
        /// <summary>
        /// This map and the id map hold the same summary objects: each cached summary sits under
        /// its CataloguePath here and under its CatalogueUId there.
        /// </summary>
        ConcurrentDictionary<WelmeVio.Traverser.Path, BackupSummary> _pathToBackupSummaryMap;
        ConcurrentDictionary<Guid, BackupSummary> _catalogueIdToBackupSummaryMap;
        bool _cacheUniqueCataloguesOnly;

        BackupSummaryCache(WelmeVio.Traverser.Path cataloguesDirectory, bool cacheUniqueCataloguesOnly = false) {
            _cachedDirectory = cataloguesDirectory ?? WelmeVio.Traverser.Path.Empty;
            _pathToBackupSummaryMap = new ConcurrentDictionary<WelmeVio.Traverser.Path, BackupSummary>();
            _catalogueIdToBackupSummaryMap = new ConcurrentDictionary<Guid, BackupSummary>();
            _cacheUniqueCataloguesOnly = cacheUniqueCataloguesOnly;

            LoggingHelper.LogDebug(this, $"Creating cache for \"{_cachedDirectory.NormalPath}\".");
            // The directory is scanned at construction, so creating a cache costs a full catalogue
            // read.
            PopulateCache();
        }

        #region Cache APIs/Properties

        public static IBackupSummaryCache LocalCataloguesCache {
            get {
                return _localCataloguesCache.Value;
            }
        }

        public static IBackupSummaryCache AllCataloguesCache {
            get {
                // Forcing the local cache first registers the configured catalogues directory
                // before the combined view is read; otherwise that view would see only caches
                // registered elsewhere.
                if (!_localCataloguesCache.IsValueCreated) {
                    var localCache = _localCataloguesCache.Value;
                    LoggingHelper.LogDebug(localCache, $"{localCache.CachedCatalogues.Count()} catalogues loaded into LocalCataloguesCache.");
                }
                return _allCataloguesCache;
            }
        }


        public static IBackupSummaryCache GetCacheForDirectory(WelmeVio.Traverser.Path cataloguesDirectory, bool cacheUniqueCataloguesOnly = false) {
            // For a path already registered, GetOrAdd returns the existing cache and the flag
            // passed here is not used at construction.
            var cache = _backupSummaryCaches.GetOrAdd(cataloguesDirectory, (path) => {
                return new BackupSummaryCache(path, cacheUniqueCataloguesOnly);
            });
            // The latest caller's flag wins; if it differs from the stored value a full
            // PopulateCache follows, e.g. a cache built with false and requested with true drops
            // ids that other caches hold.
            cache.CacheUniqueCataloguesOnly = cacheUniqueCataloguesOnly;
            return cache;
        }

        /// <summary>
        /// Returns null for an unregistered directory and neither creates nor scans a cache.
        /// </summary>
        public static IBackupSummaryCache TryGetCacheForDirectory(WelmeVio.Traverser.Path cataloguesDirectory) {
            BackupSummaryCache cache = null;
            _backupSummaryCaches.TryGetValue(cataloguesDirectory, out cache);
            return cache;
        }

        public IEnumerable<BackupSummary> BackupSummaries {
            get {
                if (this == _allCataloguesCache) {
                    // Each registered cache returns its own map values here, since none of them is
                    // the combined instance; the result is evaluated lazily on enumeration.
                    return _backupSummaryCaches.Values.SelectMany((cache) => { return cache.BackupSummaries; });
                }
                return _pathToBackupSummaryMap.Values;
            }
        }

        public bool CacheUniqueCataloguesOnly {
            get {
                return _cacheUniqueCataloguesOnly;
            }
            set {
                // Only a real change rescans, so repeated requests with the same flag cost
                // nothing.
                if (value != _cacheUniqueCataloguesOnly) {
                    _cacheUniqueCataloguesOnly = value;
                    PopulateCache();
                }
            }
        }

        public IEnumerable<string> CachedCatalogues => BackupSummaries.Select((s) => s.CatalogueUId.ToString());

        public BackupSummary GetBackupSummary(string catalogueId) {
            BackupSummary summary = null;
            var catGuidMaybe = GetCatalogueGuid(catalogueId);
            // Text that does not parse as a GUID gives null without taking the lock or reading the
            // disk.
            if (catGuidMaybe.HasValue) {
                if (this == _allCataloguesCache) {
                    // The combined view only reads what registered caches already hold.
                    summary = GetCachedBackupSummary(catGuidMaybe.Value);
                } else {
                    // Repopulate the cache if there is a cache-miss.
                    summary = GetBackupSummary(catGuidMaybe.Value, repopulateOnCacheMiss: true);
                }
            }
            return summary;
        }

        public BackupSummary GetBackupSummary(WelmeVio.Traverser.Path cataloguePath) {
            if (this == _allCataloguesCache) {
                return GetCachedBackupSummary(cataloguePath);
            }
            // Repopulate the cache if there is a cache-miss.

            return GetBackupSummary(cataloguePath, repopulateOnCacheMiss: true);
        }

        public WelmeVio.Traverser.Path GetCataloguePath(string catalogueId) {
            return this.GetBackupSummary(catalogueId)?.CataloguePath;
        }

        public string GetCatalogueId(WelmeVio.Traverser.Path cataloguePath) {
            var summary = this.GetBackupSummary(cataloguePath);
            return summary?.CatalogueUId.ToString();
        }

        /// <summary>
        /// Incremental rescan: new files are read, vanished ones are dropped, and paths already
        /// cached keep their summary.
        /// </summary>
        public void Refresh() {
            PopulateCache();
        }

        #endregion

        #region ILogCategory
        public string Category => "BackupSummaryCache";
        #endregion

        #region IDisposable
        /// <summary>
        /// Unregisters the cache and then empties it; the object stays out of the registry even if
        /// it is refreshed afterwards.
        /// </summary>
        public void Dispose() {
            BackupSummaryCache removedCache;
            _backupSummaryCaches.TryRemove(_cachedDirectory, out removedCache);
            Invalidate();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Guid.TryParse returns false for null or malformed text, which yields an empty Guid?
        /// here.
        /// </summary>
        Guid? GetCatalogueGuid(string catalogueId) {
            Guid catGuid;
            if (Guid.TryParse(catalogueId, out catGuid)) {
                return new Guid?(catGuid);
            }
            return new Guid?();
        }

        BackupSummary GetBackupSummary(Guid catalogueGuid, bool repopulateOnCacheMiss) {
            BackupSummary cachedSummary = null;
            using (_cacheLock.Lock()) {
                // A miss without repopulation returns null; with repopulation the lookup is
                // repeated once after the rescan and still gives null if the id is absent.
                if (!_catalogueIdToBackupSummaryMap.TryGetValue(catalogueGuid, out cachedSummary) && repopulateOnCacheMiss) {
                    // An id not known may be that of a catalogue written again in place (a
                    // scheme's backup name recurring), so every catalogue is read again.
                    _pathToBackupSummaryMap.Clear();
                    _catalogueIdToBackupSummaryMap.Clear();
                    UnsafePopulateCache();
                    _catalogueIdToBackupSummaryMap.TryGetValue(catalogueGuid, out cachedSummary);
                }
            }
            return cachedSummary;
        }

        BackupSummary GetBackupSummary(WelmeVio.Traverser.Path cataloguePath, bool repopulateOnCacheMiss) {
            BackupSummary cachedSummary = null;
            using (_cacheLock.Lock()) {
                // Unlike the id lookup, the maps are not cleared here, so the rescan reads only
                // paths not yet cached and drops those no longer on disk.
                if (!_pathToBackupSummaryMap.TryGetValue(cataloguePath, out cachedSummary) && repopulateOnCacheMiss) {
                    UnsafePopulateCache();
                    _pathToBackupSummaryMap.TryGetValue(cataloguePath, out cachedSummary);
                }
            }
            return cachedSummary;
        }

        BackupSummary GetCachedBackupSummary(Guid catalogueGuid) {
            BackupSummary cachedSummary = null;
            // Registry enumeration order is not fixed, so if two caches hold the same id, which
            // one answers can vary; each call takes that cache's lock.
            foreach (var cache in _backupSummaryCaches.Values) {
                cachedSummary = cache.GetBackupSummary(catalogueGuid, repopulateOnCacheMiss: false);
                if (cachedSummary != null) break;
            }
            return cachedSummary;
        }

        BackupSummary GetCachedBackupSummary(WelmeVio.Traverser.Path cataloguePath) {
            BackupSummary cachedSummary = null;
            foreach (var cache in _backupSummaryCaches.Values) {
                cachedSummary = cache.GetBackupSummary(cataloguePath, repopulateOnCacheMiss: false);
                if (cachedSummary != null) break;
            }
            return cachedSummary;
        }

        void PopulateCache() {
            using (_cacheLock.Lock()) {
                UnsafePopulateCache();
            }
        }

        /// <summary>
        /// Callers must hold _cacheLock. The pass adds new catalogues, then drops entries whose
        /// files are gone or, in unique mode, whose ids another cache holds.
        /// </summary>
        void UnsafePopulateCache() {
            LoggingHelper.LogDebug(this, $"Begin. Cache size: {this._pathToBackupSummaryMap.Count} items.");

            // A missing directory empties the cache instead of keeping entries for files it can no
            // longer see.
            if (!_cachedDirectory.IsDirectory()) {
                _pathToBackupSummaryMap.Clear();
                _catalogueIdToBackupSummaryMap.Clear();
                LoggingHelper.LogDebug(this, $"Cached directory \"{_cachedDirectory.NormalPath}\"not found.");
                return;
            }

            // Discover all catalogues in the directory.
            List<WelmeVio.Traverser.Path> newCataloguePaths = new List<WelmeVio.Traverser.Path>();

            Traverser.Traverser traverser = new FilesystemTraverser(_cachedDirectory);
            // Keeps only files matching *.bac, bounded by DepthBoundedFilter(5) below the
            // directory.
            traverser = new FilterTraverser(new FilePathFilterWildcard("*.bac") & new DepthBoundedFilter(5), traverser);
            newCataloguePaths.AddRange(traverser.GetAllFiles());

            // Sort the OTHER caches to find every catalog inside them.
            // We could check the directories instead, but it might chew up more resources.
            List<string> otherCaches = new List<string>();
            if (CacheUniqueCataloguesOnly) {
                foreach (var otherCache in _backupSummaryCaches.Values.Where(c => c != this)) {
                    otherCaches.AddRange(otherCache.CachedCatalogues);
                }
                // Sorted so the BinarySearch calls below can test membership; BinarySearch
                // requires a sorted list.
                otherCaches.Sort();
            }

            foreach (WelmeVio.Traverser.Path path in newCataloguePaths) {
                // Paths already cached are not re-read here, so a catalogue changed in place keeps
                // its old summary until it is removed or an id not known is looked up.
                if (!_pathToBackupSummaryMap.ContainsKey(path)) {
                    // A catalogue that cannot be read becomes null and is skipped, as is one whose
                    // id is Guid.Empty.
                    BackupSummary summary = BackupSummary.FromFileCatalogue(path).FromMaybe(null);

                    if (summary != null && summary.CatalogueUId != Guid.Empty) {
                        // Skip this catalog if it already inside another cache directory.
                        if (this.CacheUniqueCataloguesOnly) {
                            if (otherCaches.BinarySearch(summary.CatalogueUId.ToString()) >= 0) {
                                continue;
                            }
                        }
                        summary.CataloguePath = path;
                        BackupSummary cachedSummary;

                        // If the id already maps to another path, that path entry is dropped so
                        // each id keeps one path; e.g. id X cached at a\1.bac and then found at
                        // b\1.bac leaves both maps pointing at b\1.bac.
                        if (this._catalogueIdToBackupSummaryMap.TryGetValue(summary.CatalogueUId, out cachedSummary)) {
                            _pathToBackupSummaryMap.TryRemove(cachedSummary.CataloguePath, out cachedSummary);
                            LoggingHelper.LogVerbose(this, () => $"Updated {summary.CatalogueUId} : \"{cachedSummary.CataloguePath.NormalPath}\" <- \"{path.NormalPath}\"");
                        }

                        _pathToBackupSummaryMap[path] = summary;
                        _catalogueIdToBackupSummaryMap[summary.CatalogueUId] = summary;
                        LoggingHelper.LogVerbose(this, () => $"Added \"{path.NormalPath}\" : {summary.CatalogueUId}");
                    }
                }
            }

            List<WelmeVio.Traverser.Path> pathsToRemove = new List<WelmeVio.Traverser.Path>();
            BackupSummary removed;
            foreach (var cachedSummaryInfo in _pathToBackupSummaryMap) {
                // An entry is kept only if its file was seen in this scan and, in unique mode, its
                // id is absent from other caches; a cached path whose file was deleted fails the
                // first test.
                if (newCataloguePaths.Contains(cachedSummaryInfo.Key) &&
                    (!this.CacheUniqueCataloguesOnly || otherCaches.BinarySearch(cachedSummaryInfo.Value.CatalogueUId.ToString()) < 0)) {
                    continue;
                }
                if (_catalogueIdToBackupSummaryMap.TryRemove(cachedSummaryInfo.Value.CatalogueUId, out removed)) {
                    LoggingHelper.LogVerbose(this, () => $"Removed {cachedSummaryInfo.Value.CatalogueUId} : \"{removed.CataloguePath}\"");
                } else {
                    LoggingHelper.LogVerbose(this, () => $"Remove failed for {cachedSummaryInfo.Value.CatalogueUId} : \"{removed.CataloguePath}\"");
                }

                // Paths are collected here and removed after the loop, so the map being enumerated
                // is not changed inside it.
                pathsToRemove.Add(cachedSummaryInfo.Key);
            }
            foreach (var path in pathsToRemove) {
                if (_pathToBackupSummaryMap.TryRemove(path, out removed)) {
                    LoggingHelper.LogVerbose(this, () => $"Removed \"{path.NormalPath}\" : \"{removed.CataloguePath}\", {removed.CatalogueUId}");
                } else {
                    LoggingHelper.LogVerbose(this, () => $"Remove failed for \"{path.NormalPath}\"");
                }
            }

            LoggingHelper.LogDebug(this, $"End. Cache size: {this._pathToBackupSummaryMap.Count} items.");
            return;
        }

        /// <summary>
        /// Only Dispose calls this, with reloadNow false, which leaves both maps empty.
        /// </summary>
        void Invalidate(bool reloadNow = false) {
            using (_cacheLock.Lock()) {
                _pathToBackupSummaryMap.Clear();
                _catalogueIdToBackupSummaryMap.Clear();
                if (reloadNow) {
                    UnsafePopulateCache();
                }
            }
        }
        #endregion
    }
}
