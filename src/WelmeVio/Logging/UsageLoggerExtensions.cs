/*
 * Turns a saved backup job into short text fields for usage logging: selection tags, destination
 * type names, engine type and schedule type. It passes these to three wizard loggers through
 * matching LogNewJobSave extension methods. The configuration begin and end extensions report
 * activation state, whether the CryptoSafeGuard scanner is enabled and the job count. Each value
 * is read from its global source at the moment of the call.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Poller;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using static WelmeVio.Replicator.VssFactory;

namespace WelmeVio.Logging
{
    public static class UsageLoggerExtensions
    {
        /// <summary>
        /// Returns the tags joined with '+' in a fixed order: files, mailboxes, system parts, SQL,
        /// then VSS writers. A collection that implements several selection interfaces adds several
        /// tags; files plus system state gives "FilesAndFolders+SystemState".
        /// </summary>
        public static string JobSelectionsForLogging(SelectionsCollection jobSelections)
        {
            var jobSelectionsForUsageLogging = new List<string>();
            // With no active selections no type checks run, and the result is an empty string. It
            // is also empty when no interface matches.
            if (jobSelections.HasActiveSelections())
            {
                var fileSelectionsCollection = jobSelections as IFileSelectionsCollection;
                if (fileSelectionsCollection != null && fileSelectionsCollection.FileSelections.HasActiveSelections)
                {
                    jobSelectionsForUsageLogging.Add("FilesAndFolders");
                }

                var exchangeSelectionsCollection = jobSelections as IExchangeSelectionsCollection;
                if (exchangeSelectionsCollection != null && exchangeSelectionsCollection.ExchangeSelections.HasActiveSelections)
                {
                    jobSelectionsForUsageLogging.Add("Mailboxes");
                }

                var systemSelectionsCollection = jobSelections as ISystemSelectionsCollection;
                if (systemSelectionsCollection != null && systemSelectionsCollection.SystemSelections.HasActiveSelections)
                {
                    // Each of the three system flags adds its own tag independently, so up to
                    // three tags can come from system selections.
                    if (systemSelectionsCollection.SystemSelections.BareMetal)
                    {
                        jobSelectionsForUsageLogging.Add("BareMetal");
                    }
                    if (systemSelectionsCollection.SystemSelections.SystemState)
                    {
                        jobSelectionsForUsageLogging.Add("SystemState");
                    }
                    if (systemSelectionsCollection.SystemSelections.ASR)
                    {
                        jobSelectionsForUsageLogging.Add("ASR");
                    }
                }

                var sqlSelectionsCollection = jobSelections as ISQLSelectionsCollection;
                if (sqlSelectionsCollection != null && sqlSelectionsCollection.SQLSelections.HasActiveSelections)
                {
                    jobSelectionsForUsageLogging.Add("SQLServers");
                }

                var vssSelectionsCollection = jobSelections as IVssSelectionsCollection;
                if (vssSelectionsCollection != null && vssSelectionsCollection.VssSelections.HasActiveSelections)
                {
                    // Only writers in ExplicitlySelectedWriters count, and each of the four writer
                    // groups adds at most one tag.
                    if (vssSelectionsCollection.VssSelections.ExplicitlySelectedWriters.Contains(VssApplicationSupport.WriterGuids.HyperV))
                    {
                        jobSelectionsForUsageLogging.Add("VSS.LocalHyperV");
                    }
                    if (vssSelectionsCollection.VssSelections.ExplicitlySelectedWriters.Contains(VssApplicationSupport.WriterGuids.Exchange))
                    {
                        jobSelectionsForUsageLogging.Add("VSS.Exchange");
                    }
                    // Either cluster shared volume writer maps to the one VSS.CSVHyperV tag, so
                    // having both selected still adds it once.
                    if (vssSelectionsCollection.VssSelections.ExplicitlySelectedWriters.Contains(VssApplicationSupport.WriterGuids.ClusterSharedVolumeVSSWriter) ||
                        vssSelectionsCollection.VssSelections.ExplicitlySelectedWriters.Contains(VssApplicationSupport.WriterGuids.WS2012CSV))
                    {
                        jobSelectionsForUsageLogging.Add("VSS.CSVHyperV");
                    }
                    if (vssSelectionsCollection.VssSelections.ExplicitlySelectedWriters.Contains(VssApplicationSupport.WriterGuids.SQL))
                    {
                        jobSelectionsForUsageLogging.Add("VSS.SQL");
                    }
                }
            }
            return String.Join("+", jobSelectionsForUsageLogging);
        }

        public static string JobDestinationForLogging(BackupDestination dest)
        {
            // Runtime type names are logged. When the inner destination's type differs, its name
            // comes first: inner type A wrapped by B gives "A+B". The same type on both gives just
            // that one name.
            var jobDestination = dest.GetType().Name;
            var jobInnerDestination = dest.InnerDestination.GetType().Name;
            if (jobDestination != jobInnerDestination)
            {
                jobDestination = jobInnerDestination + "+" + jobDestination;
            }
            return jobDestination;
        }   

        public static void LogNewJobSave(this UsageNewJobWizardLogger logger, BackupJob savedJob)
        {
            var jobId = savedJob.Key;
            // The job type is the runtime class name of the backup engine, and the schedule is the
            // class name of the destination's backup scheme.
            var jobType = savedJob.BackupEngine.GetType().Name;
            var jobSources = JobSelectionsForLogging(savedJob.Selections);
            var jobDests = JobDestinationForLogging(savedJob.Destination);
            var jobSchedule = savedJob.Destination.BackupScheme.GetType().Name;

            // Joining a one-element array returns jobSources unchanged, so the selections string
            // passes through as built.
            logger.LogNewJobSave(jobId, jobType, String.Join("+", new[] { jobSources }), jobDests, jobSchedule);
        }

        /// <summary>
        /// Collects the same fields as the new-job wizard overload and also forwards the caller's
        /// runNow flag.
        /// </summary>
        public static void LogNewJobSave(this UsageWelcomeWizardLogger logger, BackupJob savedJob, bool runNow)
        {
            var jobId = savedJob.Key;
            var jobType = savedJob.BackupEngine.GetType().Name;
            var jobSources = JobSelectionsForLogging(savedJob.Selections);
            var jobDests = JobDestinationForLogging(savedJob.Destination);
            var jobSchedule = savedJob.Destination.BackupScheme.GetType().Name;

            logger.LogNewJobSave(jobId, jobType, String.Join("+", new[] { jobSources }), jobDests, jobSchedule, runNow);
        }

        public static void LogNewJobSave(this UsageWFHQuickJobWizardLogger logger, BackupJob savedJob, bool runNow)
        {
            var jobId = savedJob.Key;
            var jobType = savedJob.BackupEngine.GetType().Name;
            var jobSources = JobSelectionsForLogging(savedJob.Selections);
            var jobDests = JobDestinationForLogging(savedJob.Destination);
            var jobSchedule = savedJob.Destination.BackupScheme.GetType().Name;

            logger.LogNewJobSave(jobId, jobType, String.Join("+", new[] { jobSources }), jobDests, jobSchedule, runNow);
        }
        
        public static void LogConfigurationBegin(this UsageConfigurationLogger logger)
        {
            // The three values are read again at call time, so Begin and End can report different
            // states if they changed in between.
            logger.LogConfigurationBegin(Activated, CsgEnabled, JobCount);
        }

        public static void LogConfigurationEnd(this UsageConfigurationLogger logger)
        {
            logger.LogConfigurationEnd(Activated, CsgEnabled, JobCount);
        }

        private static bool Activated
        {
            get { return ActivationManager.GetInstance().IsActivated; }
        }

        private static bool CsgEnabled
        {
            get { return BasicPreferences.GetInstance().IsCryptoSafeGuardScannerEnabled; }
        }

        private static int JobCount
        {
            // Counts every job the cache returns, calling GetJobs again on each read.
            get { return JobCache.Instance.GetJobs().Length; }
        }
    }
}
