/*
 * Hands out integrity database contexts per folder and keeps at most one shared context open for
 * reuse. Cached requests return the shared context for the same folder. For another folder they
 * dispose the shared context and open the requested folder's database if it exists. Uncached
 * requests always open a new context, creating the database when absent, and leave the shared one
 * untouched.
 */
namespace WelmeVio.BA.IntegrityData
{
    using System;
    using WelmeVio.Diagnostics;
    using WelmeVio.Logging;
    using WelmeVio.Traverser;

    public class DirectoryIntegrityDataManager
    {
        private static DirectoryIntegrityDataManager _instance;

        private BackupIntegrityDbContext cachedDbContext;

        private readonly PerformanceDiscreteCounter _newBackupIntegrityDbContextPerformanceCounter = new PerformanceDiscreteCounter($"{nameof(DirectoryIntegrityDataManager)}_NewBackupIntegrityDbContext", loggingEnabled: false);

        private DirectoryIntegrityDataManager()
        {
        }

        static DirectoryIntegrityDataManager()
        {
            _instance = new DirectoryIntegrityDataManager();
        }

        public static DirectoryIntegrityDataManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public IBackupIntegrityDbContext GetDirectoryIntegrityDbContext(Path directoryPath, bool cachedAndExistent = true)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException($"{nameof(directoryPath)}");
            }

            if (cachedAndExistent && this.cachedDbContext != null)
            {
                if (this.cachedDbContext.DirectoryPath == directoryPath)
                {
                    return this.cachedDbContext;
                }
                else
                {
                    // Switching folders disposes the previous shared context, so a context from an
                    // earlier cached call must not be used after a cached call for another folder.
                    FreeCachedDbContext();
                }
            }

            var existed = BackupIntegrityDbContext.DatabaseExists(directoryPath, true);

            // Cached lookups never create a database; a folder without one yields null.
            if (cachedAndExistent && !existed)
            {
                return null;
            }

            this._newBackupIntegrityDbContextPerformanceCounter.Increment();
            // The second argument is true when no database existed before, so this context creates
            // one.
            var result = new BackupIntegrityDbContext(directoryPath, !existed);
            result.Initialize();

            // Only cached requests keep the context; the caller owns any uncached one.
            if (cachedAndExistent)
            {
                this.cachedDbContext = result;
            }

            return result;
        }

        public void Clear()
        {
            FreeCachedDbContext();
            LoggingHelper.LogDebug(this, _newBackupIntegrityDbContextPerformanceCounter.ToString());
        }

        private void FreeCachedDbContext()
        {
            if (this.cachedDbContext != null)
            {
                this.cachedDbContext.Dispose();
                this.cachedDbContext = null;
            }
        }
    }
}
