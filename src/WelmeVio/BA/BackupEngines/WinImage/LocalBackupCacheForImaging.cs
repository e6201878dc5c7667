using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    /// <summary>
    /// Local backup cache for imaging backups - includes support
    /// for dealing with protecting the image history from deletion,
    /// etc.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.InstanceOnly)]
    public class LocalBackupCacheForImaging : LocalBackupCache
    {
        private IVssVolumeProtectionInfo      info;
        private string                         spmPath;
        private ulong                          criticalAllocNotUsed;
        private List<Guid>                     snapshotsAvailableToRemove;
        private double                         freeSpaceThresholdForDeletingOldBackups;
        private ulong                          capacity;
        private VssBackupCacheFileInfoProvider vssInfoProvider;
        /// <summary>
        /// VSS GetVolumeProtectLevel is slow when the appliance is offline, so
        /// we want to ensure we don't do this unless we really have to. When we've
        /// deleted an offlne snapshot this flag gets set, and then the next GetFreeSpace
        /// will prevent further deletes for a small amount of time.
        /// </summary>
        private bool                           preventDeletesUntilRetry;
        private DateTime?                      preventDeletesForSomeTime = null;

        [StaticSetting]
        private static ulong criticalFreeSpaceMB = 25000;

        private static bool debug;

        /// <summary>
        /// The source named in the conditions this cache reports.
        /// </summary>
        private ILogCategory LogCategory
        {
            get { return new FileBackupEngineLC(); }
        }

        static LocalBackupCacheForImaging()
        {
            debug = ConfigHelper.Default.IsDebug;

            StaticSettings.Load(typeof(LocalBackupCacheForImaging));
        }

        private static ulong CriticalFreeSpace
        {
            get { return criticalFreeSpaceMB * 1000 /* not 1024 */ * 1000; }
        }

        [NonSetting]
        private DateTime prevResultMessageTime = DateTime.MinValue;

        public LocalBackupCacheForImaging(BackupDestinations.BackupCache copy,
                                           Path targetPath, ulong criticalAllocNotUsed,
                                           double freeSpaceThresholdForDeletingOldBackups)
            : base(copy)
        {
            Directory = targetPath.LogicalPath;
            spmPath   = Directory.TrimEnd('\\') + "\\";
            this.criticalAllocNotUsed = criticalAllocNotUsed;
            this.freeSpaceThresholdForDeletingOldBackups = freeSpaceThresholdForDeletingOldBackups;
            vssInfoProvider           = new VssBackupCacheFileInfoProvider( targetPath );
            snapshotsAvailableToRemove = vssInfoProvider.Fetch ().ConvertAll<Guid>(
                    delegate( VSSBackupCacheFileInfo fi) { return new Guid( fi.Name ); });
            capacity                  = GetCapacity();
        }

        public LocalBackupCacheForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ulong Capacity { get { return capacity; } }

        protected override IList<CacheFileInfo> GetBackupFilesByDate()
        {
            // list any backups that are not in use by any other process
            return (from info in vssInfoProvider.Fetch()
                    where snapshotsAvailableToRemove.Contains( new Guid( info.Name ) )
                    orderby info.DateTime, info.Name
                    select (CacheFileInfo) info)
                    .ToList();
        }

        public bool DeleteOldestBackup(ulong usedDiffSpace)
        {
            ulong threshold;
            if (ShouldProtectHistory( usedDiffSpace, out threshold ))
            {
                if (debug)
                {
                    EventLog.AlternateLog( "LocalBackupCacheForImaging.DeleteOldestBackup",
                                           string.Format( "Not deleting oldest backup because vss used space {0} is less than the user-specified threshold {1}% or {2} bytes",
                                                usedDiffSpace, freeSpaceThresholdForDeletingOldBackups, threshold));
                }
                return false;
            }

            var filesByDate = GetBackupFilesByDate();
            if (0 == filesByDate.Count)
            {
                return false;
            }
            filesByDate[ 0 ].Delete();
            return true;
        }

        private bool ShouldProtectHistory( ulong vssUsed )
        {
            // use an overload, because vssUsed is an out parameter
            ulong dummy;
            return ShouldProtectHistory( vssUsed, out dummy );
        }

        private bool ShouldProtectHistory( ulong vssUsed, out ulong thresholdInBytes )
        {
            thresholdInBytes = (ulong)(capacity * freeSpaceThresholdForDeletingOldBackups / 100.0);
            if (vssUsed < thresholdInBytes)
            {
                return true;
            }
            return false;
        }

        protected override bool DeleteFile( CacheFileInfo fi )
        {
            bool deleted = base.DeleteFile( fi );

            VSSBackupCacheFileInfo vi = fi as VSSBackupCacheFileInfo;

            if (!(fi as VSSBackupCacheFileInfo).HasBackingFile)
            {
                preventDeletesForSomeTime = DateTimeEx.Now;
            }

            if (vi.UnconfirmedDelete)
            {
                preventDeletesUntilRetry = true;
            }
            return deleted;
        }

        protected override ulong GetFreeSpace()
        {
            CheckAndClearSPM( SPMTiming.DuringBackup, null );
            ulong f0 = base.GetFreeSpace();
            ulong ff = f0;

            ulong u, a, m;
            WinImageMediaUsageSection.GetVSSStorageSpace( Directory, capacity, out u, out a, out m );

            bool critical    = ShouldProtectHistory( u );

            ulong notUnallocated = a - m;
            if (notUnallocated < f0)
            {
                ff = notUnallocated;
            }

            ulong unused = m - u;

            bool criticalDiff = false;
            if (m < a)
            {
                ff += unused;
            }
            else
            {
                ff      += (a - u);
                criticalDiff = true;
            }

            if (preventDeletesForSomeTime.HasValue)
            {
                if (DateTimeEx.SafeSubtract( DateTimeEx.Now, preventDeletesForSomeTime.Value )
                        > TimeSpan.FromMinutes( 1 ))
                {
                    preventDeletesForSomeTime = null;
                }
            }

            if (debug)
            {
                string txt = string.Format( "VOL f/c={0}/{1}, VSS u/a/m={2}/{3}/{4}{10}{11}{12}{13}, ffh={5}, anu={6}, unused={7}, unalloc={8}, free={9}",
                    f0, capacity, u, m, a, ff,
                    unused,
                    SimpleByteSizeFormatter.FormatSize( (long) unused ),
                    SimpleByteSizeFormatter.FormatSize( (long) (a - m) ),
                    SimpleByteSizeFormatter.FormatSize( (long) f0 ),
                    (criticalDiff ? "(CRITICAL)" : ""),
                    (critical ? "(PROTECTED)" : ""),
                    (preventDeletesUntilRetry ? "(DELETES PREVENTED)" : ""),
                    (preventDeletesForSomeTime.HasValue ? "(DELETES DELAYED)" : "") );

                string spm = "";
                using (var snapshot = VssFactory.SnapshotMgmt.Create())
                {
                    IVssSnapshotMgmt3 snapshot3 = snapshot as IVssSnapshotMgmt3;
                    info = snapshot3.GetVolumeProtectLevel( spmPath );
                    spm = string.Format( "SPM {0}/{1}/{2}/{3}",
                               info.ProtectionLevel == VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME ? "enabled" : "disabled",
                               info.VolumeIsOfflineForProtection ? "OFFLINE" : "online",
                               info.ProtectionFault,
                               info.FailureStatus );
                }
                EventLog.AlternateLog( "LocalBackupCacheForImaging.GetFreeSpace", txt + ", " + spm );
            }
            if (critical || preventDeletesUntilRetry || preventDeletesForSomeTime.HasValue)
            {
                return (ulong) (SpaceLeftOnDisk + 1); // give a value so that we never delete backups
            }
            return ff;
        }

        public override long CriticalSpaceToLeave_DuringProcess
        {
            get
            {
                return (long) CriticalFreeSpace;
            }
        }

        #region SPM handling
        [NonSetting]
        private BackupCondition spmBoringCondition;
        [NonSetting]
        private SPMProblemLevel spmProblemLevel;
        [NonSetting]
        private string spmProblemMessage;
        [NonSetting]
        private string spmRetryProblemMessage;
        [NonSetting]
        private SnapshotException spmException;

        public void SetRetry()
        {
            spmProblemLevel       = SPMProblemLevel.Retry;
            spmRetryProblemMessage = spmProblemMessage;
            spmBoringCondition     = null;
            preventDeletesUntilRetry = false;
        }

        /// <summary>
        /// Determine if SPM has been cleared so that we can retry the process without displaying the error
        /// </summary>
        public bool ShouldRetry()
        {
            CheckAndClearSPM( SPMTiming.DuringBackup, null );
            if (SPMProblemLevel.None == spmProblemLevel)
            {
                EventLog.AlternateLog( "ShouldRetrySPM", "Won't retry because there was no problem" );
                return false;
            }
            if (SPMProblemLevel.Fixed != spmProblemLevel)
            {
                EventLog.AlternateLog( "ShouldRetrySPM", "Won't retry because problem wasn't fixed" );
                return false;
            }
            EventLog.AlternateLog( "ShouldRetrySPM", "Retrying because we have fixed up the spm issue" );
            return true;
        }

        public void SetupSPM( VSS_PROTECTION_LEVEL desiredSPMSetting, BackupReportSection report )
        {
            try
            {
                using (var snapshot = VssFactory.SnapshotMgmt.Create())
                {
                    IVssSnapshotMgmt3 snapshot3 = snapshot as IVssSnapshotMgmt3;
                    info = snapshot3.GetVolumeProtectLevel( spmPath );
                    LogSPMInfo( "LocalBackupCacheForImaging/SetupSPM" );

                    if (desiredSPMSetting != info.ProtectionLevel)
                    {
                        try
                        {
                            snapshot3.SetVolumeProtectLevel( spmPath, desiredSPMSetting );
                        }
                        catch { }
                        info = snapshot3.GetVolumeProtectLevel( spmPath );
                        if (info.ProtectionLevel == desiredSPMSetting)
                        {
                            EventLog.AlternateLog( "LocalBackupCacheForImaging/SetupSPM",
                                string.Format( "VSS_PROTECTION_LEVEL successfully changed to {0} for {1}",
                                    desiredSPMSetting, spmPath ) );
                        }
                        else
                        {
                            EventLog.AlternateLog( "LocalBackupCacheForImaging/SetupSPM",
                                string.Format( "ERROR: Unable to change VSS_PROTECTION_LEVEL to {0} for {1}",
                                    desiredSPMSetting, spmPath ) );

                            if (VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME == desiredSPMSetting)
                            {
                                report.AddCondition( new BackupCondition( BackupConditionSeverity.MajorWarning,
                                                                           BackupConditionEnum.SPM_NOT_ENABLED, spmPath,
                                                                           LogCategory.Category ) );
                            }
                            else
                            {
                                report.AddCondition( new BackupCondition( BackupConditionSeverity.MajorWarning,
                                                                           BackupConditionEnum.SPM_NOT_DISABLED, spmPath,
                                                                           LogCategory.Category ) );
                            }
                            if (report.Status < BackupReportStatus.MinorWarnings)
                            {
                                report.Status = BackupReportStatus.MinorWarnings;
                            }
                        }
                    }
                    if (info.ProtectionLevel == VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME)
                    {
                        CheckAndClearSPM( SPMTiming.BeforeBackup, report );
                    }
                }
            }
            catch (SnapshotException ex)
            {
                EventLog.AlternateLog( "LocalBackupCacheForImaging/SetupSPM", ex.ToString() );
                report.AddCondition( new BackupCondition( BackupConditionSeverity.Critical,
                                                           BackupConditionEnum.SPM_UNEXPECTED_EXCEPTION, ex.Message,
                                                           LogCategory.Category ) );
                if (report.Status < BackupReportStatus.Errors)
                {
                    report.Status = BackupReportStatus.Errors;
                }
            }
        }

#if !hapilic
        public static bool IsSPMAvailable( string testPath )
        {
            if (!WindowsInfo.Instance.IsServer)
            {
                return false;
            }
            try
            {
                using (var snapshot = VssFactory.SnapshotMgmt.Create())
                {
                    IVssSnapshotMgmt3 snapshot3 = snapshot as IVssSnapshotMgmt3;
                    snapshot3.GetVolumeProtectLevel( testPath.TrimEnd('\\') + "\\" );
                    return true;
                }
            }
            catch (SnapshotException ex)
            {
                const int spmNotSupported = unchecked((int) 0x80004001);
                const int generalError    = unchecked((int) 0x80000001);
                if (ex.ErrorCode == spmNotSupported ||
                    ex.ErrorCode == generalError)
                {
                    return false;
                }
                return true; // SPM must be available for us to get this far (ex : appliance is offline)
            }
        }
#endif

        public bool IsSPMEnabled()
        {
            return ( info.ProtectionLevel == VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME );
        }

        public void CheckAndClearSPM( SPMTiming timing, BackupReportSection report )
        {
            bool disableable  = SPMTiming.DuringBackup != timing;
            var snapshot = VssFactory.SnapshotMgmt.Create();
            try
            {
                IVssSnapshotMgmt3 snapshot3 = snapshot as IVssSnapshotMgmt3;
                info = snapshot3.GetVolumeProtectLevel( spmPath );
                if (VSS_PROTECTION_FAULT.VSS_PROTECTION_FAULT_NONE == info.ProtectionFault)
                {
                    LogSPMClear();
                    return;
                }
                VSS_PROTECTION_FAULT fault = info.ProtectionFault;
                long      failureStatus   = info.FailureStatus;
                string    offStatus       = (info.VolumeIsOfflineForProtection ? "OFFLINE" : "online");
                string    spmMessage      = string.Format( "{0}/{1}/{2}",
                              offStatus, fault, failureStatus );
                bool      wasOffline      = info.VolumeIsOfflineForProtection;
                if (SPMTiming.DuringBackup != timing && wasOffline)
                {
                    if (spmProblemMessage == null)
                    {
                        spmProblemMessage = spmMessage;
                    }
                    if (SPMProblemLevel.Failed != spmProblemLevel)
                    {
                        spmProblemLevel = SPMProblemLevel.WentOffline;
                    }
                }
                try
                {
                    snapshot3.ClearVolumeProtectFault( spmPath );
                }
                catch (Exception ex)
                {
                    if (SPMTiming.DuringBackup != timing)
                    {
                        EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                               string.Format( "ERROR: Unable to clear {0} on {1}: {2}", spmMessage, spmPath, ex.ToString() ) );
                    }
                }
                info = snapshot3.GetVolumeProtectLevel( spmPath );
                string spmMessage2;
                LogSPMFaultResolution( wasOffline, spmMessage, out spmMessage2 );
                if (wasOffline && info.VolumeIsOfflineForProtection && disableable)
                {
                    EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                           "Turning SPM off for 5" );
                    snapshot3.SetVolumeProtectLevel( spmPath, VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_SNAPSHOT );
                    info = snapshot3.GetVolumeProtectLevel( spmPath );
                    LogSPMInfo("LocalBackupCacheForImaging/CheckAndClearSPM");
                    Thread.Sleep(5000);
                    EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                           "Turning SPM back on" );
                    snapshot3.SetVolumeProtectLevel( spmPath, VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_ORIGINAL_VOLUME );
                    info = snapshot3.GetVolumeProtectLevel( spmPath );
                    LogSPMInfo("LocalBackupCacheForImaging/CheckAndClearSPM");
                    if (info.VolumeIsOfflineForProtection)
                    {
                        EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                               "ERROR: SPM reset failed - still offline. Pausing for 5" );
                        Thread.Sleep( 5000 );
                        EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                               "Disabling SPM" );
                        snapshot3.SetVolumeProtectLevel( spmPath, VSS_PROTECTION_LEVEL.VSS_PROTECTION_LEVEL_SNAPSHOT );
                        info = snapshot3.GetVolumeProtectLevel( spmPath );
                        LogSPMInfo("LocalBackupCacheForImaging/CheckAndClearSPM");
                        if (SPMTiming.DuringBackup == timing)
                        {
                            // not being able to online during the backup phase means that changes will be lost
                            // during the snapshot phase, because we won't be shadow copying the volume!
                            report.AddCondition( new BackupCondition( BackupConditionSeverity.Critical,
                                                                       BackupConditionEnum.SPM_PROTECTION_FAILED,
                                                                       spmMessage2, LogCategory.Category ) );
                            if (report.Status < BackupReportStatus.Errors)
                            {
                                report.Status = BackupReportStatus.Errors;
                            }
                        }
                        else
                        {
                            spmProblemLevel = SPMProblemLevel.Failed;
                        }
                    }
                    else
                    {
                        EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                               string.Format( "Successfully onlined: {0} on {1}{2}", spmMessage, spmPath,
                                                   info.ProtectionFault != VSS_PROTECTION_FAULT.VSS_PROTECTION_FAULT_NONE ? " (" + info.ProtectionFault.ToString() + " remains)" : "" ) );
                    }
                }
                if (VSS_PROTECTION_FAULT.VSS_PROTECTION_FAULT_NONE == info.ProtectionFault ||
                     (wasOffline && !info.VolumeIsOfflineForProtection))
                {
                    if (SPMTiming.DuringBackup != timing && wasOffline)
                    {
                        spmProblemLevel = SPMProblemLevel.Fixed;
                    }
                    else
                    {
                        spmBoringCondition = new BackupCondition( BackupConditionSeverity.Information,
                                                                   BackupConditionEnum.SPM_FAULT_CLEARED, spmMessage,
                                                                   LogCategory.Category );
                    }
                }
            }
            catch (SnapshotException ex)
            {
                if (null == spmException || ex.ToString() != spmException.ToString())
                {
                    spmException = ex;
                    EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                           string.Format( "Timing:{0} - {1}", timing, ex.ToString() ) );
                }
            }
            finally
            {
                if (SPMTiming.AfterBackup == timing)
                {
                    if (spmRetryProblemMessage != null)
                    {
                        report.AddCondition( new BackupCondition( BackupConditionSeverity.Information,
                                                                    BackupConditionEnum.SPM_FAULT_CAUSED_RETRY, spmRetryProblemMessage,
                                                                    LogCategory.Category ) );
                    }
                    // some SPM logging needs outputting after the media usage has been meausred, so we don't
                    // get in to a catch 22 situation where spm has to be cleared for media usage operations to work, yet have
                    // those operations log spm information that gets backed up as well.
                    if (SPMProblemLevel.None != spmProblemLevel &&
                         SPMProblemLevel.Retry != spmProblemLevel)
                    {
                        if (report.Status < BackupReportStatus.Errors &&
                             SPMProblemLevel.Fixed == spmProblemLevel)
                        {
                            report.AddCondition( new BackupCondition( BackupConditionSeverity.Information,
                                                                       BackupConditionEnum.SPM_FAULT_CLEARED, spmProblemMessage,
                                                                       LogCategory.Category ) );
                        }
                        else
                        {
                            report.AddCondition( new BackupCondition( BackupConditionSeverity.Critical,
                                                                       BackupConditionEnum.SPM_CRITICAL_FAULT_AFTER_BACKUP, spmProblemMessage,
                                                                       LogCategory.Category ) );
                            if (report.Status < BackupReportStatus.Errors)
                            {
                                report.Status = BackupReportStatus.Errors;
                            }
                            switch (spmProblemLevel)
                            {
                            case SPMProblemLevel.Fixed:
                                report.AddCondition( new BackupCondition( BackupConditionSeverity.Information,
                                                                           BackupConditionEnum.SPM_FAULT_CLEARED_AFTER_BACKUP, spmProblemMessage,
                                                                           LogCategory.Category ) );
                                break;
                            case SPMProblemLevel.Failed:
                                report.AddCondition( new BackupCondition( BackupConditionSeverity.Critical,
                                                                           BackupConditionEnum.SPM_PROTECTION_FAILED_AFTER_BACKUP, spmProblemMessage,
                                                                           LogCategory.Category ) );
                                break;
                            }
                        }
                    }
                    else if (spmBoringCondition != null)
                    {
                        report.AddCondition( spmBoringCondition );
                    }
                }
                if (SPMTiming.DuringBackup != timing && spmException != null && spmException.ErrorCode != -2147024809)
                {
                    report.AddCondition( new BackupCondition( BackupConditionSeverity.Critical,
                                                               BackupConditionEnum.SPM_UNEXPECTED_EXCEPTION, spmException.Message,
                                                               LogCategory.Category ) );
                    if (report.Status < BackupReportStatus.Errors)
                    {
                        report.Status = BackupReportStatus.Errors;
                    }
                    spmException = null;
                }
                if (snapshot != null)
                {
                    snapshot.Dispose();
                }
            }
        }

        [NonSetting]
        private string prevResultMessage = null;
        [NonSetting]
        private bool shownRepeatMessage = false;

        private void LogSPMClear()
        {
            if (prevResultMessage != null)
            {
                prevResultMessage = null;
                prevResultMessageTime = DateTime.MinValue;
                shownRepeatMessage = false;
                EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                       "SPM HAS MAGICALLY BEEN CLEARED!" );
            }
        }

        private void LogSPMFaultResolution( bool wasOffline, string spmMessage, out string spmMessage2 )
        {
            VSS_PROTECTION_FAULT fault = info.ProtectionFault;
            long      failureStatus   = info.FailureStatus;
            string    offStatus       = (info.VolumeIsOfflineForProtection ? "OFFLINE" : "online");
            spmMessage2 = string.Format( "{0}/{1}/{2}",
                              offStatus, fault, failureStatus );
            string msg;
            if (!wasOffline)
            {
                // non offline problem left uncleared
                if (info.ProtectionFault == VSS_PROTECTION_FAULT.VSS_PROTECTION_FAULT_NONE)
                {
                    msg = string.Format( "Successfully cleared fault: {0} on {1}",
                                        spmMessage, spmPath );
                }
                else
                {
                    msg = string.Format( "WARNING: Couldn't clear fault {0} -> {1} on {2}",
                                        spmMessage, spmMessage2, spmPath );
                }
            }
            else if (!info.VolumeIsOfflineForProtection)
            {
                msg = string.Format( "Successfully onlined: {0} on {1}{2}",
                                     spmMessage, spmPath,
                                     fault != VSS_PROTECTION_FAULT.VSS_PROTECTION_FAULT_NONE ? " (" + fault.ToString() + " remains)" : "" );
            }
            else
            {
                msg = string.Format( "ERROR: Volume is still offline for protection {0} -> {1} on {2}",
                                     spmMessage, spmMessage2, spmPath );
            }

            if (msg == prevResultMessage)
            {
                if ((DateTimeEx.Now - prevResultMessageTime).TotalMinutes < 1)
                {
                    if (shownRepeatMessage)
                    {
                        msg = null;
                    }
                    else
                    {
                        msg = "Same message again - won't show again for a minute";
                    }
                    shownRepeatMessage = true;
                }
                else
                {
                    prevResultMessage = msg;
                    prevResultMessageTime = DateTimeEx.Now;
                    shownRepeatMessage = false;
                }
            }
            else
            {
                prevResultMessage = msg;
                prevResultMessageTime = DateTimeEx.Now;
                shownRepeatMessage = false;
            }
            if (msg != null)
            {
                EventLog.AlternateLog( "LocalBackupCacheForImaging/CheckAndClearSPM",
                                       msg);
            }
        }

        private void LogSPMInfo(string category)
        {
            EventLog.AlternateLog( category,
                                   string.Format( "SPM query for {5}: ProtectionLevel={0} VolumeIsOfflineForProtection={1} ProtectionFault={2} FailureStatus={3} VolumeHasUnusedDiffArea={4}",
                                                  info.ProtectionLevel,
                                                  info.VolumeIsOfflineForProtection,
                                                  info.ProtectionFault,
                                                  info.FailureStatus,
                                                  info.VolumeHasUnusedDiffArea,
                                                  spmPath) );
        }
        #endregion

    }

    /// <summary>
    /// BackupCacheFileInfo wrapper for resources identified by VSS.
    /// </summary>
    public class VSSBackupCacheFileInfo : CacheFileInfo
    {
        private VssSnapshotProperties prop;
        private Path                  vssFile;
        private DateTime              vssFileCreationTime;
        private bool                  unconfirmedDelete;

        public bool UnconfirmedDelete { get { return unconfirmedDelete; } }

        public bool HasBackingFile { get { return (vssFile != null); } }

        public VSSBackupCacheFileInfo(Path targetPath, VssSnapshotProperties prop)
        {
            this.prop = prop;
            Name      = prop.SnapshotId.ToString();
            FullName  = string.Format( "Snapshot {0} on {1}", prop.SnapshotId, targetPath );
            Length    = 0;
            DateTime  = prop.CreationTimestamp;
        }

        public Guid Guid { get { return prop.SnapshotId; } }

        /// <summary>
        /// A shadow copy is known by its id alone; VSS gives it no name that could change.
        /// </summary>
        public override void Rename(Path.Component newName)
        {
            throw new NotSupportedException( string.Format( "{0} cannot be renamed to {1}: a shadow copy has no name", FullName, newName ) );
        }

        public void SetVssFileDetails( Path vssFile, long size, DateTime vssFileCreationTime )
        {
            this.vssFile = vssFile;
            Length = size;
            this.vssFileCreationTime = vssFileCreationTime;
        }

        public override void Delete()
        {
            EventLog.AlternateLog( "VSSBackupCacheFileInfo.Delete",
                                    string.Format( "Removing snapshot {0}", FullName )
                                );
            using (var md = VssFactory.CreateForQuery())
            {
                md.DeleteSnapshot( prop.SnapshotId );
            }
            if (null == vssFile)
            {
                // no backing file, so we won't be able to see it disappear
                unconfirmedDelete = true;
                return;
            }
            // try to see if the file has disappeared, so that we can avoid working out what free space we have
            bool fileExists = true;
            try
            {
                using (Privilege pp = new Privilege("SeTakeOwnershipPrivilege"))
                {
                using (Privilege sb = new Privilege("SeBackupPrivilege"))
                {
                using (Privilege rs = new Privilege("SeRestorePrivilege"))
                {
                using (Privilege se = new Privilege("SeSecurityPrivilege"))
                {
                    pp.Enable();
                    se.Enable();
                    sb.Enable();
                    rs.Enable();
                    WelmeVio.Replicator.Security.TemporarilyAllowRightsToPerformAction( vssFile.Parent, FileSystemRights.ReadAndExecute, delegate( Path f ) {
                    DateTime start = DateTimeEx.Now;
                    int retries    = 0;
                    while (DateTimeEx.SafeSubtract( DateTimeEx.Now, start ) < TimeSpan.FromMinutes( 5 ) && retries < 5)
                    {
                        try
                        {
                            fileExists = FilesystemTraverser.FileExists( vssFile );
                        }
                        catch (Exception ex)
                        {
                            EventLog.AlternateLog( "VSSBackupCacheFileInfo.Delete",
                                                    string.Format( "Error querying existence of {0} for delete confirmation: {1}",
                                                                   vssFile, ex.ToString() ) );
                            retries++;
                            Thread.Sleep( 300 );
                        }
                        if (!fileExists)
                        {
                            break;
                        }
                        Thread.Sleep( 200 );
                    }
                    });
                }
                }
                }
                }
            }
            catch (Exception ex)
            {
                // can't check the access - so don't bother
                EventLog.AlternateLog("VSSBackupCacheFileInfo.Delete",
                                        string.Format("Error confirming deletion of {0}, unconfirmed result {1}: {2}",
                                                        vssFile, fileExists ? "EXISTS" : "DELETED",
                                                        ex.ToString()));
                return;
            }
            if (fileExists)
            {
                EventLog.AlternateLog("VSSBackupCacheFileInfo.Delete",
                                        string.Format("WARNING: Removed snapshot {0} but vss file {1} still exists after timeout...",
                                                        FullName, vssFile));
            }
        }
    }
}
