/*
 * Records per-file hashes into small per-folder integrity databases from a single worker thread.
 * Callers enqueue update requests through Request, and ProcessRequest passes each one to
 * UpdateFileIntegrityInfoHelper. The helper builds a batch for the current destination folder in
 * two queues: records whose hash is known, and names of unchanged files whose hashes must be read
 * from the source folder's database. When a request arrives for a different destination folder,
 * and once more in Cleanup, FlushCachedDirectory resolves the deferred names, may copy the source
 * database whole, and writes the batch. The batch state lives in instance fields that are used
 * without locking.
 */
namespace WelmeVio.BA.IntegrityData
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using WelmeVio.Diagnostics;
    using WelmeVio.Encryption;
    using WelmeVio.IO;
    using WelmeVio.Logging;
    using WelmeVio.Replicator;
    using WelmeVio.Replicator.BackupStreams;
    using WelmeVio.Threading;
    using WelmeVio.Traverser;
    using Path = WelmeVio.Traverser.Path;

    public class BackupIntegrityDbUpdateWorker : BaseWorkerThread
    {
        /// <summary>
        /// The base class reads this through FinishAllRequestsBeforeEnd. Cleanup switches it to
        /// false after its first wait, and volatile makes that write visible to threads that read
        /// it.
        /// </summary>
        private volatile bool _finishAllRequestsBeforeEnd;

        private static BackupIntegrityDbUpdateWorker _instance;

        private static readonly object _instanceLock;
        
        /// <summary>
        /// Records with a known hash waiting to be written into the database of _cachedDirectory.
        /// They come either straight from requests or from database lookups, and the flush methods
        /// empty the queue.
        /// </summary>
        private readonly Queue<FileIntegrityInfo> _filesIntegrityCache;

        /// <summary>
        /// Names of unchanged files whose hashes are read from _fileNamesDirectory's database in
        /// one pass at flush time, instead of one lookup per request.
        /// </summary>
        private readonly Queue<Path.Component> _fileNamesCache;

        /// <summary>
        /// Source folder that the deferred names belong to. It is set by the first request whose
        /// source folder has a database and cleared only by ClearFileNamesCache, so names from
        /// other source folders are looked up at once instead.
        /// </summary>
        private Path _fileNamesDirectory;

        /// <summary>
        /// Destination folder of the batch being built; null when no batch is open.
        /// </summary>
        private Path _cachedDirectory;

        /// <summary>
        /// Together with requestsAdded, this measures how fast requests are consumed for
        /// throttling. Both restart on the first request after Cleanup resets requestsAdded to
        /// zero.
        /// </summary>
        private Stopwatch stopwatch;

        private long requestsAdded;

        /// <summary>
        /// Backlog, in seconds of estimated processing time, that callers may build up before
        /// AsyncIntegrityInfoQueueSynchronization starts making them sleep.
        /// </summary>
        private const int MaxQueueLengthSecs = 10;

        /// <summary>
        /// This and the next three counters feed the statistics in Cleanup. They count hashes
        /// supplied with requests, hashes reused from databases, hashes not found, and requests
        /// dropped because a path was too long.
        /// </summary>
        private long hashedFilesCount;

        private long reusedHashesCount;

        private long missingHashesCount;

        private long pathTooLongCount;

        private PerformanceTimeCounter _updatePerformanceCounter;

        private PerformanceTimeCounter _dbInitPerformanceCounter;

        private PerformanceTimeCounter _dbFindPerformanceCounter;

        private PerformanceTimeCounter _dbAddPerformanceCounter;

        private PerformanceTimeCounter _dbCopyPerformanceCounter;

        /// <summary>
        /// Config flag that adds error logging for files whose integrity data could not be recorded
        /// or found.
        /// </summary>
        private bool _logFileIsMissingIntegrityInformation;

        /// <summary>
        /// Config flag that makes Request throttle its caller when the queue grows.
        /// </summary>
        private bool _asyncIntegrityInfoQueueSynchronization;

        static BackupIntegrityDbUpdateWorker()
        {
            _instanceLock = new object();
        }

        public BackupIntegrityDbUpdateWorker()
            : base("BackupIntegrityDbUpdateWorker")
        {
            this._updatePerformanceCounter = new PerformanceTimeCounter("UpdateFileIntegrityInfo");
            this._dbInitPerformanceCounter = new PerformanceTimeCounter("DbContextInit");
            this._dbFindPerformanceCounter = new PerformanceTimeCounter("DbContextFind");
            this._dbAddPerformanceCounter = new PerformanceTimeCounter("DbContextAdd");
            this._dbCopyPerformanceCounter = new PerformanceTimeCounter("DbContextCopy");

           this._logFileIsMissingIntegrityInformation = WelmeVio.Config.ConfigHelper.Default.GetPropertyAsBool(String.Empty, "FPLogFileIsMissingIntegrityInformation", false);
            LoggingHelper.LogDebug(this,
                                    string.Format("FPLogFileIsMissingIntegrityInformation: {0}", this._logFileIsMissingIntegrityInformation));

            this._asyncIntegrityInfoQueueSynchronization = WelmeVio.Config.ConfigHelper.Default.GetPropertyAsBool(String.Empty, "FPAsyncIntegrityInfoQueueSynchronization", false);
            LoggingHelper.LogDebug(this,
                                    string.Format("FPAsyncIntegrityInfoQueueSynchronization: {0}", this._asyncIntegrityInfoQueueSynchronization));

            this._finishAllRequestsBeforeEnd = true;
            this._filesIntegrityCache = new Queue<FileIntegrityInfo>();
            this._fileNamesCache = new Queue<Path.Component>();
        }

        /// <summary>
        /// Creates and starts the singleton on first access, using double-checked locking. After
        /// Stop, the next access creates and starts a fresh worker.
        /// </summary>
        public static BackupIntegrityDbUpdateWorker Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new BackupIntegrityDbUpdateWorker();
                            _instance.Start();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Ends the loop and disposes the worker; Cleanup checks Disposing to run its final flush.
        /// Clearing _instance under the same lock lets Instance create a new worker afterwards.
        /// </summary>
        public static void Stop()
        {
            if (_instance != null)
            {
                lock (_instanceLock)
                {
                    if (_instance != null)
                    {
                        _instance.LogDebug("Stopping BackupIntegrityDbUpdateWorker...");
                        _instance.EndLoop = true;

                        _instance?.Dispose();

                        _instance = null;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the worker thread in the foreground while it has queued work, so the process does
        /// not exit with updates pending. The thread becomes a background thread again only if the
        /// queue is already empty when it is checked under QueueLock after the enqueue.
        /// </summary>
        public void Request(FileIntegrityInfoUpdateRequest request)
        {
            this.Thread.IsBackground = false;

            base.Request(request);

            lock (this.QueueLock)
            {
                this.Thread.IsBackground = this.QueueLength == 0;
            }

            // The optional throttle runs on the caller's thread and may put it to sleep.
            if (this._asyncIntegrityInfoQueueSynchronization)
            {
                this.AsyncIntegrityInfoQueueSynchronization();
            }
        }

        public void Request(bool dryRun, Path destinationPath, Path actualPath, Hash hash)
        {
            var request = new FileIntegrityInfoUpdateRequest(dryRun, destinationPath, actualPath, hash);
            this.Request(request);
        }

        /// <summary>
        /// Timed entry point for one update; a dry run does nothing beyond the timing. It touches
        /// the batch fields without locking, and queued requests reach it through ProcessRequest.
        /// </summary>
        public void UpdateFileIntegrityInfo(bool dryRun, Path destinationPath, Path actualPath, Hash hash)
        {
            this._updatePerformanceCounter.Start();
            try
            {
                if (!dryRun)
                {
                    this.UpdateFileIntegrityInfoHelper(destinationPath, actualPath, hash);
                }
            }
            finally
            {
                this._updatePerformanceCounter.Stop();
            }
        }

        private string GetHashStringForLog(Hash hash)
        {
            if (hash == null)
            {
                return "<same>";
            }
            else if (hash.IsEmpty)
            {
                return "<none>";
            }
            else
            {
                return hash.ToString();
            }
        }

        /// <summary>
        /// Adds one request to the open batch and catches and logs every exception, so one bad
        /// request does not end the worker. A non-empty hash is queued as a record, an empty hash
        /// records nothing, and null starts a lookup of the hash already stored for actualPath.
        /// </summary>
        private void UpdateFileIntegrityInfoHelper(Path destinationPath, Path actualPath, Hash hash)
        {
            try
            {
                // A null actualPath becomes Path.Empty, so the log call and the IsEmpty check
                // below do not dereference null.
                actualPath = actualPath ?? Path.Empty;

                LoggingHelper.LogVerbose(this, () => string.Format(@"destinationPath: '{0}', actualPath: '{1}', hash: {2}", destinationPath.NormalPath, actualPath.NormalPath, this.GetHashStringForLog(hash)));

                // An invalid destination folder drops the request and leaves the open batch as it
                // is.
                if (!BackupIntegrityDbContext.ValidateDatabasePath(destinationPath.Parent, true))
                {
                    if (this._logFileIsMissingIntegrityInformation)
                    {
                        LoggingHelper.LogError(this, String.Format(@"The path is invalid. Failed updating integrity information for '{0}'.", destinationPath.NormalPath));
                    }
                    return;
                }

                // Consecutive requests for one destination folder share a batch. The first request
                // for another folder writes out the previous batch before switching.
                if (this._cachedDirectory == null || this._cachedDirectory != destinationPath.Parent)
                {
                    // A failed flush loses only the previous folder's batch; this request is still
                    // recorded for the new folder.
                    try
                    {
                        this.FlushCachedDirectory();
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(ex);
                    }

                    this._cachedDirectory = destinationPath.Parent;
                }

                if (hash == null)
                {
                    if (!actualPath.IsEmpty)
                    {
                        var resolveMissingHash = true;

                        // A source parent that is not a usable directory only suppresses the
                        // missing-hash count below; the database lookups still run.
                        if (!actualPath.Parent.IsDirectory())
                        {
                            resolveMissingHash = false;

                            if (actualPath.Parent.IsDirectoryVisible())
                            {
                                LoggingHelper.LogDebug(this, String.Format(@"Permission issue. Directory is found: '{0}'", actualPath.Parent.NormalPath));
                            }
                            else
                            {
                                LoggingHelper.LogError(this, String.Format(@"Unexpected. Directory is not found: '{0}'", actualPath.Parent.NormalPath));
                            }
                        }

                        // The first source folder found with a database is used for deferred name
                        // lookups until the batch is flushed.
                        if (this._fileNamesDirectory == null && BackupIntegrityDbContext.DatabaseExists(actualPath.Parent, false))
                        {
                            this._fileNamesDirectory = actualPath.Parent;
                        }

                        // Resolve missing hash from cache first:
                        bool cacheDbHashResolveFailed = true;

                        if (this._fileNamesDirectory != null)
                        {
                            // If the source folder is the deferred batch's folder, the lookup
                            // waits for the flush. Another source folder with its own database is
                            // looked up now, which may replace the manager's single cached
                            // context. Either way a database was consulted, so the missing count
                            // here is skipped, because FindDbContext counts misses itself.
                            if (this._fileNamesDirectory == actualPath.Parent)
                            {
                                this._fileNamesCache.Enqueue(actualPath.FileName);

                                cacheDbHashResolveFailed = false;
                            }
                            else if (BackupIntegrityDbContext.DatabaseExists(actualPath.Parent, false))
                            {
                                var existingInfo = this.FindDbContext(actualPath);
                                if (existingInfo != null)
                                {
                                    this._filesIntegrityCache.Enqueue(existingInfo);
                                }

                                cacheDbHashResolveFailed = false;
                            }
                        }

                        // A miss is counted here only when no database covered the source folder
                        // and that folder is a valid database location.
                        if (cacheDbHashResolveFailed && resolveMissingHash && BackupIntegrityDbContext.ValidateDatabasePath(actualPath.Parent, false))
                        {
                            this.missingHashesCount++;
                            LoggingHelper.LogVerbose(this, () => string.Format(@"Missing hash value for '{0}'", actualPath.NormalPath));
                        }
                    }
                    else
                    {
                        LoggingHelper.LogError(this, String.Format(@"No required args for {0}. destinationPath: '{1}', actualPath: '{2}', hash: {3}", nameof(UpdateFileIntegrityInfo), destinationPath.NormalPath, actualPath.NormalPath, this.GetHashStringForLog(hash)));
                    }
                }
                else if (!hash.IsEmpty)
                {
                    // Only the file name is stored; the folder is implied by _cachedDirectory,
                    // whose database receives the record.
                    this._filesIntegrityCache.Enqueue(new FileIntegrityInfo(destinationPath.FileName.ToString(), hash));

                    this.hashedFilesCount++;
                }
            }
            catch (PathTooLongException)
            {
                this.pathTooLongCount++;
                if (this._logFileIsMissingIntegrityInformation)
                {
                    LoggingHelper.LogError(this, String.Format(@"The path is too long. Failed updating integrity information for '{0}'.", destinationPath.NormalPath));
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, String.Format(@"Failed updating integrity information for '{0}'.", destinationPath.NormalPath));
            }
        }

        /// <summary>
        /// Items processed so far are requestsAdded minus QueueLength; dividing by the elapsed ms
        /// gives a rate, and QueueLength divided by that rate estimates the drain time. The caller
        /// sleeps for half of whatever exceeds 10000 ms. Example: 10000 added, 8000 queued and
        /// 20000 ms elapsed give 0.1 items/ms and 80000 ms to drain, so it sleeps (80000 - 10000) /
        /// 2 = 35000 ms. With 1000 added, 600 queued and 2000 ms elapsed, the estimate is 3000 ms
        /// and it does not sleep.
        /// </summary>
        private void AsyncIntegrityInfoQueueSynchronization()
        {
            if (this.requestsAdded == 0)
            {
                this.stopwatch = new Stopwatch();
                this.stopwatch.Start();
            }

            this.requestsAdded++;
            var queueLength = this.QueueLength;
            var difference = this.requestsAdded - queueLength;

            // If nothing has been processed yet there is no rate, so there is no throttling.
            if (difference > 0)
            {
                var processingRateMs = difference / (double)this.stopwatch.ElapsedMilliseconds;

                if (processingRateMs > 0)
                {
                    var timeToProcessExistingQueue = queueLength / processingRateMs;
                    timeToProcessExistingQueue = timeToProcessExistingQueue - (MaxQueueLengthSecs * 1000);

                    timeToProcessExistingQueue = timeToProcessExistingQueue / 2;

                    if (timeToProcessExistingQueue < 0)
                    {
                        timeToProcessExistingQueue = 0;
                    }

                    Thread.Sleep((int)timeToProcessExistingQueue);
                }
            }
        }

        /// <summary>
        /// Times context creation. With cachedAndExistent true, the manager returns its shared
        /// context, or null when the folder has no database. With false, it opens an uncached
        /// context, creating the database if needed, and the caller disposes it.
        /// </summary>
        private BackupIntegrityDbContext GetDbContext(Path directoryPath, bool cachedAndExistent = true)
        {
            BackupIntegrityDbContext dbContext = null;
            this._dbInitPerformanceCounter.Start();
            try
            {
                dbContext = DirectoryIntegrityDataManager.Instance.GetDirectoryIntegrityDbContext(directoryPath, cachedAndExistent) as BackupIntegrityDbContext;
            }
            finally
            {
                this._dbInitPerformanceCounter.Stop();
            }

            return dbContext;
        }

        /// <summary>
        /// Returns the stored record when it has a Hash, otherwise null; a null dbContext also
        /// gives null. logUsage controls the reused and missing counters and the verbose lines. The
        /// missing-information error depends only on the config flag, so it is also written for
        /// lookups made with logUsage false.
        /// </summary>
        private FileIntegrityInfo FindDbContext(BackupIntegrityDbContext dbContext, string fileName, bool logUsage = true)
        {
            FileIntegrityInfo fInfo = null;
            this._dbFindPerformanceCounter.Start();
            try
            {
                fInfo = dbContext?.FindIntegrityInfo(fileName);
            }
            finally
            {
                this._dbFindPerformanceCounter.Stop();
            }

            if (fInfo?.Hash != null)
            {
                if (logUsage)
                {
                    this.reusedHashesCount++;
                    LoggingHelper.LogVerbose(this, () => string.Format(@"Reused hash value for '{0}\{1}' : {2}", dbContext.DirectoryPath.NormalPath, fileName, fInfo.Hash));
                }
            }
            else
            {
                fInfo = null;
                if (logUsage)
                {
                    this.missingHashesCount++;
                    LoggingHelper.LogVerbose(this, () => string.Format(@"Missing hash value for '{0}\{1}'", dbContext.DirectoryPath.NormalPath, fileName));
                }

                if (this._logFileIsMissingIntegrityInformation)
                {
                    LoggingHelper.LogError(this, String.Format(@"No integrity information is available for '{0}\{1}'.", dbContext.DirectoryPath.NormalPath, fileName));
                }
            }

            return fInfo;
        }

        /// <summary>
        /// Looks up one file in its own folder's database through the manager's cached context.
        /// </summary>
        private FileIntegrityInfo FindDbContext(Path filePath, bool logUsage = true)
        {
            var dbContext = this.GetDbContext(filePath.Parent);

            return this.FindDbContext(dbContext, filePath.FileName.ToString(), logUsage);
        }

        /// <summary>
        /// Resets the deferred names together with their source folder, so names are queued only
        /// while _fileNamesDirectory is set.
        /// </summary>
        private void ClearFileNamesCache()
        {
            this._fileNamesCache.Clear();
            this._fileNamesDirectory = null;
        }

        /// <summary>
        /// Resolves every deferred name against the source folder's database using one context and
        /// moves each record found into _filesIntegrityCache; names that are not found are dropped.
        /// The name batch is cleared even if a lookup throws.
        /// </summary>
        private void FlushFileNamesCache()
        {
            try
            {
                var dbContext = this.GetDbContext(this._fileNamesDirectory);

                foreach (var fileName in this._fileNamesCache)
                {
                    var existingInfo = this.FindDbContext(dbContext, fileName.ToString());
                    if (existingInfo != null)
                    {
                        this._filesIntegrityCache.Enqueue(existingInfo);
                    }
                }
            }
            finally
            {
                this.ClearFileNamesCache();
            }
        }

        /// <summary>
        /// Stages the queued records in dbContext, and the caller then calls SaveChanges. A newly
        /// created database takes every record in one AddRange with no existence checks. An
        /// existing database is checked record by record: absent names are added, and only changed
        /// hashes are updated. The queue is cleared even on failure.
        /// </summary>
        private void FlushFilesIntegrityCache(BackupIntegrityDbContext dbContext)
        {
            this._dbAddPerformanceCounter.Start();
            try
            {
                if (dbContext.CreatedNewDatabase)
                {
                    // The verbose lines for the bulk path are built only when verbose logging is
                    // on, so the loop is skipped otherwise.
                    if (WelmeVio.Logging.EventLog.VerboseLoggingEnabled)
                    {
                        foreach (var fInfo in this._filesIntegrityCache)
                        {
                            LoggingHelper.LogVerbose(this, () => string.Format(@"Adding hash value for '{0}\{1}': {2}", dbContext.DirectoryPath.NormalPath, fInfo.FileName, fInfo.Hash));
                        }
                    }

                    dbContext.AddRange(this._filesIntegrityCache);
                }
                else
                {
                    foreach (var fInfo in this._filesIntegrityCache)
                    {
                        var fExistingInfo = this.FindDbContext(dbContext, fInfo.FileName, logUsage: false);
                        if (fExistingInfo == null)
                        {
                            LoggingHelper.LogVerbose(this, () => string.Format(@"Adding hash value for '{0}\{1}': {2}", dbContext.DirectoryPath.NormalPath, fInfo.FileName, fInfo.Hash));

                            dbContext.Add(fInfo);
                        }
                        else if (fExistingInfo.Hash != fInfo.Hash)
                        {
                            LoggingHelper.LogVerbose(this, () => string.Format(@"Updating hash value for '{0}\{1}'; Replacing '{2}' with '{3}'", dbContext.DirectoryPath.NormalPath, fInfo.FileName, fExistingInfo.Hash, fInfo.Hash));

                            fExistingInfo.Hash = fInfo.Hash;
                            dbContext.Update(fExistingInfo);
                        }
                    }
                }
            }
            finally
            {
                this._dbAddPerformanceCounter.Stop();
                this._filesIntegrityCache.Clear();
            }
        }
        
        /// <summary>
        /// Copies the source folder's database file into the destination folder so the deferred
        /// names need no lookups one by one. If at least one byte is copied, the name batch is
        /// discarded. Otherwise the destination file is deleted and the names are looked up as
        /// usual. Failures are logged, not thrown.
        /// </summary>
        private void CopyIntegrityDatabaseFromParentOptimization(Path source, Path destination)
        {
            this._dbCopyPerformanceCounter.Start();

            Path sourceDbFile = Path.Empty;
            Path destDbFile = Path.Empty;

            try
            {
                // We can copy from parent for optimization:
                sourceDbFile = BackupIntegrityDbContext.GetDatabaseFullPath(source);
                destDbFile = BackupIntegrityDbContext.GetDatabaseFullPath(destination);

                CopyFileResult result = BackupStream.CopyFile(sourceDbFile.FullPath, destDbFile.FullPath, false);
                if (result != null && result.CopiedBytes > 0)
                {
                    LoggingHelper.LogVerbose(this, () => string.Format("Integrity Db copied '{0}' -> '{1}'", sourceDbFile.NormalPath, destDbFile.NormalPath));

                    this.ClearFileNamesCache();
                }
                else
                {
                    FileRoutines.Delete(destDbFile.FullPath);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex, $"{nameof(BackupStream.CopyFile)} failed for sourceDbFile: {sourceDbFile}, destDbFile: {destDbFile}.");
            }
            finally
            {
                this._dbCopyPerformanceCounter.Stop();
            }
        }

        /// <summary>
        /// Writes out the open batch for _cachedDirectory and always resets all batch state
        /// afterwards, whether or not the write succeeds.
        /// </summary>
        private void FlushCachedDirectory()
        {
            if (this._cachedDirectory == null)
            {
                return;
            }

            try
            {
                // With nothing to record, an empty batch also removes any leftover database from
                // the destination folder.
                if (this._fileNamesCache.Count == 0 && this._filesIntegrityCache.Count == 0)
                {
                    // Both caches are empty. Cleanup destination directory by removing residual database file if any:
                    BackupIntegrityDbContext.DeleteDatabaseIfExists(this._cachedDirectory, true);
                    return;
                }

                LoggingHelper.LogVerbose(this, () => string.Format(@"{0} called. {1} size: {2}, {3} size: {4}",
                                                                        nameof(this.FlushCachedDirectory),
                                                                        nameof(this._fileNamesCache),
                                                                        this._fileNamesCache.Count,
                                                                        nameof(this._filesIntegrityCache),
                                                                        this._filesIntegrityCache.Count));

                // The whole database is copied when deferred names outnumber queued records by
                // more than two to one and the destination has no database yet. For example, 30
                // names against 10 records qualifies (30 > 20), but 20 against 10 does not.
                if (this._fileNamesCache.Count > this._filesIntegrityCache.Count * 2
                    && !BackupIntegrityDbContext.DatabaseExists(this._cachedDirectory, true))
                {
                    this.CopyIntegrityDatabaseFromParentOptimization(this._fileNamesDirectory, this._cachedDirectory);
                }

                if (this._fileNamesCache.Count != 0)
                {
                    this.FlushFileNamesCache();
                }
                else if (this._fileNamesDirectory != null)
                {
                    throw new InvalidOperationException($"{nameof(this._fileNamesDirectory)} is not null");
                }

                if (this._filesIntegrityCache.Count != 0)
                {
                    // An uncached context is opened for the destination, creating its database if
                    // absent, and it is disposed after SaveChanges.
                    using (var dbContext = this.GetDbContext(this._cachedDirectory, cachedAndExistent: false))
                    {
                        this.FlushFilesIntegrityCache(dbContext);
                        dbContext.SaveChanges();
                    }
                }
            }
            finally
            {
                this._cachedDirectory = null; // Remove any references to external objects.
                this._filesIntegrityCache.Clear();
                this.ClearFileNamesCache();
            }
        }

        protected override bool FinishAllRequestsBeforeEnd
        {
            get
            {
                return this._finishAllRequestsBeforeEnd;
            }
        }

        protected override void ProcessRequest(object request)
        {
            // Requests of any other type are ignored.
            if (!(request is FileIntegrityInfoUpdateRequest typedRequest))
            {
                return;
            }

            this.UpdateFileIntegrityInfo(typedRequest.DryRun,
                                        typedRequest.DestinationPath,
                                        typedRequest.ActualPath,
                                        typedRequest.Hash);
        }

        /// <summary>
        /// On disposal it waits for queued work and logs the statistics and timers. It then flushes
        /// the last open batch, which no later folder change would write, and releases the
        /// manager's cached context.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                if (this.Disposing)
                {
                    base.Handle.WaitOne(TimeSpan.FromSeconds(30));

                    // All requests started before this call are done by this time.
                    // Stop accepting new requests and flush requests left in queue:
                    this._finishAllRequestsBeforeEnd = false;

                    // Wait until queue is done
                    base.Handle.WaitOne();

                    // Setting requestsAdded back to zero makes the next throttle call start a new
                    // stopwatch.
                    this.requestsAdded = 0;
                    this.stopwatch?.Stop();

                    this.LogDebug(string.Format(@"File integrity info stats - hashedFilesCount: {0}", this.hashedFilesCount));
                    this.LogDebug(string.Format(@"File integrity info stats - reusedHashesCount: {0}", this.reusedHashesCount));
                    this.LogDebug(string.Format(@"File integrity info stats - missingHashesCount: {0}", this.missingHashesCount));
                    this.LogDebug(string.Format(@"File integrity info stats - pathTooLongCount: {0}", this.pathTooLongCount));

                    this.LogDebug(this._dbInitPerformanceCounter.ToString());
                    this.LogDebug(this._dbFindPerformanceCounter.ToString());
                    this.LogDebug(this._dbAddPerformanceCounter.ToString());
                    this.LogDebug(this._dbCopyPerformanceCounter.ToString());

                    this.LogDebug(this._updatePerformanceCounter.ToString());

                    // A failed final flush is only logged, so the performance counters are still
                    // logged and base.Cleanup still runs.
                    try
                    {
                        this.FlushCachedDirectory();

                        // Cleanup one-to-one db context cache by releasing connection:
                        DirectoryIntegrityDataManager.Instance.Clear();
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(ex);
                    }

                    BackupIntegrityDbContext.LogPerformanceCounters();
                }
            }
            finally
            {
                base.Cleanup();
            }
        }
    }
}
