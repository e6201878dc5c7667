/*
 * Holds the per-destination operations that backup code runs against a BackupDestination: mount
 * and unmount, media usage reporting, destination checks, replication, eject and cleanup. Each
 * optional operation comes as a virtual method that throws, paired with a Supports flag that is
 * false here, so a subclass overrides both and callers test the flag first. Mount and Unmount
 * share one lock and a reference count kept on the destination, so the real DoUnmount runs only
 * after the last user lets go. The protected Helper_ methods fill MediaUsageSection and
 * DestinationCheckSection reports from the file system, using an optional encrypted container path
 * and an optional disk usage cache manager that are set from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Security;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;
using WelmeVio.FileCatalogue;
using System.IO;

using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Traverser;
using WelmeVio.Settings;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Ransomware.Common;
using Path = WelmeVio.Traverser.Path;
using FileInfo = System.IO.FileInfo;


namespace WelmeVio.BA.BackupDestinations
{
    [Serializable()]
    public class DestinationActions : ConditionLoggingBase, ILoggable, ILogCategory 
    {
        [LocalizedSetting]
        protected static string lsCheckingDestination = "Checking backup destination...";
        [LocalizedSetting]
        protected static string lsCompleted = "Completed.";

        /// <summary>
        /// Set once by the constructor; it is null when a null destination was passed, because the
        /// constructor logs the error but does not throw.
        /// </summary>
        protected BackupDestination _destination;
        public BackupDestination Destination
        {
            get { return _destination; }
        }

        /// <summary>
        /// Handler called by FireReplicateProgress; null means progress is not reported.
        /// </summary>
        private ReplicateProgressHandler replicateProgress = null;

        private bool isMounted = false;

        /// <summary>
        /// MaxValue, like zero, makes the media usage scan wait with no time limit.
        /// </summary>
        private TimeSpan mediaUsageTimeout = TimeSpan.MaxValue;

        /// <summary>
        /// Holds a value only after the DiskUsageCacheManager setter has run.
        /// </summary>
        private Maybe<DiskUsage.IDiskUsageCacheManager> mDiskUsageCacheManager = Maybe<DiskUsage.IDiskUsageCacheManager>.Nothing;

        /// <summary>
        /// Iterating the Maybe yields its value at most once, so a set manager is returned;
        /// otherwise a new DirectoryMediaUsageCacheManager is created on every call.
        /// </summary>
        private DiskUsage.IDiskUsageCacheManager getDiskUsageCacheManager()
        {
            foreach (var dum in mDiskUsageCacheManager)
                return dum;
            return new DirectoryMediaUsageCacheManager();
        }

        /// <summary>
        /// Shared by Mount and Unmount so the reference count and the real mount state change
        /// together.
        /// </summary>
        private object mountSync = new object();

        /// <summary>
        /// Provides a way to prevent the advanced check being used for this backup destination.
        /// </summary>
        protected bool useBasicDestinationRefCounting = true;

        static DestinationActions()
        {
            LocalizedSettings.Load(typeof(DestinationActions));
        }

        /// <summary>
        /// A null destination is logged as critical but still stored, so later members that use
        /// Destination will fail.
        /// </summary>
        public DestinationActions(BackupDestination destination)
        {
            if (destination == null)
                LogError(ErrorLevel.Critical, "DACT01", "destination == null in 'DestinationActions.ctor(BackupDestination)'", Environment.StackTrace);

            _destination = destination;
        }

        public virtual bool Prepare(GenericMedium medium)
        {
            throw new Exception("This backup destination does not support the Prepare method.");
        }

        public virtual bool SupportsPrepare
        {
            get { return false; }
        }

        /// <summary>
        /// Defaults to SupportsPrepare; override it when a destination can be prepared, but not
        /// while a job is being created.
        /// </summary>
        public virtual bool SupportsPrepareWhenCreatingJob
        {
            get { return SupportsPrepare; }
        }

        public virtual bool PortableMediumReadyCheck(GenericMedium medium, out bool destinationExists, out bool isMediumInserted, out bool isMediumPrepared, out bool isMediumCorrect, out MediumId insertedMediumId, out string insertedMediumLabel)
        {
            throw new Exception("This backup destination does not support the PortableMediumReadyCheck method.");
        }

        public virtual bool SupportsPortableMediumReadyCheck
        {
            get { return false; }
        }

        public virtual DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
        {
            throw new Exception("This backup destination does not support the DestinationCheck method.");
        }

        public virtual bool SupportsDestinationCheck
        {
            get { return false; }
        }

        public virtual MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine)
        {
            throw new Exception("This backup destination does not support the MediaUsage method.");
        }

        public virtual MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, string actualDestination_IfAlteredByScheme)
        {
            throw new Exception("This backup destination does not support the MediaUsage method.");
        }

        public virtual MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, WelmeVio.BA.BackupEngines.BackupEngine engine)
        {
            throw new Exception("This backup destination does not support the MediaUsage method.");
        }

        /// <summary>
        /// Wraps the one section from MediaUsage in an array; a subclass can override this to
        /// report several sections for one medium.
        /// </summary>
        public virtual IEnumerable<MediaUsageSection> ReportMediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine)
        {
            return new MediaUsageSection[] { MediaUsage(medium, bytesReportedByEngine) };
        }

        public virtual IEnumerable<MediaUsageSection> ReportMediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, WelmeVio.BA.BackupEngines.BackupEngine engine)
        {
            return new MediaUsageSection[] { MediaUsage(medium, bytesReportedByEngine, engine) };
        }

        public virtual IEnumerable<MediaUsageSection> ReportMediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, string actualDestination_IfAlteredByScheme)
        {
            return new MediaUsageSection[] { MediaUsage(medium, bytesReportedByEngine, actualDestination_IfAlteredByScheme) };
        }

        public virtual bool SupportsMediaUsage
        {
            get { return false; }
        }

        /// <summary>
        /// This method specifies the timeout to use when looking for catalogue and MediaUsage information. The timeout represents a maximum limit for all catalogues and MediaUsage. 
        /// </summary>
        public virtual TimeSpan MediaUsageTimeout
        {
            get { return mediaUsageTimeout; }
            set { mediaUsageTimeout = value; }
        }

        /// <summary>
        /// Write-only; the value is read back only through getDiskUsageCacheManager.
        /// </summary>
        public virtual DiskUsage.IDiskUsageCacheManager DiskUsageCacheManager
        {
            set { mDiskUsageCacheManager = Maybe<DiskUsage.IDiskUsageCacheManager>.Just(value); }
        }

        public virtual bool Eject(GenericMedium medium)
        {
            throw new Exception("This backup destination does not support the Eject method.");
        }

        public virtual bool SupportsEject
        {
            get { return false; }
        }

        public virtual bool SupportsCleanup
        {
            get { return false; }
        }

        public virtual void CleanupDestination()
        {
            throw new Exception("This backup destination does not support the Cleanup method.");
        }

        public virtual ReplicateProgressHandler ReplicateProgress
        {
            get { return replicateProgress; }
            set { replicateProgress = value; }
        }

        public virtual ReplicationSection ReplicateFile(String sourceFilename, GenericMedium medium, BackupMode mode)
        {
            throw new Exception("This backup destination does not support the ReplicateFile method.");
        }

        public virtual bool SupportsReplicateFile
        {
            get { return false; }
        }

        /// <summary>
        /// Safe to call when no handler is set.
        /// </summary>
        protected void FireReplicateProgress(long progress, long total)
        {
            if (replicateProgress != null)
                replicateProgress(progress, total);
        }

        public bool IsMounted
        {
            get { return isMounted; }
            protected set { isMounted = value; }
        }

        public MountResult Mount()
        {
            return Mount(true);
        }

        /// <summary>
        /// Passes a null report section, which the Maybe conversion is expected to treat as no
        /// report.
        /// </summary>
        public MountResult Mount(bool writeRequired)
        {
            MountOptions options = new MountOptions() { WriteRequired = writeRequired, Report = (BackupReportSection)null };
            return Mount(options);
        }

        public MountResult Mount(Maybe<BackupReportSection> report)
        {
            MountOptions options = new MountOptions() { WriteRequired = true, Report = report };
            return Mount(options);
        }
        
        /// <summary>
        /// DoMount runs under mountSync; only a successful mount increments the destination's
        /// reference count, so a failed mount needs no matching Unmount.
        /// </summary>
        public MountResult Mount(MountOptions options)
        {
            lock (mountSync)
            {
                MountResult result = DoMount(options);

                if (result.Success && useBasicDestinationRefCounting)
                {
                    // If this call was a successful mount, increment the reference count - just so we know
                    int newCount;
                    Destination.IncrementRefCount(out newCount);
                }

                return result;
            }
        }

        /// <summary>
        /// Under mountSync, DoUnmount runs only when the count works out to zero, else success is
        /// returned with the medium left mounted. Example: two mounts give a count of 2; the first
        /// Unmount drops it to 1 and just reports success, and the second drops it to 0. If the
        /// count then reads 0 but GetRefCountTotal is still above 0, the medium stays mounted. A
        /// failed decrement, or basic ref counting turned off, leaves refCount at 0, so DoUnmount
        /// always runs.
        /// </summary>
        public UnmountResult Unmount(UnmountOptions options)
        {
            lock (mountSync)
            {
                int refCount = 0;

                if (useBasicDestinationRefCounting)
                {
                    // Decrement the reference count, we're unmounting the destination
                    if (Destination.DecrementRefCount(out refCount))
                    {
                        if (refCount == 0)
                        {
                            refCount = Destination.GetRefCountTotal();
                        }
                    }
                    else
                    {
                        refCount = 0;
                    }
                }

                // If the reference count is 0 then unmount, otherwise return success
                if (refCount == 0)
                {
                    return DoUnmount(options);
                }
                else
                {
                    // Pretend it worked
                    return UnmountResult.SuccessfulResult;
                }
            }
        }

        public UnmountResult Unmount()
        {
            // The parameterless overload always asks for deauthentication.
            UnmountOptions options = new UnmountOptions() { RequiresDeauthentication = true };
            return Unmount(options);
        }

        /// <summary>
        /// The default mount only checks that a destination with a path has a directory that
        /// exists; any other kind of destination always mounts.
        /// </summary>
        protected virtual MountResult DoMount(MountOptions options)
        {
            // Check to see if the directory is accessible?
            if (_destination is IBackupDestinationWithDestinationPath)
            {
                if (!Directory.Exists((_destination as IBackupDestinationWithDestinationPath).DestinationPath))
                {
                    string message =string.Format("Destination is not accessible: {0}", (_destination as IBackupDestinationWithDestinationPath).DestinationPath);
                    WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, string.Format("{0}.{1}", "DestinationActions", "DoMount"), "", message);
                    return MountResult.GetErroredResult(message);
                }
            }
            // Also reached when the destination does not expose a destination path.
            return MountResult.GetSuccessfulResult();
        }

        /// <summary>
        /// The default unmount has nothing to release.
        /// </summary>
        protected virtual UnmountResult DoUnmount(UnmountOptions options)
        {
            return UnmountResult.SuccessfulResult;
        }

        public virtual bool SupportsDestinationCapabilitiesTest
        {
            get { return true; }
        }

        public virtual bool SupportsReAuthentication
        {
            get { return false; }
        }

        public virtual bool ReAuthenticate(out string message)
        {
            message = "ReAuthenticate not supported";
            return false;
        }

        /// <summary>
        /// Empty until the internal setter runs; read only by the TrueCryptContainer property.
        /// </summary>
        private Maybe<DecoratedDestination> decoratedDestination = Maybe<DecoratedDestination>.Nothing;
        internal DecoratedDestination DecoratedDestination
        {
            set { decoratedDestination = Maybe<DecoratedDestination>.Just(value); }
        }


        /// <summary>
        /// Walks the chain of decorated destinations: the first TrueCryptContainer found is
        /// returned, otherwise the lookup moves on to that destination's own Actions; Nothing ends
        /// the walk.
        /// </summary>
        private Maybe<TrueCryptContainer> TrueCryptContainer
        {
            get
            {
                return decoratedDestination.Bind(dest => dest is TrueCryptContainer ? 
                                                            Maybe<TrueCryptContainer>.Just((TrueCryptContainer)dest)
                                                            :
                                                            dest.Actions.TrueCryptContainer);
            }
        }

        /// <summary>
        /// Adds one content row for each file directly in the directory whose name contains
        /// fileExtension, newest first. If a TrueCrypt container is in the chain, its
        /// DestinationPath is listed instead of the given directory.
        /// </summary>
        protected void Helper_AddMediaUsageContent(MediaUsageSection report, string directory, string fileExtension)
        {
            foreach (var dest in TrueCryptContainer)
                directory = dest.DestinationPath;
            // Get the list of files
            DirectoryInfo di = new DirectoryInfo(directory);
            List<FileInfo> fileInfoList;
            try
            {
                // A directory that cannot be listed leaves the report without content rows and
                // raises no error.
                fileInfoList = new List<FileInfo>(di.GetFiles());
            }
            catch (Exception ex)
            {
                // We don't want to stop the function, just eat any error and don't add any files
                return;
            }

            // Comparing b to a sorts by last write time, newest first.
            fileInfoList.Sort((a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));

            foreach (FileInfo file in fileInfoList)
            {
                // A substring test, so ".bak" also matches "x.bak.old".
                if (file.Name.Contains(fileExtension))
                {
                    try
                    {
                        UInt64 compressedSize = WelmeVio.IO.FileRoutines.GetCompressedFileSize(file.FullName);
                        report.AddContent(file.Name, (UInt64)file.Length, compressedSize);
                    }
                    catch (Exception ex)
                    { // We don't want to stop the function, just report that there was a problem
                        // The file is still listed, with its compressed size marked unknown.
                        report.AddContent(file.Name, (UInt64)file.Length, MediaUsageSection.UNKNOWN);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the total usage of &lt;directory&gt;\WindowsImageBackup\&lt;this machine's
        /// name&gt;, or 0 when that folder does not exist.
        /// </summary>
        public static UInt64 Helper_WinImage_GetBackupSizeOnMedium_ISCSI(string directory, string machineName)
        {
            Path path = Path.FromString(directory);
            path = path / (Path.Component)("WindowsImageBackup");
            path = path / (Path.Component)(Environment.MachineName);
            if (FilesystemTraverser.DirectoryExists(path))
            {
                var usage = DiskUsage.GetUsage(path);
                return usage.Total;
            }
            return 0;
        }

        /// <summary>
        /// Returns the total usage of the most specific folder that exists below
        /// directory\subDirectory. Example: "D:", "WindowsImageBackup", "PC1", "" measures
        /// "D:\WindowsImageBackup\PC1" when it exists, otherwise "D:\WindowsImageBackup". It
        /// returns 0 when directory\subDirectory itself is missing.
        /// </summary>
        public static UInt64 GetBackupSize(string directory, string machineName, string subDirectory, string subSubDirectory)
        {
            // Get the drive usage information
            if (!directory.EndsWith("\\")) directory += "\\";
            string destinationDirectory = System.IO.Path.Combine(directory, subDirectory);
            if (System.IO.Directory.Exists(destinationDirectory))
            {
                string machineDirectory = System.IO.Path.Combine(destinationDirectory, machineName);
                // An empty subSubDirectory stops at the machine folder.
                if (subSubDirectory != string.Empty)
                {
                    machineDirectory += "\\";
                    machineDirectory = System.IO.Path.Combine(machineDirectory, subSubDirectory);
                }
                if (System.IO.Directory.Exists(machineDirectory))
                    destinationDirectory = machineDirectory;

                var usage = DiskUsage.GetUsage(Path.FromString(destinationDirectory));
                return usage.Total;
            }
            return 0;
        }

        /// <summary>
        /// Measures the machine's WindowsImageBackup folder, or the whole WindowsImageBackup folder
        /// when the machine folder is missing.
        /// </summary>
        public static UInt64 Helper_WinImage_GetBackupSizeOnMedium(string directory, string machineName)
        {
            // Get the size of the last backup in the chain (hence why we are using GetBackupSize, as this data is already there!)
            return GetBackupSize(directory, machineName, "WindowsImageBackup", string.Empty);
        }

        protected void Helper_WinImage_AddMediaAlmostFullConditionIfRequired(WinImageMediaUsageSection report)
        {
            Helper_WinImage_AddMediaAlmostFullConditionIfRequired(report, _destination.MediaUsageWarningThreshold);
        }

        /// <summary>
        /// Example: 450 on a 500 capacity is 0.90, which is above a threshold of 85 (0.85), so a
        /// warning is added. An unknown or zero capacity adds no warning and avoids dividing by
        /// zero.
        /// </summary>
        public static void Helper_WinImage_AddMediaAlmostFullConditionIfRequired(WinImageMediaUsageSection report, uint mediaUsageWarningThreshold)
        {
            // Check if we will surpass the threshold usage
            if (report.IsCapacityKnown && report.Capacity != 0 && ((double)report.ThisBackupSizeOnMedium / (double)report.Capacity) > (double)mediaUsageWarningThreshold / 100.0)
            {
                report.AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.MEDIA_USAGE_ALMOST_FULL, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// A null array leaves the report unchanged.
        /// </summary>
        public static void Helper_AddMediaUsageContentForImaging(MediaUsageSection report, string[] versions)
        {
            if (versions == null) return;
            foreach (string version in versions)
                report.AddContent(version);
        }

        /// <summary>
        /// Sets capacity and used, then fills the content rows on a worker thread so the wait can
        /// be limited by MediaUsageTimeout. The report is written from that thread while this
        /// method blocks, so it must not be used elsewhere until this method returns.
        /// </summary>
        protected void Helper_AddMediaUsageContentForDirectory(BackupReporting.MediaUsageSection report, bool isMirrorMode, string directory, UInt64 capacity, UInt64 used)
        {
            
            foreach (var dest in TrueCryptContainer)
                directory = dest.DestinationPath; 

            report.Capacity = capacity;
            report.Used = used;

            // Calculate the disk usage, but do it asynchronously - just in case it takes too long!
            Thread calculateForMediaUsage = new Thread(
                () =>
                {
                    try
                    {
                        // The directory captured here is the container path whenever the lines
                        // above replaced it.
                        Traverser.Traverser mediaUsageTraverser = DiskUsage.GetMediaUsageTraverser(Path.FromString(directory));

                        IEnumerable<Traverser.Traverser> traversers;
                        // Mirror mode measures the whole directory as one entry; otherwise each
                        // traverser the root yields is measured on its own, giving one content row
                        // per entry.
                        if (isMirrorMode)
                            traversers = new Traverser.Traverser[] { mediaUsageTraverser };
                        else
                            traversers = mediaUsageTraverser;

                        var usage = DiskUsage.GetUsage(
                            traversers, getDiskUsageCacheManager()
                            );

                        foreach (var col in usage)
                        {
                            // Each row carries the entry's file name with its total and compressed
                            // sizes.
                            report.AddContent(col.Item1.FileName.Name, col.Item2.Total, col.Item2.Compressed);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Aborted on timeout; the caller reports the timeout
                    }
                    catch
                    {
                        // Failed to compile MediaUsage, so just report that
                            report.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.MEDIA_USAGE_CANNOT_COMPILE, string.Empty, string.Empty));
                    }
                }
                );

            calculateForMediaUsage.Start();
            // Zero and MaxValue both mean wait until the scan finishes.
            if (MediaUsageTimeout == new TimeSpan(0) || MediaUsageTimeout == TimeSpan.MaxValue)
            {
                calculateForMediaUsage.Join();
            }
            else if (!calculateForMediaUsage.Join(MediaUsageTimeout))
            {
                // It has timed out!
                calculateForMediaUsage.Abort();
                // Waits for the aborted thread to stop before the report gets the timeout
                // condition, so the two threads never write to it at once.
                calculateForMediaUsage.Join();

                report.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.MEDIA_USAGE_TIMEOUT, string.Empty, string.Empty));
            }

        }

        /// <summary>
        /// Reads the drive's total and used space for the directory, then fills the report through
        /// the overload above.
        /// </summary>
        protected void Helper_AddMediaUsageContentForDirectory(BackupReporting.MediaUsageSection report, bool isMirrorMode, string directory)
        {
            // Get the capacity of the drive
            UInt64 capacity = WelmeVio.IO.Drive.GetDiskTotalSpace(directory);

            // Get the used drive space
            UInt64 used = WelmeVio.IO.Drive.GetDiskUsedSpace(directory);

            Helper_AddMediaUsageContentForDirectory(report, isMirrorMode, directory, capacity, used);
        }

        /// <summary>
        /// Adds an almost-full warning when used/capacity is above MediaUsageWarningThreshold
        /// percent and the medium has no cache or an unmanaged cache. If usage is unknown, or is
        /// high but a managed cache exists, the newest file's length over capacity is used instead.
        /// An unknown capacity returns at once.
        /// </summary>
        protected void Helper_AddMediaUsageWarning(BackupReporting.MediaUsageSection report, GenericMedium medium, string directory, string fileExtension)
        {
            foreach (var dest in TrueCryptContainer)
                directory = dest.DestinationPath;

            bool addWarning = false;
            double usage = -1.0;

            if (!report.IsCapacityKnown)
                return;

            // usage stays -1 when the used size is unknown or the capacity is zero, which sends
            // the method into the fallback below.
            if (report.IsUsedSizeKnown && report.Capacity != 0)
                usage = (double)report.Used / (double)report.Capacity;

            if (usage > (double)_destination.MediaUsageWarningThreshold / 100.0)
            {
                // If the media doesn't have a cache, or ON DEMAND cache and the usage is above the threshold then add a warning
                if (!medium.HasCache || medium.Cache.Type == BackupCacheType.Unmanaged)
                {
                    addWarning = true;
                }
            }

            // && binds tighter than ||, so this reads: usage unknown, or usage above the threshold
            // with no warning decided yet.
            if (usage == -1.0 || usage > _destination.MediaUsageWarningThreshold / 100.0 && !addWarning)
            {
                // Turns out we don't have a cache, or the cache was deemed to be invalid
                // So instead let's work out media usage from the most recently accessed file in the directory
                DirectoryInfo di = new DirectoryInfo(directory);
                FileInfo[] files = di.GetFiles();
                FileInfo newest = null;
                foreach (FileInfo file in files)
                {
                    // The first file is always taken; after that, a file replaces it only if it
                    // was accessed more recently and its access time is not in the future.
                    if (newest == null || file.LastAccessTime > newest.LastAccessTime && file.LastAccessTime < DateTimeEx.Now)
                        newest = file;
                }

                if (newest != null && report.Capacity != 0)
                {
                    // Example: a 120 file on a 1000 capacity gives 0.12, which warns only when the
                    // threshold is below 12.
                    usage = (double)newest.Length / (double)report.Capacity;
                    if (usage > _destination.MediaUsageWarningThreshold / 100.0)
                        addWarning = true;
                }
            }

            if (addWarning)
            {
                report.AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.MEDIA_USAGE_ALMOST_FULL, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// Skipped unless checkMode includes Analyse; a failure to save the progress file is logged
        /// and not rethrown.
        /// </summary>
        protected void UpdateProgressForPAN(int progressPercentage, string progressMessage, DestinationCheckMode checkMode)
        {
            //Only update the Progress file for the PAN dialog if the PAN dialog should be shown:
            if ((DestinationCheckMode.Analyse & checkMode) == 0) 
                return;

            try
            {
                var destinationAnalyser = DestinationAnalyser.CreateFromSettings();
                destinationAnalyser.Progress.Progress = progressPercentage;
                destinationAnalyser.Progress.Message = progressMessage;
                destinationAnalyser.SaveToFile();
            }
            catch (Exception e)
            {
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, "DestinationActions", "DE1", "Error updating PAN progress.", e);
            }
        }

        /// <summary>
        /// Returns the same report, with a major warning added when the volume does not hold a
        /// server file system.
        /// </summary>
        protected DestinationCheckSection Helper_DestinationFileSystemCheck(String volumePath, DestinationCheckSection report)
        {
            if (WelmeVio.IO.Volume.IsServerFileSystemOnVolume(volumePath))
            {
                return report;
            }

            report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, WelmeVio.BA.BackupReporting.BackupConditionEnum.NOT_NTFS_OR_REFS_DESTINATION, volumePath, "DestinationActions"));

            return report;
        }

        #region ILoggable Members

        /// <summary>
        /// The object acts as its own log category.
        /// </summary>
        public ILogCategory LogCategory
        {
            get { return this; }
        }

        #endregion

        #region ILogCategory Members

        public string Category
        {
            get { return "Backup Destinations"; }
        }

        #endregion

        public delegate void ReplicateProgressHandler(long progress, long total);
    }
}
