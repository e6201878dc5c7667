using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Core;
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.SupportedApplications.Exchange;
using WelmeVio.Config;
using WelmeVio.Globalization;
using WelmeVio.Lazarus;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// Base of the engines that back up whole volumes file by file and can add the bare-metal
    /// (VMD) image data of the system volumes to the same backup: it keeps the job's activities,
    /// its execution key and watchdog, and the copy manager that reads the selected volumes
    /// (through shadow copies when VSS is used).
    /// </summary>
    [Serializable]
    public abstract class BareMetalBasedEngine : BackupEngineWithCancellation
    {
        [NonSerialized, NonSetting]
        protected ActivityCollection _myActivities;

        [NonSerialized, NonSetting]
        private List<Activity> _backupActivities;

        [NonSerialized, NonSetting]
        protected string _backupJobName;

        [NonSerialized, NonSetting]
        protected int _backupJobSeqNumber;

        [NonSerialized, NonSetting]
        private string _executionKey;

        [NonSerialized, NonSetting]
        protected Lazy<CopyManager> _copyManager;

        [NonSerialized, NonSetting]
        private CancellationTokenSource _hangCancellation;

        [NonSerialized, NonSetting]
        private CancellationTokenSource _linkedCancellation;

        [NonSerialized, NonSetting]
        private CancellationToken _linkedCancellationFor;

        protected BareMetalBasedEngine()
        {
        }

        protected BareMetalBasedEngine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region What the engine supplies

        protected abstract FileSelections FileSelections { get; }

        protected abstract SystemSelections SystemSelections { get; }

        /// <summary>
        /// The volumes the job reads, as volume root paths.
        /// </summary>
        protected abstract IEnumerable<string> SelectedVolumes { get; }

        protected abstract bool UseVss { get; }

        public abstract bool FullVSSMode { get; set; }

        /// <summary>
        /// The file catalogue of a run is named after its execution key.
        /// </summary>
        protected virtual string CatalogueName => ExecutionKey;

        /// <summary>
        /// The local folder the bare-metal image data is written to before it is uploaded.
        /// </summary>
        protected abstract Path BackupTargetPath { get; }

        public abstract Path VirtualBackupBaseDirectory { get; }

        /// <summary>
        /// True for a job that builds on the backup of another (parent) job.
        /// </summary>
        protected abstract bool IsJobDependent { get; }

        /// <summary>
        /// The description of the bare-metal image data of a run, named after its execution key.
        /// </summary>
        protected virtual string BackupArtefactsFilename => ExecutionKey + ".xml";

        protected virtual Path BackupArtefactsFilePath => BackupTargetPath / (Path.Component)BackupArtefactsFilename;

        #endregion

        #region Execution key, watchdog, cancellation

        protected override string ExecutionKey => _executionKey;

        protected override int SequenceNumber => _backupJobSeqNumber;

        protected void InitExecutionKey()
        {
            _executionKey = string.Format("{0}.{1}", JobKey, _backupJobSeqNumber);
        }

        /// <summary>
        /// Seconds without a heartbeat before the watchdog takes the job as hung.
        /// </summary>
        protected virtual int HeartbeatTimeoutSecondsDefault => 3600;

        /// <summary>
        /// Called by the watchdog when the job has given no heartbeat in time: the hang is logged
        /// and the job's operations are cancelled.
        /// </summary>
        protected virtual void HandleHang(string lastHeartbeatSource)
        {
            EventLog.LogError(ErrorLevel.Error, LogCategory.Category, "", $"Job {ExecutionKey} stopped responding; last heartbeat from {lastHeartbeatSource}");
        }

        protected void InitWatchdog()
        {
            _watchdog?.Dispose();
            _hangCancellation = new CancellationTokenSource();
            _linkedCancellation = null;
            var hangCancellation = _hangCancellation;
            _watchdog = new OperationWatchdog(ExecutionKey, HandleHang, reason => hangCancellation.Cancel(), HeartbeatTimeoutSecondsDefault);
            _watchdog.Start();
        }

        /// <summary>
        /// The user's cancellation, joined with the watchdog's once the watchdog is running.
        /// </summary>
        protected override CancellationToken JobCancellationToken
        {
            get
            {
                var baseToken = base.JobCancellationToken;
                if (_hangCancellation == null)
                {
                    return baseToken;
                }
                lock (_hangCancellation)
                {
                    if (_linkedCancellation == null || _linkedCancellationFor != baseToken)
                    {
                        _linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(baseToken, _hangCancellation.Token);
                        _linkedCancellationFor = baseToken;
                    }
                    return _linkedCancellation.Token;
                }
            }
        }

        #endregion

        #region Activities

        private List<Activity> BackupActivities => _backupActivities ?? (_backupActivities = new List<Activity>());

        /// <summary>
        /// Records an activity as part of the backup proper, so it is skipped or cancelled with it.
        /// </summary>
        protected void AddBackupActivity(Activity activity)
        {
            if (activity != null)
            {
                BackupActivities.Add(activity);
            }
        }

        protected void SkipBackupActivities()
        {
            foreach (var activity in BackupActivities.Where(a => !a.HasEnded))
            {
                activity.End(ActivityStatus.Skipped);
            }
        }

        protected void StartActivity(Activity activity)
        {
            _watchdog?.Heartbeat();
            if (activity.Status == ActivityStatus.NotStarted || activity.Status == ActivityStatus.Unknown)
            {
                activity.Start();
            }
        }

        /// <summary>
        /// Ends an activity an exception left unfinished: as cancelled when the job was cancelled,
        /// else as failed.
        /// </summary>
        protected void EndActivityOnException(Activity activity)
        {
            if (activity == null || activity.HasEnded)
            {
                return;
            }
            activity.End(JobCancellationToken.IsCancellationRequested ? ActivityStatus.Cancelled : ActivityStatus.Error);
        }

        /// <summary>
        /// Marks the backup activities still running as cancelled.
        /// </summary>
        protected virtual void CancelStatus()
        {
            foreach (var activity in BackupActivities.Where(a => !a.HasEnded && a.Status == ActivityStatus.Executing))
            {
                activity.End(ActivityStatus.Cancelled);
            }
        }

        /// <summary>
        /// Shows the transfer figures on the backup activities that are running.
        /// </summary>
        protected void UpdateBackupProgress(IProgressInfo2 progress)
        {
            _watchdog?.Heartbeat();
            if (progress == null)
            {
                return;
            }
            var stats = progress.Stats;
            var detail = string.Format("{0} of {1} files, {2} of {3} bytes", stats.TransferredFiles, stats.TotalFiles, stats.ProcessedSize, stats.TotalSize);
            foreach (var activity in BackupActivities.Where(a => a.Status == ActivityStatus.Executing))
            {
                activity.Detail = detail;
                if (activity is ActivityProgressive progressive)
                {
                    // The volume activities count files.
                    progressive.MaxProgress = stats.TotalFiles;
                    progressive.CurrentProgress = stats.TransferredFiles;
                }
            }
        }

        #endregion

        #region Selections and copy manager

        [NonSerialized, NonSetting]
        private IVssBackupSelections _vssSelections;

        protected override IVssBackupSelections VssSelections => _vssSelections;

        /// <summary>
        /// The VSS selections of the job, which the copy manager and the ransomware scan read.
        /// </summary>
        protected void SetupBackupSelections(IVssBackupSelections vssSelections)
        {
            _vssSelections = vssSelections;
        }

        protected static bool IsBareMetalImplied(SystemSelections systemSelections)
        {
            return systemSelections != null && (systemSelections.BareMetal || systemSelections.BackupEntireSystem);
        }

        /// <summary>
        /// True when the job takes a shadow copy and the bare-metal data of the system.
        /// </summary>
        protected bool IsVSSAndBMRSelected => UseVss && IsBareMetalImplied(SystemSelections);

        /// <summary>
        /// The copy manager is made when first used: it reads the selected volumes through shadow
        /// copies when the job uses VSS, else directly.
        /// </summary>
        protected void InitCopyManager()
        {
            if (_copyManager != null && _copyManager.IsValueCreated)
            {
                _copyManager.Value.Dispose();
            }
            _copyManager = new Lazy<CopyManager>(() =>
            {
                var options = new Options();
                if (UseVss && VssSelections != null)
                {
                    options.VssSelections = Maybe.Create<IVssSelections>(VssSelections);
                }
                var paths = SelectedVolumes.Select(v => Path.FromString(v)).ToList();
                var vssOptions = GetVssOptions();
                var copyManager = !UseVss && vssOptions.MetadataCollection != null
                    ? new NormalCopyManager(vssOptions.MetadataCollection, options.VssSelections)
                    : CopyManager.Create(options, paths, Maybe<Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection>.Nothing);
                copyManager.Init(paths, Maybe<Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection>.Nothing, JobCancellationToken);
                return copyManager;
            });
        }

        /// <summary>
        /// What the copy manager reads of the VSS writers: the engine may hand it the writers' data
        /// backed up with another backup (a job that builds on a parent job's backup).
        /// </summary>
        protected virtual VssOptions GetVssOptions()
        {
            return new VssOptions();
        }

        #endregion

        #region VSS applications

        [LocalizedSetting]
        protected static string lsCheckNewGetCriticalRoutine = "Check the volumes needed to recover the system";

        [LocalizedSetting]
        private static string lsHyperVConsistency = "Check Hyper-V guests";

        [LocalizedSetting]
        private static string lsImageVolume = "Image {0}";

        protected const string HyperVConsistencyKey = "HyperVConsistency";

        protected const string VmdVolumeKeyPrefix = "VMD:";

        static BareMetalBasedEngine()
        {
            LocalizedSettings.Load(typeof(BareMetalBasedEngine));
        }

        /// <summary>
        /// The files and folders the selected VSS writers need (and the cluster shared volumes of
        /// the selected Hyper-V guests), read again at each enumeration.
        /// </summary>
        protected IEnumerable<string> VssFoldersOnQuery
        {
            get
            {
                if (UseVss && VssSelections != null && VssSelections.HasActiveSelections && VssSelections.IncludeFiles)
                {
                    WriterMetadataCollection wmc = VssFactory.VssApplicationSupport.MetadataCollection;
                    IVssExpandedSelections selections = wmc.ExpandSelections(VssSelections);
                    foreach (var path in wmc.LookupRequiredPaths(selections))
                    {
                        yield return path;
                    }
                    var csvs = new Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection(VssSelections, wmc);
                    foreach (var backupVolume in csvs.GetAllCSVs())
                    {
                        yield return backupVolume.CSVPath.LogicalPath;
                    }
                }
            }
        }

        protected bool HasExchangeOnQuery => UseVss && VssSelections != null
            && VssSelections.IsWriterSelected(VssFactory.VssApplicationSupport.WriterGuids.Exchange)
            && VssFactory.VssApplicationSupport.HasExchangeWriter;

        protected bool HasHyperVOnQuery => UseVss && VssSelections != null
            && VssSelections.IsWriterSelected(VssFactory.VssApplicationSupport.WriterGuids.HyperV)
            && VssFactory.VssApplicationSupport.HasHyperVWriter;

        /// <summary>
        /// A job that takes a shadow copy needs the Volume Shadow Copy service and its software
        /// provider: one that is missing or disabled (start type 4 in its service key) is logged
        /// when the job is set up, before the snapshot fails on it.
        /// </summary>
        protected void EarlyCheckVssServices()
        {
            if (!UseVss)
            {
                return;
            }
            foreach (var service in new[] { "VSS", "swprv" })
            {
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service))
                    {
                        if (key == null)
                        {
                            EventLog.LogError(ErrorLevel.Warning, LogCategory.Category, "", $"The service {service} the shadow copy needs is not installed");
                        }
                        else if (Convert.ToInt32(key.GetValue("Start", 3)) == 4)
                        {
                            EventLog.LogError(ErrorLevel.Warning, LogCategory.Category, "", $"The service {service} the shadow copy needs is disabled");
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLog.LogError(ErrorLevel.Warning, LogCategory.Category, "", $"The service {service} could not be queried", e);
                }
            }
        }

        /// <summary>
        /// The check of the volumes the system's recovery needs, taken from the snapshot's writers,
        /// against those the writers' cached data names: turned on in the registry.
        /// </summary>
        protected bool IsCheckNewRequiredVolumesEnabled => IsVSSAndBMRSelected
            && ConfigHelper.RegistryOnly.GetPropertyAsBool("", "CCCheckNewRequiredVolumes", false);

        /// <summary>
        /// Logs each volume the snapshot's writers take as needed for recovery that the cached
        /// writers' data does not name, and the other way round.
        /// </summary>
        protected void CheckNewGetCriticalRoutine()
        {
            var activity = _myActivities["CheckNewGetCriticalRoutine"];
            StartActivity(activity);
            var fromSnapshot = _copyManager.Value.WriterMetadataCollection.GetCriticalVolumes();
            var fromCache = VssFactory.VssApplicationSupport.CriticalVolumes;
            foreach (var volume in fromSnapshot.Keys.Except(fromCache.Keys))
            {
                EventLog.LogDebug(LogCategory.Category, $"Critical volume only in the snapshot: {fromSnapshot[volume]}");
            }
            foreach (var volume in fromCache.Keys.Except(fromSnapshot.Keys))
            {
                EventLog.LogDebug(LogCategory.Category, $"Critical volume only in the cached writers' data: {fromCache[volume]}");
            }
            activity?.End(ActivityStatus.Success);
        }

        protected void AddHyperVActivities(ActivityCollection root)
        {
            if (HasHyperVOnQuery)
            {
                AddBackupActivity(root.AddActivityAtomic(HyperVConsistencyKey, lsHyperVConsistency));
            }
        }

        /// <summary>
        /// The Exchange databases in the snapshot are checked for consistency; nothing when no
        /// Exchange writer is selected.
        /// </summary>
        protected Maybe<ExchangeCheckSection> CheckExchangeConsistency()
        {
            if (!HasExchangeOnQuery)
            {
                return Maybe<ExchangeCheckSection>.Nothing;
            }
            ExchangeCheckSection section;
            ExchangeUtils.CheckExchangeConsistency(_myActivities["ExchangeConsistency"], _copyManager.Value, out section, _watchdog);
            return Maybe.Create(section);
        }

        /// <summary>
        /// The Hyper-V guests on cluster shared volumes that the snapshot left out, each a warning
        /// of the backup's report.
        /// </summary>
        protected void CheckHyperVConsistency()
        {
            if (!HasHyperVOnQuery)
            {
                return;
            }
            var activity = _myActivities[HyperVConsistencyKey];
            StartActivity(activity);
            var csvs = new Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection(VssSelections, _copyManager.Value.WriterMetadataCollection);
            foreach (var missedVms in csvs.ListOfVmMissedBackupInHtml)
            {
                CreateBackupReportSection().AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.VM_MISSED_BACKUP, missedVms, "CSV Backup"));
            }
            activity?.End(ActivityStatus.Success);
        }

        #endregion

        #region Bare-metal image data (VMD)

        /// <summary>
        /// The subfolder of a volume image's folder that holds the image's VMD data.
        /// </summary>
        protected static readonly Path.Component VMDSubFolder = (Path.Component)"VMD";

        [NonSerialized, NonSetting]
        protected List<VolumeBackupInfo> _volumesBackupInfo = new List<VolumeBackupInfo>();

        [NonSerialized, NonSetting]
        private List<SelectedVolumeInfo> _allVolumeInfos;

        [NonSerialized, NonSetting]
        private WelmeVio.Lazarus.LazarusEngine.LazarusEngineStatus _lazarusEngineStatus;

        /// <summary>
        /// The description of the run's image data (volumes, their image files, the run).
        /// </summary>
        protected LazarusBackupConfig.BackupArtefacts BackupArtefacts { get; private set; }

        protected void SetBackupArtefacts(LazarusBackupConfig.BackupArtefacts backupArtefacts)
        {
            BackupArtefacts = backupArtefacts;
        }

        /// <summary>
        /// The volumes of the list the imaging engine reads: fixed NTFS or ReFS volumes.
        /// </summary>
        protected IEnumerable<string> AllSupportedVolumesFromList(IEnumerable<string> volumes)
        {
            foreach (var volume in volumes)
            {
                bool supported;
                try
                {
                    var drive = new System.IO.DriveInfo(volume);
                    supported = drive.DriveType == System.IO.DriveType.Fixed && (drive.DriveFormat == "NTFS" || drive.DriveFormat == "ReFS");
                }
                catch (Exception e)
                {
                    EventLog.LogError(ErrorLevel.Warning, LogCategory.Category, "", $"Volume {volume} can't be imaged", e);
                    supported = false;
                }
                if (supported)
                {
                    yield return volume;
                }
            }
        }

        /// <summary>
        /// The volumes imaged for the bare-metal data: a volume without a drive letter is hidden
        /// (the system and recovery partitions).
        /// </summary>
        protected List<SelectedVolumeInfo> AllVolumeInfos
        {
            get
            {
                if (_allVolumeInfos == null)
                {
                    _allVolumeInfos = AllSupportedVolumesFromList(SelectedVolumes)
                        .Select(v => new SelectedVolumeInfo(v, !(v.Length >= 2 && v[1] == ':')))
                        .ToList();
                }
                return _allVolumeInfos;
            }
        }

        protected IEnumerable<SelectedVolumeInfo> AllSelectedSupportedVolumesSorted => AllVolumeInfos.OrderBy(v => v.Volume, StringComparer.OrdinalIgnoreCase);

        protected void AddVMDVolumesActivities(IEnumerable<string> volumes, ActivityCollection root)
        {
            foreach (var volume in volumes)
            {
                AddBackupActivity(root.AddActivityAtomic(VmdVolumeKeyPrefix + volume, string.Format(lsImageVolume, volume)));
            }
        }

        /// <summary>
        /// The image of a volume goes to the job's local folder, named after the job and run
        /// (&lt;volume&gt;_&lt;job&gt;.&lt;run&gt;.vhdx); false when the volume isn't there.
        /// </summary>
        protected bool AddVolumeBackupInfo(List<VolumeBackupInfo> backupVolumeInfos, SelectedVolumeInfo volumeInfo, VolumeBackupInfoOptions options)
        {
            if (!System.IO.Directory.Exists(volumeInfo.Volume))
            {
                EventLog.LogError(ErrorLevel.Error, LogCategory.Category, "", $"Volume {volumeInfo.Volume} not found");
                return false;
            }
            var name = new string(volumeInfo.Volume.Where(char.IsLetterOrDigit).ToArray());
            System.IO.Directory.CreateDirectory(BackupTargetPath.NormalPath);
            backupVolumeInfos.Add(new VolumeBackupInfo
            {
                Volume = volumeInfo.Volume,
                BaseDirectory = BackupTargetPath.NormalPath,
                VHD = (BackupTargetPath / (Path.Component)string.Format("{0}_{1}.{2}.vhdx", name, JobKey, SequenceNumber)).NormalPath,
                DiffType = global::Lazarus.LazarusWrapper.DiffType.None,
                IsHidden = volumeInfo.IsHidden,
                Options = new BackupOptions
                {
                    NoIndex = options.NoIndex,
                    SkipVhdxCreation = options.SkipVhdxCreation,
                    CreateVmdFiles = !options.SkipVMD,
                    NoCmp = options.DisableNTFSOptimization,
                },
            });
            return true;
        }

        protected void StartOrContinueLazarusEngineStatus()
        {
            if (_lazarusEngineStatus == null)
            {
                _lazarusEngineStatus = new WelmeVio.Lazarus.LazarusEngine.LazarusEngineStatus(ExecutionKey);
            }
            _lazarusEngineStatus.CancelButtonEnabled = true;
        }

        protected void FinishLazarusEngineStatus()
        {
            if (_lazarusEngineStatus != null)
            {
                _lazarusEngineStatus.CancelButtonEnabled = false;
            }
        }

        /// <summary>
        /// Images the volumes prepared for the run (each under its own activity) and writes the
        /// description of the image data; false when the imaging engine fails.
        /// </summary>
        protected bool LazarusBackupVolumes()
        {
            LazarusHelper helper = LazarusHelper.Instance;
            EventHandler<BackupVolumeProgress> onProgress = (sender, progress) =>
            {
                _watchdog?.Heartbeat();
                var activity = _myActivities[VmdVolumeKeyPrefix + progress.VolumeName];
                if (activity != null)
                {
                    StartActivity(activity);
                    _lazarusEngineStatus?.Update(activity, (BackupEngines.Lazarus.LazarusOperation)progress.Stage, progress.VolumeName);
                }
            };
            EventHandler<LazarusErrorCode> onError = (sender, error) =>
                EventLog.LogError(ErrorLevel.Error, LogCategory.Category, "", $"Imaging {error.VolumeName}: {error.Code}");
            helper.BackupVolumeProgressEvent += onProgress;
            helper.BackupErrorEvent += onError;
            global::Lazarus.LazarusWrapper.LazarusReturnType result;
            try
            {
                result = helper.BackupVolumes(_volumesBackupInfo);
            }
            finally
            {
                helper.BackupVolumeProgressEvent -= onProgress;
                helper.BackupErrorEvent -= onError;
            }
            var succeeded = result == global::Lazarus.LazarusWrapper.LazarusReturnType.LBK_OK;
            foreach (var volume in _volumesBackupInfo)
            {
                _myActivities[VmdVolumeKeyPrefix + volume.Volume]?.End(succeeded ? ActivityStatus.Success : ActivityStatus.Error);
            }
            if (!succeeded)
            {
                EventLog.LogError(ErrorLevel.Error, LogCategory.Category, "", $"Imaging the volumes ended with {result}");
                return false;
            }
            return PrepareBackupArtefacts(BackupSchemes.BackupMethod.Full, -1, DateTime.Now);
        }

        /// <summary>
        /// Describes the run's image data: the job and run, and each volume's image file relative
        /// to the local folder.
        /// </summary>
        protected virtual bool PrepareBackupArtefacts(BackupSchemes.BackupMethod backupMethod, int parentRevision, DateTime startTime)
        {
            var artefacts = new LazarusBackupConfig.BackupArtefacts();
            artefacts.BackupDetails = new LazarusBackupConfig.BackupDetails
            {
                Type = backupMethod == BackupSchemes.BackupMethod.Full ? LazarusBackupConfig.BackupType.Full : LazarusBackupConfig.BackupType.Incremental,
                BackupJobId = JobKey,
                JobName = _backupJobName,
                Revision = SequenceNumber.ToString(),
                ParentRevision = parentRevision < 0 ? string.Empty : parentRevision.ToString(),
                Time = startTime,
                Date = startTime.Date,
            };
            artefacts.Volumes = _volumesBackupInfo.Select(v => new LazarusBackupConfig.Volume
            {
                Id = Guid.NewGuid(),
                Label = v.Volume,
                MountingPoints = new List<string> { v.Volume },
                Hidden = v.IsHidden,
                RelativePath = Path.FromString(v.VHD).RelativeTo(BackupTargetPath).LogicalPath,
            }).ToList();
            SetBackupArtefacts(artefacts);
            return true;
        }

        protected bool SaveBackupArtefacts()
        {
            Exception e;
            System.IO.Directory.CreateDirectory(BackupArtefactsFilePath.Parent.NormalPath);
            if (!BackupArtefacts.SaveToFile(BackupArtefactsFilePath.NormalPath, out e))
            {
                EventLog.LogError(ErrorLevel.Error, LogCategory.Category, "", "Failed saving the backup artefacts", e);
                return false;
            }
            return true;
        }

        #endregion
    }

    /// <summary>
    /// The VSS writers' data the copy manager reads, where another backup holds it.
    /// </summary>
    public class VssOptions
    {
        public WriterMetadataCollection MetadataCollection { get; set; }
    }

    /// <summary>
    /// A volume the job images: its root path and whether it is hidden (no drive letter).
    /// </summary>
    public class SelectedVolumeInfo
    {
        public SelectedVolumeInfo(string volume, bool isHidden)
        {
            Volume = volume;
            IsHidden = isHidden;
        }

        public string Volume { get; private set; }

        public bool IsHidden { get; private set; }
    }

    /// <summary>
    /// How a volume is imaged: with or without its index, image file and VMD data.
    /// </summary>
    public class VolumeBackupInfoOptions
    {
        public bool NoIndex { get; set; }

        public bool SkipVhdxCreation { get; set; }

        public bool SkipVMD { get; set; }

        public bool DisableNTFSOptimization { get; set; }
    }
}
