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
                var copyManager = CopyManager.Create(options, paths, Maybe<Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection>.Nothing);
                copyManager.Init(paths, Maybe<Replicator.ClusterSharedVolume.ClusterSharedVolumeCollection>.Nothing, JobCancellationToken);
                return copyManager;
            });
        }

        #endregion
    }
}
