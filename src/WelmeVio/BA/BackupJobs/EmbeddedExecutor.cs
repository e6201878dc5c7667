/*
 * Runs a backup engine as a job nested inside another run. It reuses an activity collection
 * supplied by the caller instead of building its own, and starts and ends that activity around
 * execution. Report sections are kept in memory so the caller can read them through
 * ReportSections. SetupEmbedded derives the runtime instance and medium from the embedded scheme,
 * builds the executor and calls Initialize, so the returned object is ready for Run.
 */
using System;
using System.Collections;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Activities;
using IDesign.Threading;

namespace WelmeVio.BA.BackupJobs
{
    /// <summary>
    /// Summary description for EmbeddedExecutor.
    /// </summary>
    [Serializable]
    public class EmbeddedExecutor : ExecutorBase
    {
        /// <summary>
        /// Copies the collected sections into a new typed array on every read; PostExecute uses it
        /// to work out the final activity status.
        /// </summary>
        public BackupReporting.BackupReportSection[] ReportSections {get {return (BackupReporting.BackupReportSection[])reportSections.ToArray(typeof(BackupReporting.BackupReportSection));}}

        /// <summary>
        /// Filled only by AddReportSection, in the order the base executor reports sections.
        /// </summary>
        private ArrayList reportSections;

        /// <summary>
        /// Supplied by the caller; CreateActivity hands it back so Initialize adds every step into
        /// this collection.
        /// </summary>
        private ActivityCollection activity;

        public EmbeddedExecutor(
            BackupEngines.IEmbeddedEngine engine,
            BackupSchemes.RuntimeInstance runtimeInstance,
            BackupDestinations.GenericMedium medium,
            string jobKey,
            string jobName,
            int jobSequence,
            ActivityCollection embeddedActivity)
            : base(runtimeInstance, engine.Destination, medium, (engine as BackupEngines.BackupEngine), engine.Selections, null, jobKey, jobName, jobSequence)
        {
            this.reportSections = new ArrayList();
            this.activity = embeddedActivity;
        }

        protected override void AddReportSection(BackupReporting.BackupReportSection section)
        {
            reportSections.Add(section);
        }

        protected override void SetupDictionaryProviders()
        {
            // Registers a job execution record that carries only key, sequence and name, before
            // the base registers the runtime instance and any linked medium.
            BackupJobExecution backupJobExecution = new BackupJobExecution(jobKey, jobSequence, jobName, null, null, null, null, null, null, null, null, null, null);
            dictionary.RegisterDictionaryClient(backupJobExecution, true);

            base.SetupDictionaryProviders();
        }

        protected override ActivityCollection CreateActivity()
        {
            return activity;
        }
        /// <summary>
        /// The embedded activity is started and ended only by PreExecute and PostExecute, so
        /// nothing is done here.
        /// </summary>
        protected override void FinaliseActivity()
        {
            // do nothing
        }

        /// <summary>
        /// Always returns true, so Run calls Execute every time once the activity has started.
        /// </summary>
        protected override bool PreExecute()
        {
            activity.Start();
            return true;
        }

        protected override void PostExecute()
        {
            // The status is derived from every section gathered during the run, including the
            // engine's sections appended in RunEngineWorkflow's finally block.
            activity.End(BackupEngines.BackupEngine.GetActivityStatusForReport(this.ReportSections));
        }
        
        public static EmbeddedExecutor SetupEmbedded(BackupEngines.IEmbeddedEngine engine, BackupSchemes.RuntimeInstance parentInstance, BackupSchemes.EmbeddedScheme scheme, string jobKey, string jobName, int jobSequence, ActivityCollection embeddedActivity)
        {
            BackupSchemes.RuntimeInstance runtimeInstance = scheme.GetRuntimeInstance(parentInstance);
            // Needs the runtime instance from the previous line, so the two calls cannot be
            // swapped.
            BackupDestinations.GenericMedium medium = scheme.GetGenericMediumForRuntimeInstance(runtimeInstance);

            EmbeddedExecutor ee = new EmbeddedExecutor(engine, runtimeInstance, medium, jobKey, jobName, jobSequence, embeddedActivity);
            // Must run before Run: it registers dictionary clients, sets up the engine and builds
            // the steps into embeddedActivity.
            ee.Initialize();
            return ee;
        }
    }
}
