using System;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using static WelmeVio.Replicator.VssFactory;

namespace WelmeVio.BA.BackupJobs.Dependencies
{
    /// <summary>
    /// Lets one job at a time take a VSS snapshot: a job waits while another job's snapshot is
    /// being taken. A launched execution holds the snapshot from its launch (SetDependency) until
    /// its executor signals that the snapshot has ended (VSSDependencyCommand) or the execution
    /// ends. One instance serves every job, as OverallDependency does.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ServerSection)]
    public class VSSDependency : BackupJobDependency
    {
        [NonSetting]
        static VSSDependency StaticInstance;
        [NonSetting]
        static readonly object staticLock = new object();

        [NonSetting]
        string snapshotExecutionKey;
        object syncRoot = new object();

        public VSSDependency() : base() { }

        public VSSDependency(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static VSSDependency GetInstance()
        {
            lock (staticLock)
            {
                if (StaticInstance == null)
                    StaticInstance = new VSSDependency();
                return StaticInstance;
            }
        }

        public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
        {
            if (this != StaticInstance)
                return GetInstance().RefreshDependency(runtimeState);

            lock (syncRoot)
            {
                string executionKey = runtimeState.LastCreatedExecutionKey;
                DependencyMet = snapshotExecutionKey == null || snapshotExecutionKey == executionKey;
                LogStatus(executionKey, DependencyMet,
                    DependencyMet ? "No other VSS snapshot is being taken" : "Waiting for the VSS snapshot of execution " + snapshotExecutionKey);
                return DependencyMet;
            }
        }

        public override void SetDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
            {
                GetInstance().SetDependency(execution);
                return;
            }
            lock (syncRoot)
            {
                snapshotExecutionKey = execution.Key;
            }
        }

        /// <summary>The snapshot under way has been taken: the next job may take one.</summary>
        public void SignalVSSSnapshotEnded()
        {
            if (this != StaticInstance)
            {
                GetInstance().SignalVSSSnapshotEnded();
                return;
            }
            lock (syncRoot)
            {
                snapshotExecutionKey = null;
            }
        }

        public override void ResetDependency(BackupJobExecution execution, bool executionDied)
        {
            CleanupDependency(execution);
        }

        /// <summary>
        /// An execution that ends gives up the snapshot if it still holds it.
        /// </summary>
        public override void CleanupDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
            {
                GetInstance().CleanupDependency(execution);
                return;
            }
            lock (syncRoot)
            {
                if (snapshotExecutionKey == execution.Key)
                    snapshotExecutionKey = null;
                lastLogLine.Remove(execution.Key);
            }
        }

        /// <summary>
        /// Which VSS writers the selections take: Hyper-V, Exchange, SQL Server, and any other.
        /// </summary>
        public void CheckVssSelections(SelectionsCollection selections, out bool hyperVSelected, out bool exchangeSelected, out bool sqlSelected, out bool otherVssSelected)
        {
            VssSelections[] vssSelections = selections == null
                ? new VssSelections[0]
                : selections.GetSelections(typeof(VssSelections)).OfType<VssSelections>().ToArray();

            hyperVSelected = vssSelections.Any(s => s.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV));
            exchangeSelected = vssSelections.Any(s => s.IsWriterSelected(VssApplicationSupport.WriterGuids.Exchange));
            sqlSelected = vssSelections.Any(s => s.IsWriterSelected(VssApplicationSupport.WriterGuids.SQL));
            otherVssSelected = vssSelections.SelectMany(s => s.ExplicitlySelectedWriters)
                .Any(w => w != VssApplicationSupport.WriterGuids.HyperV && w != VssApplicationSupport.WriterGuids.Exchange && w != VssApplicationSupport.WriterGuids.SQL);
        }
    }
}
