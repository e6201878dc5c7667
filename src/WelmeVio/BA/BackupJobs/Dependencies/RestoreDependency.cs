using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupJobs.Dependencies
{
    /// <summary>
    /// Holds jobs back while a restore runs on this machine. Each restore signals its start and
    /// end under its key (RestoreDependencyCommand); the dependency is met while none is running.
    /// One instance serves every job, as OverallDependency does.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ServerSection)]
    public class RestoreDependency : BackupJobDependency
    {
        [NonSetting]
        static RestoreDependency StaticInstance;
        [NonSetting]
        static readonly object staticLock = new object();

        [NonSetting]
        readonly HashSet<string> runningRestores = new HashSet<string>();
        object syncRoot = new object();

        public RestoreDependency() : base() { }

        public RestoreDependency(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public static RestoreDependency GetInstance()
        {
            lock (staticLock)
            {
                if (StaticInstance == null)
                    StaticInstance = new RestoreDependency();
                return StaticInstance;
            }
        }

        public void SignalRestoreStarted(string restoreKey)
        {
            lock (syncRoot)
            {
                runningRestores.Add(restoreKey);
            }
        }

        public void SignalRestoreEnded(string restoreKey)
        {
            lock (syncRoot)
            {
                runningRestores.Remove(restoreKey);
            }
        }

        public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
        {
            if (this != StaticInstance)
                return GetInstance().RefreshDependency(runtimeState);

            lock (syncRoot)
            {
                DependencyMet = runningRestores.Count == 0;
                LogStatus(runtimeState.LastCreatedExecutionKey, DependencyMet,
                    DependencyMet ? "No restore running" : "Waiting for restore " + string.Join(", ", runningRestores));
                return DependencyMet;
            }
        }

        /// <summary>
        /// A job's run doesn't hold restores back, so starting it changes nothing here.
        /// </summary>
        public override void SetDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
                GetInstance().SetDependency(execution);
        }

        public override void ResetDependency(BackupJobExecution execution, bool executionDied)
        {
            CleanupDependency(execution);
        }

        /// <summary>
        /// Drops the execution's last status line, so a later run with the same key logs its first status again.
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
                lastLogLine.Remove(execution.Key);
            }
        }
    }
}
