/*
 * Coordinates backup job execution and reporting. It provides a shared dependency that holds
 * Hyper-V jobs back until their cluster shared volumes are not being backed up, parsing and
 * ordering of "job.sequence" execution keys, and collation of execution reports before they are
 * sent. It also provides a file-based progress channel between a running operation and a waiting
 * reader, a process-wide list of running executions, and localized job service strings.
 * CSVDependency and JobQueue each keep one shared instance, and any other instance, such as one
 * rebuilt by deserialization, forwards its calls there so that per-job state lives in one place.
 * ExecutorMonitorWriter saves progress into an ExecutorMonitorSettings record that
 * ExecutorMonitorReader reloads once a second until it is marked complete.
 */
using WelmeVio.BA.BackupSelections;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.VSSInterop;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Logging;
using WelmeVio.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Serialization.Stores;

namespace WelmeVio.BA.BackupJobs
{
    /// <summary>
    /// Decides per job whether a backup may start now. A job that backs up Hyper-V through VSS
    /// waits out a random countdown while its cluster shared volumes are free, and is held back
    /// while any of them is being backed up. All per-job dictionaries are keyed by job key and
    /// guarded by syncRoot.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ConfigurationWithChildClasses)]
    public class CSVDependency : BackupJobDependency 
    {
        /// <summary>
        /// The countdown starts at FIXED_WAIT plus a random value from 0 to MAXIMUM_RANDOM_WAIT -
        /// 1, so at 12 to 119 polls; the random part spreads out jobs that see the volumes free at
        /// the same moment.
        /// </summary>
        [NonSetting]
        private const int FIXED_WAIT = 12;
        [NonSetting]
        private const int MAXIMUM_RANDOM_WAIT = 108;
        /// <summary>
        /// Once this many minutes have passed since a job's last recorded metadata load, the VSS
        /// metadata cache is reset before the volumes are read again.
        /// </summary>
        [NonSetting]
        private const int VSS_METADATA_REFRESH_INTERVAL_IN_MINUTES = 10;
        /// <summary>
        /// The shared instance: every public entry point redirects here when called on another
        /// instance, so all jobs see one set of counters.
        /// </summary>
        [NonSetting]
        private static CSVDependency StaticInstance = null;

        /// <summary>
        /// Guards the dictionaries below; RefreshDependency and ResetDependency both take it.
        /// </summary>
        private object syncRoot = new object();
        private Random random = new Random();
        /// <summary>
        /// BackupJob objects cached by job key, built on a job's first check and dropped by
        /// ResetDependency.
        /// </summary>
        private Dictionary<string, BackupJob> jobs = new Dictionary<string, BackupJob>();
        /// <summary>
        /// Remaining polls of each job's countdown; the presence of an entry is what marks the
        /// countdown as running.
        /// </summary>
        private Dictionary<string, int> backwardCounter = new Dictionary<string, int>();
        private Dictionary<string, DateTime> lastCheckTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Time a metadata load was last started for each job, used to decide when the cache must
        /// be reset.
        /// </summary>
        private Dictionary<string, DateTime> lastVssRefreshTime = new Dictionary<string, DateTime>();

        public CSVDependency()
        {
            
        }

        /// <summary>
        /// Deserialization constructor; a copy built this way keeps its own empty dictionaries,
        /// which stay unused because its calls forward to the shared instance.
        /// </summary>
        public CSVDependency(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static CSVDependency GetInstance()
        {
            if (StaticInstance == null)
            {
                StaticInstance = new CSVDependency();
            }
            
            return StaticInstance;
        }

        /// <summary>
        /// Returns true when the job may start now. Steps: read the job's volumes (false while VSS
        /// metadata loads), allow at once if there are none, skip while a countdown runs, then
        /// check whether any volume is being backed up. Example with a start value of 12: the first
        /// free poll sets 12 and returns false, the next ten polls decrement it to 2 and return
        /// false, and the twelfth decrements it to 1, checks the volumes and returns true if they
        /// are still free.
        /// </summary>
        public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
        {
            if (this != StaticInstance)
            {
                return GetInstance().RefreshDependency(runtimeState);
            }

            string jobKey = runtimeState.Key;
            string executionKey = runtimeState.LastCreatedExecutionKey;

            lock (syncRoot)
            {
                List<ClusterSharedVolume> csvs;
                // False from GetCsvsBackedUp means a metadata load is running or was just started,
                // so the list is empty and not yet meaningful.
                bool refreshInProgress = !GetCsvsBackedUp(jobKey, out csvs);
                if (refreshInProgress)
                {
                    LogStatus(executionKey, false, "VSS metadata being refreshed");
                    return false;
                }
                if (csvs.Count == 0)
                {
                    // No Hyper-V volumes: any running countdown is discarded, so a later selection
                    // change starts from scratch.
                    backwardCounter.Remove(jobKey);
                    LogStatus(executionKey, true, "No CSV involved in backup");
                    return true;
                }
                                
                bool counterStarted = backwardCounter.ContainsKey(jobKey);
                // The short-circuit limits the decrement to jobs with a running countdown; the
                // countdown ends when the decremented value is 1 or less.
                bool counterTimeout = (counterStarted && --backwardCounter[jobKey] <= 1);
                
                // Wait a bit, then see if CSV are really backing up (metadata might not be refreshed)
                if (counterStarted && !counterTimeout)
                {
                    LogStatus(executionKey, false, "Skip this step, timeout not reached yet");
                    return false; // wait until counter times out
                }
                
                // Only reached with no countdown or an expired one, so the volume states are read
                // at most once per countdown.
                bool csvBackingUp = IsCsvsBeingBackedUp(csvs);
                
                // Execute Backup
                if (!csvBackingUp)
                {
                    // First time the volumes are seen free: the countdown starts and the job is
                    // held, so the free state has to be seen again after the wait.
                    if (!counterStarted)
                    {
                        // start count down
                        backwardCounter[jobKey] = FIXED_WAIT + random.Next(MAXIMUM_RANDOM_WAIT);
                        LogStatus(executionKey, false, "CSV is free, starting counting down");
                        return false;
                    }
                    
                    // Unset count down and allow backup job to executed
                    if (backwardCounter[jobKey] == 0)
                    {
                        // Reached only when the counter is exactly zero. At 1, the usual value at
                        // expiry, the entry stays, so the next poll decrements it to 0, checks the
                        // volumes again and removes it here.
                        backwardCounter.Remove(jobKey);
                    }

                    LogStatus(executionKey, true, "");
                    return true;
                }
                // Abort. Reset Timer so that the job can get the chance to start immediately when CSV is free.
                else
                {
                    // Volumes busy: dropping any countdown means the next poll reads the volume
                    // states at once instead of waiting for the old count.
                    if (counterStarted)
                    {
                        backwardCounter.Remove(jobKey);
                    }

                    LogStatus(executionKey, false, "CSV is being backed up");
                    return false;
                }
            }
        }

        /// <summary>
        /// True as soon as one volume reports that it is being backed up; an empty list gives
        /// false.
        /// </summary>
        private bool IsCsvsBeingBackedUp(IEnumerable<ClusterSharedVolume> csvs)
        {
            foreach (ClusterSharedVolume csv in csvs)
            {
                if (csv.IsBeingBackedUp)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the cluster shared volumes of every VSS selection in the job that includes
        /// Hyper-V. Returns false, with csvs left empty, when the VSS metadata cache is loading or
        /// a load has just been started. Selections without Hyper-V add nothing, so a job with none
        /// of them yields true and an empty list.
        /// </summary>
        private bool GetCsvsBackedUp(string jobKey, out List<ClusterSharedVolume> csvs)
        {
            BackupJob backupJob;
            // The job object is built from its key once and reused for later polls until
            // ResetDependency removes it.
            if (jobs.ContainsKey(jobKey))
            {
                backupJob = jobs[jobKey];
            }
            else
            {
                jobs[jobKey] = new BackupJob(jobKey);
                backupJob = jobs[jobKey];
            }

            csvs = new List<ClusterSharedVolume>();
            ClusterSharedVolumeCollection allCsvs = new ClusterSharedVolumeCollection();

            BackupSelectionsBase[] backupSelections = backupJob.Selections.GetSelections(typeof(VssSelections));
            foreach (BackupSelectionsBase selection in backupSelections)
            {
                IVssBackupSelections vssSelection = selection as IVssBackupSelections;

                if (vssSelection != null && ClusterSharedVolumeCollection.IsHyperVSelected(vssSelection))
                {
                    // The cache state is read through static members of VssApplicationSupport, so
                    // a load started for any job blocks this job's check too.
                    if (VssApplicationSupport.IsMetadataCacheInProgress)
                    {
                        return false; 
                    }

                    //VSS Writer States cause metadata cache refresh after selection change or after 10 minuttes (and if hyper-v is selected)
                    if (lastVssRefreshTime.ContainsKey(jobKey))
                    {
                        // Example: a load recorded 11 minutes ago exceeds the 10-minute interval
                        // and resets the cache; after 9 minutes the cached metadata is kept.
                        if (DateTimeEx.Now.Subtract(lastVssRefreshTime[jobKey]) > new TimeSpan(0, VSS_METADATA_REFRESH_INTERVAL_IN_MINUTES, 0))
                        {
                            VssApplicationSupport.ResetMetadata();
                        }
                    }
                    else
                    {
                        // First check for this job since it was last reset: the metadata is reset
                        // so its selections are read against fresh VSS data.
                        VssApplicationSupport.ResetMetadata();
                    }

                    // The time is stored only when a load is started here, so the 10-minute
                    // interval counts from that start; returning false makes the caller report
                    // that metadata is being refreshed.
                    if (!VssApplicationSupport.IsMetadataCacheComplete && !VssApplicationSupport.IsMetadataCacheInProgress)
                    {
                        lastVssRefreshTime[jobKey] = DateTimeEx.Now;
                        VssApplicationSupport.LoadMetadataCacheAsync();
                        return false;
                    }

                    // Volumes from several Hyper-V selections accumulate in csvs; allCsvs only
                    // holds the collection of the current selection.
                    allCsvs = new ClusterSharedVolumeCollection(vssSelection);
                    foreach (ClusterSharedVolume csv in allCsvs.GetAllCSVs())
                    {
                        csvs.Add(csv);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only writes a debug log entry, on the shared instance.
        /// </summary>
        public override void SetDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
            {
                GetInstance().SetDependency(execution);
                return;
            }

            EventLog.LogDebug("CSV Backup", "Signal job launched.");
        }

        /// <summary>
        /// Clears all per-job state under the lock, so the next RefreshDependency for that job
        /// starts with a new BackupJob, no countdown and a metadata reset. The log-line entry is
        /// removed by execution key, while the other dictionaries use the job key.
        /// </summary>
        public override void ResetDependency(BackupJobExecution execution, bool executionDied)
        {
            if (this != StaticInstance)
            {
                GetInstance().ResetDependency(execution, executionDied);
                return;
            }

            string key = execution.JobKey;
            lock (syncRoot)
            {
                jobs.Remove(key);
                backwardCounter.Remove(key);
                lastCheckTime.Remove(key);
                lastVssRefreshTime.Remove(key);
                lastLogLine.Remove(execution.Key);
            }
            
            if (executionDied)
            {
                EventLog.LogDebug("CSV Backup", "Signal job died");
            }
            else
            {
                EventLog.LogDebug("CSV Backup", "Signal job finalised");
            }
        }

        /// <summary>
        /// Clears the inherited log-line cache for every execution, not just the one passed in.
        /// </summary>
        public override void CleanupDependency(BackupJobExecution execution)
        {
            if (this != StaticInstance)
            {
                GetInstance().CleanupDependency(execution);
                return;
            }

            lastLogLine.Clear();
        }

        /// <summary>
        /// Only writes a debug log entry, on the shared instance.
        /// </summary>
        public void SignalJobStarted()
        {
            if (this != StaticInstance)
            {
                GetInstance().SignalJobStarted();
                return;
            }

            EventLog.LogDebug("CSV Backup", "Signal job started.");
        }

        /// <summary>
        /// Only writes a debug log entry, on the shared instance.
        /// </summary>
        public void SignalJobEnded()
        {
            if (this != StaticInstance)
            {
                GetInstance().SignalJobEnded();
                return;
            }

            EventLog.LogDebug("CSv Backup", "Signal job ended.");
        }
    }

    /// <summary>
    /// Parsed form of an execution key "job.sequence", where both parts are integers of at least 1.
    /// Equality, hashing and ordering all use the two numbers, so "01.5" and "1.5" give equal keys
    /// with the same Key text.
    /// </summary>
    [Serializable]
    public class ExecutionKey : IComparable<ExecutionKey>
    {
        public string JobKey
        {
            // Rebuilt from the parsed number, so leading zeros or spaces in the input do not
            // survive.
            get { return jobKeyAsInt.ToString(); }
        }
        public int JobSequence
        {
            get { return jobSequence; }
        }
        /// <summary>
        /// Key like in form 1.15 (job key 1, execution 15)
        /// </summary>
        public string Key
        {
            get { return string.Format("{0}.{1}", jobKeyAsInt, jobSequence); }
        }

        private int jobSequence;
        private int jobKeyAsInt;
        
        /// <param name="executionKey">valid execution key</param>
        /// <exception cref="ArgumentException">executionKey is null or invalid</exception>
        public ExecutionKey(string executionKey)
        {
            // Rejects null, blank, dot-less and shorter-than-three-character input up front; "1.5"
            // is the shortest form that passes.
            if (string.IsNullOrWhiteSpace(executionKey)
                || !executionKey.Contains(".")
                || executionKey.Trim().Length < 3)
            {
                throw new ArgumentException(string.Format("Invalid execution key {0} in ExecutionKey(string).", executionKey), "executionKey");
            }
            executionKey = executionKey.Trim();
            int index = executionKey.IndexOf('.');
            if (index < 0)
            {
                throw new ArgumentException(string.Format("Invalid execution key {0} in ExecutionKey(string).", executionKey), "executionKey");
            }
            // Everything before the first dot is the job number, and everything after it must
            // parse as a whole int, so "1.2.3" fails on "2.3".
            string jobKey = executionKey.Substring(0, index);
            this.ParseJobKey(jobKey, string.Format("Invalid job key {0} in ExecutionKey(string).", jobKey));
            string executionSequence = executionKey.Substring(index + 1);
            // Worked example: "3.15" gives job 3 and sequence 15; "3.0" fails the range check
            // below, and "3.-1" parses but is rejected there too.
            if (!int.TryParse(executionSequence, out this.jobSequence))
            {
                throw new ArgumentException(string.Format("Invalid job sequence {0} in ExecutionKey(string).", executionSequence), "executionKey");
            }
            if (this.jobSequence < 1)
            {
                throw new ArgumentException(string.Format("Invalid job sequence {0} in ExecutionKey(string).", executionSequence), "executionKey");
            }
        }
        
        /// <param name="jobKey">valid job key</param>
        /// <param name="jobSequence">positive job sequence</param>
        /// <exception cref="ArgumentException">jobKey is null or invalid</exception>
        /// <exception cref="ArgumentException">jobSequence is below 1</exception>
        public ExecutionKey(string jobKey, int jobSequence)
        {
            // Same range rules as the string form; the job key is checked before the sequence, so
            // an invalid job key is the error reported first.
            this.ParseJobKey(jobKey, "Invalid job key in ExecutionKey(string, int).");
            if (jobSequence < 1)
            {
                throw new ArgumentException(string.Format("Invalid job sequence {0} in ExecutionKey(string, int).", jobSequence), "jobSequence");
            }
            this.jobSequence = jobSequence;
        }

        public override string ToString()
        {
            return Key;
        }

        /// <summary>
        /// Hashes the Key text, which two equal ExecutionKey objects always share because it is
        /// built from the same two numbers.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        /// <summary>
        /// Also equals a string that matches Key exactly, such as "1.15"; any other type falls back
        /// to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ExecutionKey)
            {
                ExecutionKey ek = obj as ExecutionKey;
                return ek.jobKeyAsInt == this.jobKeyAsInt && ek.JobSequence == this.JobSequence;
            }

            if (obj is string)
            {
                return (string)obj == this.Key;
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Orders by job number, then by sequence, with null sorting before every key; for example
        /// 1.15 &lt; 2.1 and 2.3 &lt; 2.10, unlike text order.
        /// </summary>
        public int CompareTo(ExecutionKey other)
        {
            if (other == null)
            {
                return 1;
            }
            if (this.jobKeyAsInt < other.jobKeyAsInt)
            {
                return -1;
            }
            if (this.jobKeyAsInt > other.jobKeyAsInt)
            {
                return 1;
            }
            if (this.jobSequence < other.jobSequence)
            {
                return -1;
            }
            if (this.jobSequence > other.jobSequence)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Stores the result in jobKeyAsInt as it parses, trims the input first, and requires a
        /// value of 1 or more, throwing with the given message otherwise.
        /// </summary>
        private void ParseJobKey(string jobKey, string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(jobKey) || !int.TryParse(jobKey.Trim(), out this.jobKeyAsInt))
            {
                throw new ArgumentException(errorMessage, "jobKey");
            }
            if (jobKeyAsInt < 1)
            {
                throw new ArgumentException(errorMessage, "jobKey");
            }
        }
    }

    /// <summary>
    /// Decides, from the new execution's report action and report, which execution reports to send,
    /// whether to merge the previous report into the new one, and which executions to save;
    /// listeners carry out sending and history changes through the three events.
    /// </summary>
    public class ExecutionReportCollator
    {
        public event EventHandler<ExecutionEventArgs> SendReport;
        /// <summary>
        /// Raises SendReport only when a handler is attached; OnGenerateReport and
        /// OnRemoveFromHistory follow the same pattern.
        /// </summary>
        protected virtual void OnSendReport(BackupJobExecution execution)
        {
            if (this.SendReport != null)
            {
                this.SendReport(this, new ExecutionEventArgs(execution));
            }
        }

        public event EventHandler<ReportEventArgs> GenerateReport;
        protected virtual void OnGenerateReport(BackupReport report)
        {
            if (this.GenerateReport != null)
            {
                this.GenerateReport(this, new ReportEventArgs(report));
            }
        }

        public event EventHandler<ExecutionEventArgs> RemoveFromHistory;
        protected virtual void OnRemoveFromHistory(BackupJobExecution execution)
        {
            if (this.RemoveFromHistory != null)
            {
                this.RemoveFromHistory(this, new ExecutionEventArgs(execution));
            }
        }
        

        /// <summary>
        /// Report actions are flags: _sendPrevious sends the older unsent report, _collate merges
        /// the older report into the new one and hides the older one, and _sendNew sends the new
        /// one. Saving is deferred to the finally block, so each flagged execution is saved there
        /// once, even if a handler throws.
        /// </summary>
        public void CollateAndSendReports(BackupJobExecution previousExecution, BackupJobExecution newExecution)
        {
            bool saveHiddenFlagForOldExecution = false;
            bool saveReportPropertiesTonewExecution = false;

            try
            {
                var action = newExecution.RuntimeInstance.ReportAction;

                // Make sure execution reports are sent when backup runs if
                // ReportAction is set to DoNothing but backup failed.
                // If it's set to send previous, there is no current execution report so leave the action as is.
                if (newExecution.BackupReport == null)
                {
                    // Without a new report, only an action of exactly _sendPrevious survives; any
                    // combination, even one containing _sendPrevious, is cleared.
                    if (action != ReportAction._sendPrevious)
                    {
                        action = ReportAction.DoNothing;
                    }
                    Logging.EventLog.LogDebug("ExecutionReportCollator", "newExecution.BackupReport is null. No current report will be sent.");
                }
                else if (newExecution.BackupReport.Status >= BackupReportStatus.Errors)
                {
                    // Relies on the status values being ordered by severity: Errors and every
                    // higher status add the standalone-report flags to whatever action was
                    // configured.
                    action |= ReportAction.SendStandaloneReport;
                }

                // With collation disabled, the computed action is ignored and the new execution is
                // sent straight away.
                if (!newExecution.IsReportCollationEnabled())
                {
                    OnSendReport(newExecution);
                    saveReportPropertiesTonewExecution = true;
                }
                else
                {
                    Logging.EventLog.LogDebug("ExecutionReportCollator", string.Format("Report action is {0} for execution {1} run at {2}", action.ToString(), newExecution.Key, newExecution.RuntimeInstance.StartTime));

                    // collate and/or send
                    if (action == ReportAction.DoNothing)
                    {
                        // Returning here still runs the finally block, but no save flag has been
                        // set yet, so nothing is saved.
                        return;
                    }

                    // send previous report if it wasn't sent yet
                    if ((action & ReportAction._sendPrevious) > 0 && previousExecution != null && !previousExecution.IsReportSent && previousExecution.BackupReport != null)
                    {
                        // Only a previous execution that has a report not yet sent is sent; it is
                        // marked summarised and saved in the finally block, unless the collate
                        // step saves it first.
                        OnSendReport(previousExecution);
                        previousExecution.IsSummarisedReport = true;
                        saveHiddenFlagForOldExecution = true;
                    }

                    // update report
                    if ((action & ReportAction._collate) > 0)
                    {
                        if (previousExecution != null)
                        {
                            // The older execution is hidden and saved right here, which makes the
                            // deferred save redundant, hence its flag is cleared.
                            previousExecution.IsReportHidden = true;
                            previousExecution.SaveSettings();
                            saveHiddenFlagForOldExecution = false;

                            OnRemoveFromHistory(previousExecution);
                        }

                        if (newExecution == null)
                        {
                            Logging.EventLog.LogDebug("ExecutionReportCollator", "newExecution is null");
                        }
                        else if (newExecution.BackupReport == null)
                        {
                            Logging.EventLog.LogDebug("ExecutionReportCollator", "newExecution.BackupReport is null");
                        }
                        // Fallback when there is nothing to merge: the new report, or the previous
                        // one when the new report is missing.
                        BackupReport collatedReport = ((newExecution == null) || (newExecution.BackupReport == null)) ? ((previousExecution == null) ? null : previousExecution.BackupReport) : newExecution.BackupReport;

                        if (previousExecution != null && newExecution != null)
                        {
                            // With both executions present, the engine's collator merges the two
                            // reports and the result takes the new execution's key, replacing the
                            // fallback.
                            collatedReport = newExecution.BackupEngine.ReportCollator.CollateReport(previousExecution.BackupReport, newExecution.BackupReport);
                            collatedReport.Key = newExecution.Key;
                        }
                        
                        // save report back to latest execution
                        if (collatedReport != null && (newExecution.BackupReport == null || collatedReport.ToXml() != newExecution.BackupReport.ToXml()))
                        {
                            // The collated report replaces the new one only when their XML differs
                            // or the new one is missing, and only then is GenerateReport raised,
                            // so an unchanged report is neither saved nor regenerated.
                            newExecution.BackupReport = collatedReport;
                            saveReportPropertiesTonewExecution = true;

                            OnGenerateReport(collatedReport);
                        }
                        else
                        {
                            if (newExecution.BackupReport == null)
                            {
                                Logging.EventLog.LogDebug("ExecutionReportCollator", "After collation, newExecution.BackupReport is null");
                            }
                            else if (collatedReport.ToXml() != newExecution.BackupReport.ToXml())
                            {
                                Logging.EventLog.LogDebug("ExecutionReportCollator", "After collation, newExecution.BackupReport is different from collated report.");
                            }
                        }

                    }

                    // send current report
                    if ((action & ReportAction._sendNew) > 0)
                    {
                        // An action of exactly SendStandaloneReport leaves IsSummarisedReport
                        // untouched; any other action carrying the _sendNew bit marks the report
                        // as summarised.
                        OnSendReport(newExecution);

                        // this flag is only used for collated reports
                        if (action != ReportAction.SendStandaloneReport)
                        {
                            newExecution.IsSummarisedReport = true;
                        }
                            
                        saveReportPropertiesTonewExecution = true;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the DoNothing return and exceptions thrown by
                // event handlers.
                if (saveHiddenFlagForOldExecution)
                {
                    previousExecution.SaveSettings();
                }
                if (saveReportPropertiesTonewExecution)
                {
                    newExecution.SaveSettings();
                }
            }
        }
    }

    /// <summary>
    /// Carries the execution to SendReport and RemoveFromHistory handlers; the readonly field is
    /// fixed at construction.
    /// </summary>
    public class ExecutionEventArgs : EventArgs
    {
        public readonly BackupJobExecution Execution;

        public ExecutionEventArgs(BackupJobExecution execution)
        {
            this.Execution = execution;
            return;
        }
    }

    /// <summary>
    /// Carries a collated report to GenerateReport handlers; the readonly field is fixed at
    /// construction.
    /// </summary>
    public class ReportEventArgs : EventArgs
    {
        public readonly BackupReport Report;

        public ReportEventArgs(BackupReport report)
        {
            this.Report = report;
            return;
        }
    }

    /// <summary>
    /// Reads the progress file that an ExecutorMonitorWriter with the same key saves, located
    /// through ExecutorMonitorSettings.GetFullPath.
    /// </summary>
    public class ExecutorMonitorReader
    {
        private string key = "";

        public ExecutorMonitorReader(string key)
        {
            this.key = key;
        }

        public bool FileExists
        {
            get { return WelmeVio.IO.FileRoutines.Exists(ExecutorMonitorSettings.GetFullPath(key)); }
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, but does throw when its directory is
        /// missing.
        /// </summary>
        public void DeleteOldFile()
        {
            System.IO.File.Delete(ExecutorMonitorSettings.GetFullPath(key));
        }

        public ExecutorMonitorSettings LoadFile()
        {
            return ExecutorMonitorSettings.LoadFromFile(key);
        }

        /// <summary>
        /// Polls the file once a second, passing each changed Progress value to progress and
        /// restarting the idle count. Returns the first loaded state marked Completed; otherwise,
        /// once the timeout passes with no change, returns one last load whose Completed the caller
        /// must check. Example: with 30 seconds the loop keeps loading while idle time is 0 to
        /// 30000 ms, so 31 polls follow the last change before the final load.
        /// </summary>
        public ExecutorMonitorSettings WaitForCompletion(IProgress<int> progress, int timeoutInSecondsSinceProgressUpdate)
        {
            const int CHECK_INTERVAL_MSEC = 1000;
            int timeIdleSoFar = 0;
            // Starting at -1 makes any first loaded value other than -1 count as a change, which
            // reports it and resets the idle count.
            int lastProgress = -1;

            while (timeIdleSoFar <= timeoutInSecondsSinceProgressUpdate * CHECK_INTERVAL_MSEC)
            {
                ExecutorMonitorSettings settings = LoadFile();

                if (lastProgress != settings.Progress)
                {
                    lastProgress = settings.Progress;
                    progress.Report(lastProgress);
                    timeIdleSoFar = 0;
                }

                if (settings.Completed)
                {
                    return settings;
                }

                System.Threading.Thread.Sleep(CHECK_INTERVAL_MSEC);

                timeIdleSoFar += CHECK_INTERVAL_MSEC;
            }
            return LoadFile();
        }
    }

    /// <summary>
    /// Persisted state of one monitored operation, stored per key in a .config file under the
    /// ExecutorMonitor folder of the temp path; the fields marked Setting are the ones written and
    /// read back.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.RecordPath, StoreType.Content, "temp\\ExecutorMonitor", false)]
    public class ExecutorMonitorSettings : SettingsBase
    {
        [Setting]
        private bool succeeded;
        [Setting]
        private bool completed;
        [Setting]
        private int progress;
        [Setting]
        private int processId;
        [Setting]
        private string details = String.Empty;
        [Setting]
        private DateTime startedUTC = System.DateTime.MinValue;

        public bool Succeeded
        {
            get { return succeeded; }
            set { succeeded = value; }
        }

        public bool Completed
        {
            get { return completed; }
            set { completed = value; }
        }

        public int ProcessId
        {
            get { return processId; }
            set { processId = value; }
        }

        public DateTime StartedUTC
        {
            get { return startedUTC; }
            set { startedUTC = value; }
        }

        /// <summary>
        /// False when ProcessId was never set (0); otherwise true while less than timeSpan has
        /// passed since StartedUTC. Only the recorded values are checked, not whether that process
        /// still runs.
        /// </summary>
        public bool RunningNoLongerThan(TimeSpan timeSpan)
        {
            if (this.ProcessId == 0)
            {
                return false;
            }

            return DateTime.UtcNow - this.StartedUTC < timeSpan;
        }

        /// <summary>
        /// Identifies the record and picks its file through GetFileName; for example, key "abc"
        /// maps to "abc.config".
        /// </summary>
        [KeySetting]
        private string key = "";
        public string Key
        {
            get { return key ?? ""; }
            set
            {
                key = value;
            }
        }

        public string Details
        {
            get { return this.details ?? ""; }
            set
            {
                // Stored text passes through SanitizeForXml so the record can be written as XML.
                this.details = WelmeVio.Text.StringHelper.SanitizeForXml(value);
            }
        }

        public static string GetFileName(string key)
        {
            return key + ".config";
        }

        public static string GetDirectory()
        {
            return System.IO.Path.Combine(Preferences.BasicPreferences.GetInstance().TempPath, "ExecutorMonitor");
        }

        public static string GetFullPath(string key)
        {
            return System.IO.Path.Combine(GetDirectory(), GetFileName(key));
        }

        public int Progress
        {
            get
            {
                return progress;
            }

            set
            {
                progress = value;
            }
        }

        private ExecutorMonitorSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Sets the key and then fills the record through Load; the serializer uses the private
        /// constructor instead.
        /// </summary>
        public ExecutorMonitorSettings(string key)
        {
            Load(key);
        }

        public static ExecutorMonitorSettings LoadFromFile(string key)
        {
            return new ExecutorMonitorSettings(key);
        }

        public void SaveSettings()
        {
            base.SaveSettings();
        }

        /// <summary>
        /// The key has to be set before loading, since it selects the file that is read.
        /// </summary>
        private void Load(string key)
        {
            this.key = key;
            this.LoadSettingsDirectFromFile();
        }
    }

    /// <summary>
    /// Provides a progress reporter for monitoring an operation.
    /// </summary>
    public class ExecutorMonitorWriter : IProgress<int>
    {
        private ExecutorMonitorSettings settings;

        public ExecutorMonitorWriter(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            // Start time and process id are set in memory only; they reach the file with the first
            // Report or completion call, which is when RunningNoLongerThan can see them.
            settings = new ExecutorMonitorSettings(key) { StartedUTC = DateTime.UtcNow, ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id };
        }

        /// <summary>
        /// Each call saves the whole record, so every progress value costs one file write; the
        /// reader notices only values that differ from the last one it saw.
        /// </summary>
        public void Report(int progress)
        {
            settings.Progress = progress;
            settings.SaveSettings();
        }

        /// <summary>
        /// Marks completion without touching Succeeded or Progress, so WaitForCompletion returns
        /// with those at their current values and the error text in Details.
        /// </summary>
        public void CompletedWithError(string error)
        {
            settings.Completed = true;
            settings.Details = error;
            settings.SaveSettings();
        }

        /// <summary>
        /// Successful completion forces Progress to 100 and clears Details before the save.
        /// </summary>
        public void Completed()
        {
            settings.Completed = true;
            settings.Succeeded = true;
            settings.Progress = 100;
            settings.Details = "";
            settings.SaveSettings();
        }
    }


    /// <summary>
    /// Process-wide list of running backup executions, created once by the static constructor;
    /// copies of the object forward their calls to that instance. Finished executions are pruned
    /// lazily by Refresh whenever the list or the concurrency state is read.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ConfigurationWithChildClasses)]
    public class JobQueue
    {
        private static JobQueue instance;
        
        static JobQueue()
        {
            instance = new JobQueue();
        }
        
        [NonSetting]
        private object syncRoot;

        [NonSetting]
        private List<BackupJobExecution> runningJobExecutions;

        /// <summary>
        /// Per execution key, whether its job allowed parallel execution; ConcurrentBackupRunning
        /// is true while any entry is true.
        /// </summary>
        [NonSetting]
        private Dictionary<string, bool> concurrentBackupEnabled; // <key, was concurrently enabled>

        private JobQueue()
        {
            this.runningJobExecutions = new List<BackupJobExecution>();
            this.syncRoot = new object();
            concurrentBackupEnabled = new Dictionary<string, bool>();
        }

        public static JobQueue Instance 
        { 
            get { return instance; }
        }

        /// <summary>
        /// Prunes finished executions, then returns a copy so callers can iterate while the list
        /// changes; each read also writes a verbose log entry.
        /// </summary>
        public BackupJobExecution[] RunningJobExecutions
        {
            get
            {
                if (this != instance)
                {
                    return instance.RunningJobExecutions;
                }
                
                Refresh();
                
                BackupJobExecution[] executions = this.runningJobExecutions.ToArray();
                LogExecutionsList( executions, "RunningJobExecutions returning: " );
                
                return executions;
            }
        }

        /// <summary>
        /// Goes through RunningJobExecutions, so it prunes and logs as well, yielding one entry per
        /// running execution, duplicates included.
        /// </summary>
        public BackupEngineType[] BackupEngineTypes
        {
            get
            {
                var types = RunningJobExecutions.Select(execution => execution.BackupEngine.BackupEngineType);
                return types.ToArray();
            }
        }

        public bool ConcurrentBackupRunning
        {
            get
            {
                // Refreshing first drops the flags of executions that have ended.
                this.Refresh();

                return concurrentBackupEnabled.ContainsValue(true);
            }
        }

        /// <summary>
        /// Appends without a concurrency entry and without the duplicate check that
        /// ProcessJobExecution makes, so such an execution never counts toward
        /// ConcurrentBackupRunning.
        /// </summary>
        public void AddRunningJobExecution(BackupJobExecution execution)
        {
            this.runningJobExecutions.Add(execution);
        }

        /// <summary>
        /// Removes executions whose status is Cancelled, Completed or Died, matching by key, so
        /// every list entry sharing such a key goes, and then drops their concurrency flags. The
        /// list is logged before and after only when something is removed.
        /// </summary>
        private void Refresh()
        {
            if (this != instance)
            {
                instance.Refresh();
                return;
            }

            lock (syncRoot)
            {
                List<string> keysToDelete = runningJobExecutions
                    .Where(execution => execution.CurrentStatus == BackupExecutionStatus.Cancelled
                        || execution.CurrentStatus == BackupExecutionStatus.Completed
                        || execution.CurrentStatus == BackupExecutionStatus.Died)
                    .Select(execution => execution.Key).ToList();

                //SR: SL5082
                //
                // When executions are removed from the current list, record the current list
                // of executions, and the list of keys that will be removed via the RemoveAll call below.
                //
                if ( keysToDelete.Count > 0 )
                {
                    LogCurrentExecutions( string.Format( "Refresh removing {0} entries - before removal ...", keysToDelete.Count ) );
                }
                
                this.runningJobExecutions.RemoveAll( execution => keysToDelete.Contains( execution.Key ) );
                                    
                if ( keysToDelete.Count > 0 )
                {
                    // Record what's left for comparison.
                    LogCurrentExecutions( "Finished refresh" );
                }

                foreach (string key in keysToDelete)
                {
                    if (concurrentBackupEnabled.ContainsKey(key))
                    {
                        concurrentBackupEnabled.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a new Job Execution if the Job is scheduled to run immediately.
        /// 
        /// If the Job is scheduled to run at a later time, then set the job to a waiting state.
        /// </summary>
        public BackupJobExecution ProcessJobExecution(BackupJob jobToAction, DateTime scheduleTime)
        {
            if (this != instance)
            {
                return instance.ProcessJobExecution(jobToAction, scheduleTime);
            }

            // Refresh takes the same lock again, which Monitor allows, so pruning and adding the
            // new execution happen as one step.
            lock (syncRoot)
            {
                EventLog.LogDebugVerbose("JobQueue", "Job Queue Content", string.Format("Starting execution of job {0}", jobToAction.Key));
                BackupJobExecution execution = null;

                this.Refresh();
                // Execute decides whether the job starts now or waits; only an execution that
                // reports running is tracked, added once, along with its job's parallel-execution
                // setting.
                execution = jobToAction.RuntimeState.Execute(scheduleTime);
                if (execution.CurrentStatus.IsRunning)
                {
                    EventLog.LogDebugVerbose("JobQueue", "Job is started! " + execution.Key);
                    if (!this.runningJobExecutions.Contains(execution))
                    {
                        EventLog.LogDebugVerbose("JobQueue", "Not in job queue yet, added execution to queue : " + execution.Key);
                        this.runningJobExecutions.Add(execution);
                        concurrentBackupEnabled[execution.Key] = jobToAction.EnableParallelExecution;
                    }
                }
                else
                {
                    EventLog.LogDebugVerbose("JobQueue", "Job is queue! " + execution.Key);
                }
                LogCurrentExecutions(string.Format("Done processing running for job {0}", execution.Key));

                return execution;
            }
        }

        /// <summary>
        /// Removes an ended execution at once instead of waiting for the next Refresh; an unknown
        /// key changes nothing.
        /// </summary>
        public void SignalJobExecutionEnded(string executionKey)
        {
            if (this != instance)
            {
                instance.SignalJobExecutionEnded(executionKey);
                return;
            }

            lock (syncRoot)
            {
                LogCurrentExecutions(string.Format("SignalJobExecutionEnded - removing job {0}", executionKey));
                // Removes the execution from the list and drops its concurrency flag.
                this.runningJobExecutions.RemoveAll(execution => execution.Key == executionKey);
                concurrentBackupEnabled.Remove(executionKey);
                LogCurrentExecutions(string.Format("SignalJobExecutionEnded - removed job {0}", executionKey));
            }
        }

        //SR: SL5082
        private void LogCurrentExecutions( string msg )
        {
            // Logs a snapshot of the shared list under the given message.
            if ( this != instance )
            {
                instance.LogCurrentExecutions( msg );
            
                return;
            }
            
            BackupJobExecution[] executions = this.runningJobExecutions.ToArray();
            LogExecutionsList( executions, msg );
        }

        /// <summary>
        /// Builds one log line listing each execution with its position, creation date, status, key
        /// and job name.
        /// </summary>
        private void LogExecutionsList( BackupJobExecution[] executions, string msg )
        {
            string query = msg + "...  Executions in queue = ";
            int idx = 0;
            foreach ( BackupJobExecution execution in executions )
            {
                query += string.Format( "     Execution {0}:  Created {1}, Status {2}, Key {3}, Name {4}",
                    idx++, execution.CreateDate, execution.CurrentStatus, execution.Key, execution.JobName );
            }

            EventLog.LogDebugVerbose( "JobQueue", "Job Queue Content", query );
        }
    }
    
    
    /// <summary>
    /// Strings used by the Job Service. The Job Service will be used both on the client and the server.
    /// </summary>
    [Serializable]
    public class JobServiceStrings
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
        public static string lsTrialExpiredSubject = "Backups will not be attempted on {0} because your PrineRex trial has expired";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
        public static string lsTrialExpiredMessagePlain = "Backups will not be attempted on {0} because your trial period for PrineRex has expired. To continue using PrineRex, please purchase a license from your reseller, or visit https://www.vendor.example/";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
        public static string lsTrialWarningSubject = "PrineRex trial on {0} is almost over";

        /// <summary>
        /// Two placeholders, {0} and {1}, so string.Format needs both arguments.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.FormatString)]
        public static string lsTrialWarningMessagePlainFormat = "Your trial of PrineRex on {0} will end in {1} days. To continue using PrineRex, you must purchase a license. Please ask your reseller, or visit https://www.vendor.example/";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.FormatString)]
        public static string lsSendingNotificationForJobFormat = "Sending '{0}' for job '{1}'";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.FormatString)]
        public static string lsPollingNotificationForJobFormat = "Polling '{0}' for job '{1}'";

        [LocalizedSetting]
        public static string lsConfigurationCorruptionCorrected = "A configuration corruption was detected and automatically corrected. Please check your jobs settings carefully, as deleted jobs may have reappeared.";

        [LocalizedSetting]
        public static string lsInvalidExecutionReport = "Invalid execution report in execution report upload request";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
        public static string lsExecutionReportNotUploadedForUnsubscribedJob = "Execution report for job '{0}' cannot be uploaded to Centralized Monitoring because the job is not monitored.";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationType.NumberOfArguments)]
        public static string lsExecutionReportNotUploadedForDletedJob = "Execution report for job {0} cannot be uploaded to Centralized Monitoring because the job was deleted.";

        /// <summary>
        /// A constant rather than a LocalizedSetting, so the folder name stays the same in every
        /// language.
        /// </summary>
        public const string ArchiveSubfolderName = "baarchive";

        /// <summary>
        /// Runs before the first use of any static member and loads localized values for the fields
        /// marked LocalizedSetting.
        /// </summary>
        static JobServiceStrings()
        {
            LocalizedSettings.Load(typeof(JobServiceStrings));
        }
    }

    /// <summary>
    /// Event data for a list change: the affected items and the kind of change, both fixed at
    /// construction.
    /// </summary>
    public class ListChangedEventArgs<T> : EventArgs
    {
        public IEnumerable<T> Items { get; private set; }
        public DataListChangeType ChangeType { get; private set; }

        public ListChangedEventArgs(IEnumerable<T> items, DataListChangeType changeType)
        {
            Items = items;
            ChangeType = changeType;
        }
    }

}
