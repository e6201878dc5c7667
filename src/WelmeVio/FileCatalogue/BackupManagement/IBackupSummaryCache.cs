/*
 * Declares a disposable cache of backup summaries that can be listed, looked up by catalogue id or
 * path, and refreshed.
 */
using WelmeVio.Traverser;
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue.BackupManagement {
    /// <summary>
    /// Lookups by id or path return null when nothing matches.
    /// </summary>
    public interface IBackupSummaryCache : System.IDisposable {
        IEnumerable<BackupSummary> BackupSummaries { get; }
        /// <summary>
        /// Setting a different value rescans at once, because the flag decides which catalogues are
        /// kept.
        /// </summary>
        bool CacheUniqueCataloguesOnly { get; set; }
        IEnumerable<string> CachedCatalogues { get; }

        BackupSummary GetBackupSummary(string catalogueId);
        BackupSummary GetBackupSummary(Path cataloguePath);
        Path GetCataloguePath(string catalogueId);
        string GetCatalogueId(Path cataloguePath);
        void Refresh();
    }
}
