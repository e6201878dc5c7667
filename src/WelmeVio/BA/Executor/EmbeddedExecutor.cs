using System;

using System.Collections;

using WelmeVio.Activities;
using WelmeVio.Activities.RemoteWrappers;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Executor
{
	[Serializable]
	public class EmbeddedExecutor : ExecutorBase
	{
		#region properties

		private ArrayList reportSections;
		private ActivityCollection activity;

		public BackupReportSection[] ReportSections
		{
			get
			{
				// Returns a new array on each call, so callers get a snapshot and changes to it do
				// not affect the stored list.
				return (BackupReportSection[])reportSections.ToArray(typeof(BackupReportSection));
			}
		}

		#endregion

		#region constructors

		public EmbeddedExecutor(IEmbeddedEngine engine, RuntimeInstance runtimeInstance,
													BackupDestinations.GenericMedium medium, OpenFileSettings openFileSettings,
													string jobKey, string jobName, int jobSequence, ActivityCollection embeddedActivity)
			 : base(runtimeInstance, engine.Destination, medium, engine as BackupEngines.BackupEngine, engine.Selections,
																	openFileSettings, jobKey, jobName, jobSequence)
		{
			this.reportSections = new ArrayList();
			this.activity = embeddedActivity;
		}

		#endregion

		#region protected and private methods

		protected override void AddReportSection(BackupReportSection section)
		{
			this.reportSections.Add(section);
		}

		protected override void SetupDictionaryProviders()
		{
			// Only the key, sequence and name are set, which is just enough to register as a
			// dictionary provider. All other members are left null.
			BackupJobExecution execution = new BackupJobExecution(this.jobKey, this.jobSequence, this.jobName, null, null, null, null, null, null, null, null, null, null);

			this.dictionary.RegisterDictionaryClient(execution, true);

			base.SetupDictionaryProviders();
		}

		protected override ActivityCollection CreateActivity()
		{
			// Returns the caller's activity collection unchanged. Since it is not created here,
			// FinaliseActivity does not register it.
			return this.activity;
		}

		protected override void FinaliseActivity()
		{
			// noop
		}

		protected override bool PreExecute()
		{
			// Embedded, the activity and status won't be visible as the backup scheme
			// report information isn't visible, however we need to be able to send it
			// to the monitor, so we do.
			this.activity.Start();

			return true;
		}

		protected override void PostExecute(DateTime endDateTime)
		{
			// Embedded, the activity and status won't be visible as the backup scheme
			// report information isn't visible, however we need to be able to send it
			// to the monitor, so we do.
			this.activity.End(BackupEngine.GetActivityStatusForReport(this.ReportSections), endDateTime);
		}

		#endregion

		#region public methods

		public static EmbeddedExecutor SetupEmbedded(IEmbeddedEngine engine, RuntimeInstance parentInstance,
																					  EmbeddedScheme scheme,
																					  string jobKey, string jobName, int jobSequence,
																					  ActivityCollection embeddedActivity)
		{
			// The runtime instance is derived from the parent's, and the medium must come from
			// that derived instance, so this order matters.
			RuntimeInstance runtimeInstance = scheme.GetRuntimeInstance(parentInstance);
			BackupDestinations.GenericMedium medium = scheme.GetGenericMediumForRuntimeInstance(runtimeInstance);

			// Passes null open-file settings, which means embedded runs never supply their own.
			EmbeddedExecutor result = new EmbeddedExecutor(engine, runtimeInstance, medium, null,
																										 jobKey, jobName, jobSequence, embeddedActivity);
			// Initialize must run before the executor is handed back to the caller.
			result.Initialize();

			return result;
		}

		#endregion methods
	}
}
