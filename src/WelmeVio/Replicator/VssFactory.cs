/*
 * Builds the VSS objects the program uses for backups, queries, restores, restore points and
 * snapshot management, and keeps a process-wide cache of writer metadata and critical volumes.
 * Every factory path first rejects Windows versions older than Windows 8, then builds the concrete
 * type inside a separate non-inlined method. Backup instances get a provider list chosen by
 * querying installed providers first. VssApplicationSupport fills its cache on a background worker
 * or on demand, guarding the cached values with one lock and the loading flags with another.
 * Restore objects are built from saved XML documents, and a do-nothing restore stands in when
 * those documents or selections are absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.VSSWrapper;
using WelmeVio.ServiceProcess;
using WelmeVio.Win32;
using IComponent = WelmeVio.VSSInterop.IComponent;

namespace WelmeVio.Replicator
{
    public static class VssFactory
    {
        /// <summary>
        /// Shared path component carrying the backup components document file name; it is a mutable
        /// static field, so any assignment elsewhere changes it for every user.
        /// </summary>
        public static Path.Component BackupDocumentName = new Path.Component("BackupComponentsDocument.xml");

        /// <summary>
        /// Options for GetBackedUpMetadata; both filters default to true, and the getters are
        /// internal, so outside callers can only set them.
        /// </summary>
        public class GetMetadataOptions
        {
            private bool includeOnlyBackedUpComponents = true;
            private bool includeOnlySuccessfulComponents = true;
            /// <summary>
            /// Writer ids removed from the result after filtering; duplicates are allowed and
            /// simply cause repeated removals.
            /// </summary>
            private readonly List<Guid> writersToExclude = new List<Guid>();

            public bool IncludeOnlyBackedUpComponents { internal get { return includeOnlyBackedUpComponents; } set { includeOnlyBackedUpComponents = value; } }
            public bool IncludeOnlySuccessfulComponents { internal get { return includeOnlySuccessfulComponents; } set { includeOnlySuccessfulComponents = value; } }
            public void AddWriterToExclude(Guid writerId) { writersToExclude.Add(writerId); }
            internal IEnumerable<Guid> WritersToExclude { get { return writersToExclude; } }
        }

        /// <summary>
        /// Full backup with writers, non-persistent snapshots and no exposure, which is what the
        /// metadata cache and diagnostics use.
        /// </summary>
        public static IVssBackup CreateForBackup()
        {
            return CreateForBackup(false, false, false, VssBackupType.VSS_BT_FULL);
        }
        public static IVssBackup CreateForBackup(bool noWriters, bool persistentSnapshots, bool exposeSnapshots, VssBackupType backupType)
        {
            // Querying providers creates and disposes its own query-only VSS instance before the
            // backup instance is built, so each backup creation involves two VSS objects.
            var providers = getAllowedProviders();
            // clientAccessible and queryOnly are always false here; exposure is set on the
            // returned object afterwards.
            var backup = Create(noWriters, persistentSnapshots, false, false, providers, backupType);

            backup.ExposureType = exposeSnapshots ? ExposureType.MountPoint : ExposureType.NoExposure;

            return backup;
        }

        public static IVssQuery CreateForQuery()
        {
            // Query-only instance with no provider restriction; getAllowedProviders relies on this
            // not calling back into getAllowedProviders, which would recurse.
            return Create(false, false, false, true, null, VssBackupType.VSS_BT_FULL);
        }

        /// <summary>
        /// Takes a persistent, client-accessible, writer-free copy snapshot of the supported
        /// volumes; with an empty or fully unsupported list no snapshot is taken at all.
        /// </summary>
        public static void CreateRestorePoint(IEnumerable<string> volumes)
        {
            // VSS_BT_COPY with noWriters true, so writers are not involved and no backup history
            // is recorded for them.
            using (var backup = Create(true, true, true, false, null, VssBackupType.VSS_BT_COPY))
            {
                backup.ExposureType = ExposureType.NoExposure;
                // Set before the using block ends, because disposal of the backup happens at the
                // end of that block.
                backup.DeleteSnapshots = false;

                bool addedVolume = false;
                foreach (var volume in volumes)
                {
                    // Unsupported volumes are skipped silently rather than failing the whole
                    // restore point.
                    if (backup.IsVolumeSupported(volume))
                    {
                        backup.AddVolume(volume);
                        addedVolume = true;
                    }
                }
                if (addedVolume)
                    backup.DoSnapshot();
            }
        }


        public static IVssRestoreQuery CreateForRestoreQuery(IVssMetadataProvider vssMetadataProvider)
        {
            return Restore.Create(vssMetadataProvider);
        }
        public static IVssRestore CreateForRestore(IVssMetadataProvider vssMetadataProvider, Maybe<IVssSelections> mSelections)
        {
            return Restore.Create(vssMetadataProvider, mSelections);
        }
        /// <summary>
        /// Never throws: any failure, including from the restore object, yields an empty
        /// collection.
        /// </summary>
        public static WriterMetadataCollection GetBackedUpMetadata(IVssMetadataProvider vssMetadataProvider, GetMetadataOptions options)
        {
            try
            {
                return Restore.GetMetadata(vssMetadataProvider, options);
            }
            catch
            {
                return new WriterMetadataCollection();
            }
        }

        /// <summary>
        /// Millisecond values read once per process on first access; later registry changes are not
        /// seen until restart.
        /// </summary>
        public static int VssGatherWriterMetadataTimeoutMs { get { return _vssGatherWriterMetadataTimeoutMs.Value; } }
        public static int WbadminQueryTimeoutMs { get { return _wbadminQueryTimeoutMs.Value; } }
        public static int WbadminDeleteBackupTimeoutMs { get { return _wbadminDeleteBackupTimeoutMs.Value; } }
        public static int WbadminBackupStallTimeoutMs { get { return _wbadminBackupStallTimeoutMs.Value; } }

        /// <summary>
        /// The registry value is in seconds and is scaled by 1000; with the default 5 * 60 = 300
        /// seconds this gives 300000 ms. Values above 2147483 seconds do not fit in the int
        /// product.
        /// </summary>
        private static readonly Lazy<int> _vssGatherWriterMetadataTimeoutMs = new Lazy<int>(() => ConfigHelper.RegistryOnly.GetPropertyAsInt("", "VssGatherWriterMetadataTimeoutSeconds", 5 * 60) * 1000);
        /// <summary>
        /// Passed to every backup and restore instance as its operation timeout; default 600
        /// seconds gives 600000 ms.
        /// </summary>
        private static readonly Lazy<int> _vssOperationTimeoutMs = new Lazy<int>(() => ConfigHelper.RegistryOnly.GetPropertyAsInt("", "VssOperationTimeoutSeconds", 10 * 60) * 1000);
        private static readonly Lazy<int> _wbadminQueryTimeoutMs = new Lazy<int>(() => ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WbadminQueryTimeoutSeconds", 10 * 60) * 1000);
        /// <summary>
        /// Deletion and stall timeouts default to an hour, 3600 seconds or 3600000 ms.
        /// </summary>
        private static readonly Lazy<int> _wbadminDeleteBackupTimeoutMs = new Lazy<int>(() => ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WbadminDeleteBackupTimeoutSeconds", 60 * 60) * 1000);
        private static readonly Lazy<int> _wbadminBackupStallTimeoutMs = new Lazy<int>(() => ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WbadminBackupStallTimeoutSeconds", 60 * 60) * 1000);

        /// <summary>
        /// NoInlining keeps this body compiled as its own method, so the JIT only has to resolve
        /// BackupComponentsSnapshot when this method is first called, after Create has already done
        /// the OS check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IVssBackup createSnapshotLatest(bool noWriters, bool persistentSnapshots, bool clientAccessible, bool queryOnly, ICollection<Guid> allowedProviders, VssBackupType backupType)
        {
            // NOTE: This method prevent the backup from loading .NET 4.5 dependent code during a restore or during execution on an OS prior to Server 2012
            return new BackupComponentsSnapshot(noWriters, persistentSnapshots, clientAccessible, queryOnly, allowedProviders, backupType, _vssGatherWriterMetadataTimeoutMs.Value, _vssOperationTimeoutMs.Value);
        }

        /// <summary>
        /// Single choke point for backup and query instances: throws NotSupportedException on older
        /// Windows before any wrapper type is touched.
        /// </summary>
        private static IVssBackup Create(bool noWriters, bool persistentSnapshots, bool clientAccessible, bool queryOnly, ICollection<Guid> allowedProviders, VssBackupType backupType)
        {
            if (isPreWindows8())
                throw new NotSupportedException("Older versions of Windows are not supported.");

            return createSnapshotLatest(noWriters, persistentSnapshots, clientAccessible, queryOnly, allowedProviders, backupType);
        }

        private static bool isPreWindows8()
        {
            return WindowsInfo.Instance.PreWindows8;  // Do not check for .NET >= 4.5 since this is a direct call method which implies loading is attempted immediately. We do not want to load .NET >= 4.5 on OS lower than Win8.
        }

        /// <summary>
        /// Returns an ordered provider list, or an empty list when no conflicting or Hyper-V IC
        /// provider is installed. Order is: Microsoft system provider, Microsoft fileshare
        /// provider, then any other fileshare, hardware and software providers, then the rest, each
        /// added once. Example: installed = system (software), hardware H, conflicting C gives
        /// [system, H, C] and, after the final filter, [system, H].
        /// </summary>
        private static ICollection<Guid> getAllowedProviders()
        {
            var providers = new List<Guid>();
            // The query instance is disposed before the list is filtered; only the copied provider
            // list outlives it.
            using (IVssQuery query = CreateForQuery())
            {
                var installedProviders = query.QueryProviders().ToList();

                // A Hyper-V IC provider that is not itself conflicting triggers the ordering but
                // stays in the final list.
                if (installedProviders.Any(p => Providers.IsConflictingOrHyperVIC(p.ProviderId)))
                {
                    if (installedProviders.Any(p => p.ProviderId == Providers.MicrosoftSystem))
                    {
                        providers.Add(Providers.MicrosoftSystem);
                    }

                    if (installedProviders.Any(p => p.ProviderId == Providers.MicrosoftFileshare))
                    {
                        providers.Add(Providers.MicrosoftFileshare);
                    }
                    
                    // The Contains checks keep each provider id unique even though the four passes
                    // overlap.
                    installedProviders.ForEach(p => { if (p.ProviderType == VSS_PROVIDER_TYPE.VSS_PROV_FILESHARE && !providers.Contains(p.ProviderId)) providers.Add(p.ProviderId); });
                    installedProviders.ForEach(p => { if (p.ProviderType == VSS_PROVIDER_TYPE.VSS_PROV_HARDWARE && !providers.Contains(p.ProviderId)) providers.Add(p.ProviderId); });
                    installedProviders.ForEach(p => { if (p.ProviderType == VSS_PROVIDER_TYPE.VSS_PROV_SOFTWARE && !providers.Contains(p.ProviderId)) providers.Add(p.ProviderId); });
                    // Catch-all pass so providers of any other type are still included, after all
                    // typed ones.
                    installedProviders.ForEach(p => { if (!providers.Contains(p.ProviderId)) providers.Add(p.ProviderId); });
                }
            }

            return providers.Where(p => !Providers.IsConflicting(p)).ToList(); // Don't add conflicting providers.
        }

        /// <summary>
        /// Process-wide cache of writer metadata and critical volumes. metadataLock guards the
        /// cached values and is held across the whole VSS metadata call; syncLock guards only the
        /// two loading flags. Where both are needed, metadataLock is taken first, as in
        /// ResetMetadata.
        /// </summary>
        public static class VssApplicationSupport
        {
            /// <summary>
            /// Both flags change only under syncLock; complete means a load attempt finished, not
            /// that it succeeded.
            /// </summary>
            private static bool isMetadataCacheInProgress = false;
            private static bool isMetadataCacheComplete = false;

            /// <summary>
            /// How long the non-loading getters wait for metadataLock before giving up and
            /// returning an empty fallback.
            /// </summary>
            private const int ContentionRetryTimeoutMilliseconds = 250;
            private static readonly object syncLock = new object();

            /// <summary>
            /// Nothing means "not fetched yet or fetch failed and should be retried"; an empty
            /// collection means "fetched or deliberately treated as empty".
            /// </summary>
            private static Maybe<WriterMetadataCollection> mMetadataCollection = Maybe<WriterMetadataCollection>.Nothing;
            private static object metadataLock = new object();


            private static string exchangeWriterDisabledKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\MSExchangeIS\ParametersSystem";
            private static string exchangeWriterDisabledValueName = "Disable Exchange Writer";

            private static readonly TimeSpan serviceTimeout = TimeSpan.FromSeconds(60);
            private static readonly string SQLWriter = "SQLWriter";
            private static readonly string MSExchangeIS = "MSExchangeIS";

            /// <summary>
            /// Set by EnableExchangeWriter and cleared only after a successful restart of the
            /// information store service.
            /// </summary>
            private static bool exchangeInformationStoreRequiresRestart = false;

            /// <summary>
            /// Cached critical volumes, filled only when a non-empty result was found, so an empty
            /// answer is recomputed next time.
            /// </summary>
            private static Maybe<IReadOnlyDictionary<Path, Path>> mCriticalVolumes = Maybe<IReadOnlyDictionary<Path, Path>>.Nothing;

            public static bool IsMetadataCacheInProgress
            {
                get
                {
                    lock (syncLock) { return isMetadataCacheInProgress; }
                }
            }

            public static bool IsMetadataCacheComplete
            {
                get
                {
                    lock (syncLock) { return isMetadataCacheComplete; }
                }
            }

            /// <summary>
            /// Starts a load when none is running, then polls every 400 ms; it blocks until a load
            /// finishes, whether or not that load found any writers.
            /// </summary>
            public static void WaitForMetadataCache()
            {
                LoadMetadataCacheAsync();

                while (!IsMetadataCacheComplete)
                {
                    Thread.Sleep(400);
                }
            }
            /// <summary>
            /// Only one load runs at a time: the in-progress flag is set under syncLock before the
            /// worker starts, so concurrent callers return immediately.
            /// </summary>
            public static void LoadMetadataCacheAsync()
            {
                lock (syncLock)
                {
                    if (isMetadataCacheInProgress)
                        return;

                    isMetadataCacheInProgress = true;
                    // Cleared here so WaitForMetadataCache keeps waiting even if an earlier load
                    // had already completed.
                    isMetadataCacheComplete = false;
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                    bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
                    bg.RunWorkerAsync();
                }
            }

            /// <summary>
            /// Runs on the worker thread holding metadataLock for the whole fetch, so other readers
            /// see the empty fallback instead of a half-built cache.
            /// </summary>
            private static void bg_DoWork(object sender, DoWorkEventArgs e)
            {
                lock (metadataLock)
                {
                    mMetadataCollection = Maybe<WriterMetadataCollection>.Nothing;
                    // The SQL writer check runs only after a successful first fetch.
                    // NeedToStartSqlWriter reads MetadataCollection, whose zero-wait TryEnter
                    // succeeds here because Monitor locks are reentrant on the thread that already
                    // holds metadataLock.
                    if (doGetMetadata() && NeedToStartSqlWriter)
                    {
                        // Starting the service calls ResetMetadata, which reenters metadataLock
                        // and clears the cache, so the second fetch refills it with the SQL writer
                        // included.
                        StartSqlWriter();
                        doGetMetadata();
                    }
                }
            }

            /// <summary>
            /// Runs whether DoWork succeeded or threw; the error is only logged, and the flags are
            /// still updated so waiters are released.
            /// </summary>
            private static void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                var err = e.Error;
                if (err != null)
                    err.LogError("");

                lock (syncLock)
                {
                    isMetadataCacheComplete = true;
                    isMetadataCacheInProgress = false;
                }
                OnMetadataCacheCompleted();
            }

            public static event EventHandler MetadataCacheCompleted;

            /// <summary>
            /// Raised with a null sender, since the source is a static class.
            /// </summary>
            private static void OnMetadataCacheCompleted()
            {
                if (MetadataCacheCompleted != null)
                {
                    MetadataCacheCompleted(null, new EventArgs());
                }
            }

            /// <summary>
            /// Does not start a new load; the next access outside a load fetches synchronously
            /// through GetMetadataCollection.
            /// </summary>
            public static void ResetMetadata()
            {
                // Use a separate lock to prevent deadlock, and mark other objects
                // as nothing to make sure the values are recached.
                lock (metadataLock)
                {
                    lock (syncLock)
                    {
                        isMetadataCacheComplete = false;
                    }
                    mMetadataCollection = Maybe<WriterMetadataCollection>.Nothing;
                    mCriticalVolumes = Maybe<IReadOnlyDictionary<Path, Path>>.Nothing;
                }
            }

            /// <summary>
            /// Must be called with metadataLock held. Returns the cached collection, otherwise
            /// fetches once; if that fetch failed without caching anything, a fresh empty
            /// collection is returned and not stored, so the next call tries again.
            /// </summary>
            private static WriterMetadataCollection GetMetadataCollection()
            {
                // Maybe enumerates its value once when present and not at all when Nothing, so
                // this loop acts as "if cached, return it".
                foreach (var cachedCollection in mMetadataCollection)
                {
                    return cachedCollection;
                }
                doGetMetadata();
                foreach (var cachedCollection in mMetadataCollection)
                {
                    return cachedCollection;
                }
                return new WriterMetadataCollection();
            }

            /// <summary>
            /// Never throws and never returns null: on lock contention it returns an empty
            /// collection. While a load is running it waits 0 ms and never fetches; otherwise it
            /// waits up to 250 ms and may fetch synchronously, holding the lock for up to the
            /// gather timeout.
            /// </summary>
            public static WriterMetadataCollection MetadataCollection
            {
                get
                {
                    if (IsMetadataCacheInProgress)
                    {
                        return TryGetWhileLoading(new WriterMetadataCollection(), () =>
                        {
                            foreach (var cachedCollection in mMetadataCollection)
                            {
                                return cachedCollection;
                            }
                            return new WriterMetadataCollection();
                        });
                    }
                    else
                    {
                        return TryGetWhileLoading(new WriterMetadataCollection(), GetMetadataCollection, ContentionRetryTimeoutMilliseconds);
                    }
                }
            }


            /// <summary>
            /// Returns true only when metadata was gathered and stored. Creating the backup
            /// instance also runs the provider query, so each call builds two VSS objects.
            /// </summary>
            private static bool doGetMetadata()
            {
                try
                {
                    using (IVssBackup backup = CreateForBackup())
                    {
                        // The collection is stored as Just, replacing any earlier value.
                        mMetadataCollection = backup.GetWriterMetadata();
                        return true;
                    }
                }
                catch (Exception e)
                {
                    e.LogError("");
                    // Error code named VSS_E_UNEXPECTED_WRITER_ERROR, built through
                    // SystemErrorCodes.HResultFromWin32 for comparison with the SnapshotException
                    // code.
                    var VSS_E_UNEXPECTED_WRITER_ERROR = SystemErrorCodes.HResultFromWin32(258);
                    if (e is SnapshotException && ((SnapshotException)e).ErrorCode == VSS_E_UNEXPECTED_WRITER_ERROR)
                    {
                        // For that error an empty collection is cached, so later accesses stop
                        // retrying until ResetMetadata; any other error leaves the cache at
                        // Nothing so the next access retries.
                        mMetadataCollection = new WriterMetadataCollection();
                    }
                    return false;
                }
            }


            /// <summary>
            /// Runs lockedBody under metadataLock or returns fallback if the lock is not obtained
            /// within the timeout; 0 means no waiting at all.
            /// </summary>
            private static T TryGetWhileLoading<T>(T fallback, Func<T> lockedBody, int timeoutMilliseconds = 0)
            {
                bool isLocked = false;

                try
                {
                    // The ref-bool overload sets isLocked only once the lock is actually held, so
                    // the finally block releases it exactly when it was acquired, even if an
                    // exception interrupts.
                    Monitor.TryEnter(metadataLock, timeoutMilliseconds, ref isLocked);
                    if (!isLocked)
                    {
                        return fallback;
                    }

                    return lockedBody();
                }
                finally
                {
                    if (isLocked)
                        Monitor.Exit(metadataLock);
                }
            }

            /// <summary>
            /// Any failure, including a contended or empty cache, reports the writer as absent.
            /// </summary>
            public static bool HasWriter(Guid writerGuid)
            {
                try
                {
                    return MetadataCollection.ContainsKey(writerGuid);
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// MetadataCollection is read twice, and each read takes the lock separately; the catch
            /// turns a failure in either read into the empty array.
            /// </summary>
            public static IEnumerable<WriterMetadata> GetWriters(Guid writerGuid)
            {
                try
                {
                    if (MetadataCollection.ContainsKey(writerGuid))
                    {
                        // Returns every instance stored under this writer id, so a writer with
                        // several instances yields several entries.
                        return MetadataCollection[writerGuid].Values;
                    }
                }
                catch
                {
                    // silently eat cache failure so its not shown on normal queries
                    // IF the entire cache is missing we can't show any info obviously
                }
                return new WriterMetadata[0];
            }

            public static bool HasSqlWriter
            {
                get
                {
                    return HasWriter(WriterGuids.SQL);
                }
            }

            public static bool HasExchangeWriter
            {
                get
                {
                    return HasWriter(WriterGuids.Exchange);
                }
            }

            public static IEnumerable<WriterMetadata> GetExchangeWriters()
            {
                return GetWriters(WriterGuids.Exchange);
            }

            public static bool HasHyperVWriter
            {
                get
                {
                    return HasWriter(WriterGuids.HyperV);
                }
            }

            public static IEnumerable<WriterMetadata> GetHyperVWriters()
            {
                return GetWriters(WriterGuids.HyperV);
            }

            /// <summary>
            /// True when the cache holds at least one match for the component; lookup failures
            /// count as not found.
            /// </summary>
            public static bool HasComponent(IComponent component)
            {
                try
                {
                    var mc = MetadataCollection.LookupComponent(component);
                    return mc.Count > 0;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// A nonzero DWORD under the Exchange information store parameters means disabled; a
            /// missing key or read error counts as enabled.
            /// </summary>
            private static bool regIsExchangeWriterDisabled
            {
                get
                {
                    try
                    {
                        return RegistryKeyEx.GetIntValue(Microsoft.Win32.RegistryHive.LocalMachine,
                                                                exchangeWriterDisabledKey,
                                                                exchangeWriterDisabledValueName) != 0;
                    }
                    catch { return false; }
                }
            }

            /// <summary>
            /// Reports false regardless of the registry value.
            /// </summary>
            public static bool IsExchangeWriterDisabled
            {
                get { return false; }
            }

            /// <summary>
            /// Writes 0 to the disable value; the restart flag is set only if the write succeeded,
            /// and all errors are swallowed.
            /// </summary>
            public static void EnableExchangeWriter()
            {
                try {
                    RegistryKeyEx.SetIntValue(Microsoft.Win32.RegistryHive.LocalMachine,
                                                        exchangeWriterDisabledKey,
                                                        exchangeWriterDisabledValueName,
                                                        0);
                    exchangeInformationStoreRequiresRestart = true;
                } catch {}
            }

            public static bool ExchangeInformationStoreRequiresRestart
            {
                get { return exchangeInformationStoreRequiresRestart; }
            }

            /// <summary>
            /// Stop then start, each with a 60-second timeout. The cache is reset so the writer
            /// list is reread, and the restart flag clears only when all of that succeeds.
            /// </summary>
            public static void RestartExchangeInformationStore()
            {
                try
                {
                    ServiceEx.ServiceStop(MSExchangeIS, (int)serviceTimeout.TotalSeconds);
                    ServiceEx.ServiceStart(MSExchangeIS, (int)serviceTimeout.TotalSeconds);
                    ResetMetadata();
                    exchangeInformationStoreRequiresRestart = false;
                }
                catch { }
            }

            /// <summary>
            /// True only when the SQL writer is absent from the cache and its service is installed
            /// and not disabled. Because HasSqlWriter sees an empty fallback under lock contention,
            /// a busy cache can also produce true.
            /// </summary>
            public static bool NeedToStartSqlWriter
            {
                get
                {
                    try
                    {
                        return !HasSqlWriter && ServiceEx.IsServiceInstalledAndNotDisabled(SQLWriter);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// If starting the service throws, the cache is left as it was and the error is
            /// dropped.
            /// </summary>
            public static void StartSqlWriter()
            {
                try
                {
                    ServiceEx.ServiceStart(SQLWriter, (int)serviceTimeout.TotalSeconds);
                    ResetMetadata();
                }
                catch { }
            }

            /// <summary>
            /// Lazy iterator: nothing is read or traversed until the caller enumerates it. It
            /// expands the selections against the cached metadata and walks every root filesystem,
            /// yielding only files the always-copy filter accepts. Paths are passed through
            /// unchanged by the identity mapping.
            /// </summary>
            public static IEnumerable<Path> GetFilesToAlwaysBackup(IVssSelections selections)
            {
                var selexp = MetadataCollection.ExpandSelections(selections);
                IVssFileAlwaysCopyManager fm = new VssFileManager(Maybe<IVssExpandedSelections>.Just(selexp), MetadataCollection, p => p, VssFileManager.Mode.Backup);

                var traverser = new RootFilesystemTraverser(false, false, false, Maybe<IDriveInfoProvider>.Nothing);
                foreach (var t in traverser)
                {
                    var walker = new FilterTraverser(fm.AlwaysCopyFilter, t);
                    foreach (var p in walker.GetAllFiles())
                    {
                        yield return p;
                    }
                }
            }

            /// <summary>
            /// Gathers metadata from a fresh backup instance rather than the cache. It fills
            /// selectedVolumes while expanding selections and collects writer metadata XML for
            /// participating writers. The backup is disposed before return, so the returned manager
            /// works only from the collected data.
            /// </summary>
            public static IVssFileManager GetVssFileManagerForDiagnostics(IVssSelections selections,
                        out List<string> selectedVolumes, out IDictionary<Guid, string> writerMetadataXml)
            {
                using (var backup = CreateForBackup())
                {
                    selectedVolumes = new List<string>();
                    var metadataCollection = backup.GetWriterMetadata();
                    var selexp = metadataCollection.ExpandSelections(selections, Maybe<ICollection<string>>.Just(selectedVolumes));

                    writerMetadataXml = new Dictionary<Guid, string>();
                    var writers = new List<WriterMetadata>(metadataCollection.Writers);
                    foreach(var pair in backup.GetWriterMetadataXML())
                    {
                        // Only the first writer whose instance id matches is considered: both
                        // branches break, so each XML document is mapped to at most one writer id.
                        foreach (var id in writers.Where(writer => writer.InstanceId == pair.Key)
                            .Select(writer => writer.WriterId))
                        {
                            if (!selexp.IsWriterParticipating(id))
                                break;

                            // Add throws ArgumentException if two participating instances share
                            // the same writer id.
                            writerMetadataXml.Add(id, pair.Value);
                            break;
                        }
                    }

                    return new VssFileManager(Maybe<IVssExpandedSelections>.Just(selexp), metadataCollection, p => p, VssFileManager.Mode.Backup);
                }
            }

            /// <summary>
            /// Same locking as MetadataCollection: an empty dictionary on contention, never null.
            /// </summary>
            public static IReadOnlyDictionary<Path, Path> CriticalVolumes
            {
                get
                {
                    // During a load the volumes are computed only from already cached metadata, so
                    // no VSS fetch is started from here.
                    if (IsMetadataCacheInProgress)
                    {
                        return TryGetWhileLoading(new Dictionary<Path, Path>(), () =>
                        {
                            foreach (var cachedVolumes in mCriticalVolumes)
                            {
                                return cachedVolumes;
                            }

                            // The loop only checks that metadata is cached; doGetCriticalVolumes
                            // then reads that same cached collection.
                            foreach (var cachedCollection in mMetadataCollection)
                            {
                                return doGetCriticalVolumes();
                            }

                            return new Dictionary<Path, Path>();
                        });
                    }
                    else
                    {
                        return TryGetWhileLoading(new Dictionary<Path, Path>(), () =>
                        {
                            foreach (var cachedVolumes in mCriticalVolumes)
                            {
                                return cachedVolumes;
                            }
                            
                            // Outside a load this may trigger a full synchronous metadata fetch
                            // through GetMetadataCollection.
                            return doGetCriticalVolumes();
                        }, ContentionRetryTimeoutMilliseconds);
                    }
                }
            }

            /// <summary>
            /// Must run under metadataLock. Null or empty results are returned without caching, so
            /// they are recomputed on the next access; any exception is logged and yields an empty
            /// dictionary.
            /// </summary>
            private static IReadOnlyDictionary<Path, Path> doGetCriticalVolumes()
            {
                try
                {
                    var metaColl = GetMetadataCollection();
                    IReadOnlyDictionary<Path, Path> criticalVolumes = null;
                    if (metaColl != null && metaColl.Count > 0)
                    {
                        criticalVolumes = metaColl.GetCriticalVolumes();
                    }
                    if (criticalVolumes == null)
                        return new Dictionary<Path, Path>();
                    if (criticalVolumes.Count == 0)
                        return criticalVolumes;

                    // Cached until ResetMetadata clears it.
                    mCriticalVolumes = Maybe<IReadOnlyDictionary<Path, Path>>.Just(criticalVolumes);
                    return criticalVolumes;
                }
                catch (Exception ex)
                {
                    ex.LogError("");
                    return new Dictionary<Path, Path>();
                }
            }

            /// <summary>
            /// Writer ids are public static fields rather than readonly, so other code can reassign
            /// them.
            /// </summary>
            public static class WriterGuids
            {
                public static Guid Exchange = new Guid("76fe1ac4-15f7-4bcd-987e-8e1acb462fb7");
                public static Guid HyperV = new Guid("66841cd4-6ded-4f4b-8f17-fd23f8ddc3de");
                public static Guid SQL = new Guid("a65faa63-5ea8-4ebc-9dbd-a0c4db26912a");
                public static Guid SharePoint = new Guid("c2f52614-5e53-4858-a589-38eeb25c6184");
                /// <summary>
                /// Same value as ClusterSharedVolumeVSSWriter, so both compare equal and
                /// GetWriterDescription names either of them "2012 CSV".
                /// </summary>
                public static Guid WS2012CSV = new Guid("1072ae1c-e5a7-4ea1-9e4a-6f7964656570"); // keep as alias for legacy code

                // - - - from https://msdn.microsoft.com/en-us/library/windows/desktop/aa384627(v=vs.85).aspx
                public static Guid MSMQ = new Guid("7e47b561-971a-46e6-96b9-696eeaa53b2a");
                public static Guid ShadowCopyOptimizationWriter = new Guid("4dc3bdd4-ab48-4d07-adb0-3bee2926fd7f");
                public static Guid ClusterSharedVolumeVSSWriter = new Guid("1072ae1c-e5a7-4ea1-9e4a-6f7964656570");
                public static Guid MSMQWriter = new Guid("7e47b561-971a-46e6-96b9-696eeaa53b2a");
                public static Guid ASR = new Guid("be000cbe-11fe-4426-9c58-531aa6355fc4");
                public static Guid Registry = new Guid("afbab4a2-367d-4d15-a586-71dbb18f8485");
                public static Guid MSSearch = new Guid("cd3f2362-8bef-46c7-9181-d62844cdc0b2");
                public static Guid WMI = new Guid("a6ad56c2-b509-4e6c-bb19-49d8f43532f0");
                public static Guid BITS = new Guid("4969d978-be47-48b0-b100-f328f07ac1e0");
                public static Guid ComPlusRegDB = new Guid("542da469-d3e1-473c-9f4f-7847f01fc64f");
                public static Guid FRS = new Guid("d76f5a28-3092-4589-ba48-2958fb88ce29");
                public static Guid NTDS = new Guid("b2014c9e-8711-4c5c-a5a9-3cf384484757");
                public static Guid BootableState = new Guid("f2436e37-09f5-41af-9b2a-4ca2435dbfd5");
                public static Guid MSDE = new Guid("f8544ac1-0611-4fa5-b04b-f7ee00b03277");
                // - - -

                private static Guid[] alwaysBackupGuids = { Exchange }; // keep as reference to static member. Static member maybe populated
                /// <summary>
                /// Static initializers run in textual order, so Exchange is already set when the
                /// array is built; moving the array above Exchange would capture Guid.Empty.
                /// </summary>
                public static IEnumerable<Guid> AlwaysBackupGuids { get { return alwaysBackupGuids; } }

                /// <summary>
                /// Uses the first cached instance name, or the GUID string when the writer is not
                /// in the cache or the cache is unavailable.
                /// </summary>
                private static string LookupWriterDescription(Guid writerId)
                {
                    foreach (var w in GetWriters(writerId))
                    { return w.WriterName; }
                    return writerId.ToString();
                }

                /// <summary>
                /// Five fixed names take priority; the Lazy is only evaluated for other ids, so
                /// callers pay for a lookup only when it is needed.
                /// </summary>
                public static string GetWriterDescription(Guid writerId, Lazy<string> defaultDescr)
                {
                    if (writerId == Exchange)    { return "Exchange"; }
                    if (writerId == HyperV)      { return "Hyper-V"; }
                    if (writerId == SQL)         { return "SQL Server"; }
                    if (writerId == SharePoint)  { return "SharePoint"; }
                    if (writerId == WS2012CSV)   { return "2012 CSV"; }

                    return defaultDescr.Value;
                }
                public static string GetWriterDescription(Guid writerId)
                {
                    // The default path looks the name up in the metadata cache, which may wait for
                    // its lock.
                    return GetWriterDescription(writerId, new Lazy<string>(() => LookupWriterDescription(writerId)));
                }
            }
        }

        // this just allows us to access these static classes from elsewhere in the code
        // they are more stand-alone than the ones here which are very specifically tailored for backup/restore logic
        public static class SnapshotMgmt
        {
            /// <summary>
            /// Same OS gate and non-inlined construction as the backup factory, so the wrapper type
            /// is resolved only after the check passes.
            /// </summary>
            public static IVssSnapshotMgmt Create()
            {
                if (isPreWindows8())
                    throw new NotSupportedException("Older versions of Windows are not supported.");

                return createSnapshotMgmtLatest();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static IVssSnapshotMgmt createSnapshotMgmtLatest()
            {
                // NOTE: This method prevent the backup from loading .NET 4.5 dependent code during a restore or during execution on an OS prior to Server 2012
                return new WelmeVio.VSSWrapper.SnapshotMgmt();
            }

            /// <summary>
            /// Query methods return empty sequences and add/resize do nothing, while deletion and
            /// protection-level calls throw NotSupportedException.
            /// </summary>
            private class DummySnapshotMgmt : IVssSnapshotMgmt
            {
                public void AddDiffArea(string volumeName, string diffAreaVolumeName, long maximumDiffSpace) { }
                public void ChangeDiffAreaMaximumSize(string volumeName, string diffAreaVolumeName, long maximumDiffSpace) { }
                public System.Collections.Generic.IEnumerable<IVssDiffVolumeProperties> QueryVolumesSupportedForDiffAreas(string originalVolumeName) { yield break; }
                public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasForSnapshot(Guid snapshotId) { yield break; }
                public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasForVolume(string volume) { yield break; }
                public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasOnVolume(string volume) { yield break; }
                public void DeleteUnusedDiffAreas(string diffAreaVolumeName) { throw new NotSupportedException(); }
                public IVssVolumeProtectionInfo GetVolumeProtectLevel(string volumeName) { throw new NotSupportedException(); }
                public void SetVolumeProtectLevel(string volumeName, VSS_PROTECTION_LEVEL protectionLevel) { throw new NotSupportedException(); }
                public void ClearVolumeProtectlevel(string volumeName) { throw new NotSupportedException(); }
                public void Dispose() { }
            }
        }

        private static class Restore
        {
            /// <summary>
            /// A real restore query is built only when both the backup document and at least one
            /// writer metadata document are present; otherwise a no-op restore is returned.
            /// </summary>
            public static IVssRestoreQuery Create(IVssMetadataProvider vssMetadataProvider)
            {
                string backupDocument = vssMetadataProvider.BackupDocumentXml;
                IEnumerable<string> writerMetadata = vssMetadataProvider.WriterMetadataXml;
                if (!String.IsNullOrEmpty(backupDocument) && !writerMetadata.IsEmpty())
                {
                    return create(backupDocument, writerMetadata, null);
                }
                else
                {
                    return new DummyRestore();
                }
            }
            /// <summary>
            /// With Nothing for selections a no-op restore is returned even if the documents exist;
            /// the loop body runs at most once.
            /// </summary>
            public static IVssRestore Create(IVssMetadataProvider vssMetadataProvider, Maybe<IVssSelections> mSelections)
            {
                foreach (IVssSelections selections in mSelections)
                {
                    string backupDocument = vssMetadataProvider.BackupDocumentXml;
                    IEnumerable<string> writerMetadata = vssMetadataProvider.WriterMetadataXml;
                    if (!String.IsNullOrEmpty(backupDocument) && !writerMetadata.IsEmpty())
                    {
                        return create(backupDocument, writerMetadata, selections);
                    }
                }
                return new DummyRestore();
            }

            /// <summary>
            /// Builds a restore object from the saved documents without checking them first; any
            /// failure, including empty documents, yields an empty collection.
            /// </summary>
            public static WriterMetadataCollection GetMetadata(IVssMetadataProvider vssMetadataProvider, GetMetadataOptions options)
            {
                try
                {
                    var backupDocument = vssMetadataProvider.BackupDocumentXml;
                    var writerMetadata = vssMetadataProvider.WriterMetadataXml;
                    using (var restore = create(backupDocument, writerMetadata, null))
                    {
                        var metadataCollection = restore.GetWriterMetadata();
                        if (options.IncludeOnlyBackedUpComponents)
                        {
                            // Keeps only writers and components recorded as backed up, and with
                            // the second option only those recorded as successful.
                            metadataCollection = metadataCollection.Filter(restore.BackedUpComponents, options.IncludeOnlySuccessfulComponents);
                        }

                        // Exclusion runs after filtering, so an excluded writer is removed
                        // whatever the filter kept.
                        foreach (var writerId in options.WritersToExclude)
                            metadataCollection.Remove(writerId);

                        return metadataCollection;
                    }
                }
                catch
                {
                    return new WriterMetadataCollection(); // better to have no metadata collection than throw
                }
            }

            /// <summary>
            /// Central OS gate for every real restore object.
            /// </summary>
            private static IVssRestore create(string backupComponentsDocument, IEnumerable<string> writerMetadataDocuments, IVssSelections selections)
            {
                if (isPreWindows8())
                    throw new NotSupportedException("Older versions of Windows are not supported.");

                return createLatest(backupComponentsDocument, writerMetadataDocuments, selections);
            }

            /// <summary>
            /// Non-inlined so BackupComponentsRestore is resolved only after the OS check in
            /// create.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static IVssRestore createLatest(string backupComponentsDocument, IEnumerable<string> writerMetadataDocuments, IVssSelections selections)
            {
                // NOTE: This method prevent the backup from loading .NET 4.5 dependent code during a restore or during execution on an OS prior to Server 2012
                return new BackupComponentsRestore(backupComponentsDocument, writerMetadataDocuments, selections, _vssGatherWriterMetadataTimeoutMs.Value, _vssOperationTimeoutMs.Value);
            }

            private class DummyRestore : IVssRestore, IVssRestoreQuery
            {
                public void SetSelections(IVssSelections selection) { }
                public void AddNewTarget(IComponentWithType component, IFileDesc fileDesc, string alternatePath) { }

                public bool IsVssRestore { get { return false; } }
                public void PreRestore() { }
                public void SetFileRestoreStatus(IComponentInstance component, VssSuccessStatus success) { }
                public void PostRestore() { }
                public event WriterFailureHandler OnWriterFailure;
                public event WriterComponentFailureHandler OnWriterComponentFailure;

                public WriterMetadataCollection GetWriterMetadata()
                {
                    return new WriterMetadataCollection();
                }

                public IEnumerable<Guid> QuerySnapshots() { yield break; }
                public void DeleteSnapshot(Guid snapshotId) { }

                public void Dispose() { }

                /// <summary>
                /// Returns an empty string instead of a path, since nothing is exposed.
                /// </summary>
                public string ExposeSnapshot(Guid snapshotid, ExposureType exposureType, string path) { return ""; }

                public IEnumerable<IBackedUpComponent> BackedUpComponents { get { yield break; } }
            }
        }
    }
}
