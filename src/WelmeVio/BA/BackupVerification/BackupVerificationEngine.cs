using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Core;
using WelmeVio.BA.Licensing;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Diagnostics;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Statistics;
using WelmeVio.Traverser.BackupSelections;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupVerification
{
	/// <summary>
	/// The engine of a verification job: it takes the latest backup of the job it depends on (its
	/// backup job selection), has the verifier registered for that job's engine check the files
	/// in it within the job's scopes (a random share of the files, a time limit), and reports the
	/// result.
	/// </summary>
	[ClassSetting(ClassSectionType.BackupEngine)]
	[Serializable]
	public class BackupVerificationEngine : BackupEngine, IBackupVerificationEngine
	{
		[LocalizedSetting]
		static string lsName = "Backup verification";
		[LocalizedSetting]
		static string lsShortDescription = "Verifies the files of another job's latest backup";
		[LocalizedSetting]
		static string lsLicenseStep = "License check";
		[LocalizedSetting]
		static string lsVerifyStep = "Verify backup";
		[LocalizedSetting]
		static string lsNoParentJob = "The job has no backup job to verify";
		[LocalizedSetting]
		static string lsNoBackup = "Job '{0}' has no backup to verify";
		[LocalizedSetting]
		static string lsNoVerifier = "The backups of job '{0}' can not be verified";

		private const string LicenseStepKey = "BackupVerificationLicense";
		private const string VerifyStepKey = "BackupVerificationVerify";

		[Setting]
		private BackupVerificationRandomFilesScope randomFilesScope = new BackupVerificationRandomFilesScope();
		[Setting]
		private BackupVerificationTimeLimitingScope timeLimitingScope = new BackupVerificationTimeLimitingScope();

		[NonSetting] private BackupVerificationEngineCapabilities capabilities;
		[NonSetting] private BackupDestination destination;
		[NonSetting] private BackupJobSelectionsCollection selections;
		[NonSetting] private string executionKey;
		[NonSetting] private int sequenceNumber;
		[NonSetting] private ActivityCollection myActivities;
		[NonSetting] private Queue mySteps;
		[NonSetting] private BackupVerificationReports reports;

		static BackupVerificationEngine()
		{
			LocalizedSettings.Load(typeof(BackupVerificationEngine));
		}

		public BackupVerificationEngine()
		{
		}

		public BackupVerificationEngine(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override BackupEngineType BackupEngineType
		{
			get { return BackupEngineType.BackupVerificationEngine; }
		}

		/// <summary>
		/// The seconds the verification may go without progress before its watchdog reports it.
		/// </summary>
		protected virtual int HeartbeatTimeoutSecondsDefault
		{
			get { return 300; }
		}

		protected virtual BackupVerificationEngineStatus CreateStatus(string executionKey)
		{
			return new BackupVerificationEngineStatus(executionKey);
		}

		/// <summary>
		/// Prepares the verifier before it runs; this engine logs which verifier checks the backup.
		/// </summary>
		protected virtual void ConfigureVerifier(IBackupVerifier verifier)
		{
			LogDebug("Verifier", verifier.GetType().FullName);
		}

		protected virtual ICloudLimiterRequestsStats ExtractProgressStats(IProgressInfo2 progress)
		{
			if (progress == null || progress.RequestsStatsFunc == null)
			{
				return null;
			}
			return progress.RequestsStatsFunc();
		}

		public IEnumerable<IBackupVerificationScope> GetBackupVerificationScope()
		{
			return new IBackupVerificationScope[] { randomFilesScope, timeLimitingScope };
		}

		#region Setup and workflow

		public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
		{
			this.destination = destination;
			this.selections = selectionsCollection as BackupJobSelectionsCollection;
			this.sequenceNumber = backupJobSeqNumber;
			this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
			this.JobKey = backupJobKey;
			this.reports = new BackupVerificationReports();
		}

		public override void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			myActivities = root.AddActivityCollection(key, description);
			mySteps = new Queue();
			mySteps.Enqueue(new GenericStep(StepLicenseCheck));
			mySteps.Enqueue(new GenericStep(StepVerify));
			foreach (GenericStep step in mySteps)
			{
				step(myActivities, StepCommand.SetupActivity);
			}
		}

		public override void ExecuteWorkflow(bool skip)
		{
			((Activity)myActivities).Start();
			ExceptionSection exceptionSection = null;
			ExecuteWorkflowSteps(skip, myActivities, mySteps, BackupConditionEnum.UNHANDLED_EXCEPTION_BACKUP_VERIFICATION_ENGINE, ref exceptionSection);
			if (exceptionSection != null)
			{
				reports.Exceptions = Maybe<ExceptionSection>.Just(exceptionSection);
			}
			((Activity)myActivities).End(skip ? ActivityStatus.Skipped : GetActivityStatusForReport(BackupReportSections));
		}

		private bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
		{
			Activity activity;
			if (ProcessAtomicStep(root, stepCommand, LicenseStepKey, lsLicenseStep, out activity))
			{
				return true;
			}
			if (IsLicensed(true, destination))
			{
				activity.End(ActivityStatus.Success);
				return true;
			}
			LicenseSection licenseSection = new LicenseSection();
			licenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.LICENSE_MISSING_BACKUP_VERIFICATION_ENGINE, string.Empty, lsLicenseStep));
			reports.LicenseSection = Maybe<LicenseSection>.Just(licenseSection);
			FinaliseActivity(activity, licenseSection.Status);
			return false;
		}

		private bool StepVerify(ActivityCollection root, StepCommand stepCommand)
		{
			Activity activity;
			if (ProcessAtomicStep(root, stepCommand, VerifyStepKey, lsVerifyStep, out activity))
			{
				return true;
			}

			BackupVerificationSection section = new BackupVerificationSection();
			reports.VerificationReport = Maybe<BackupVerificationSection>.Just(section);

			BackupJob parentJob = ParentJob;
			if (parentJob == null)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BACKUP_VERIFICATION_GENERAL_ERROR, lsNoParentJob, lsVerifyStep));
				FinaliseActivity(activity, section.Status);
				return false;
			}

			Maybe<Path> cataloguePath = LatestCataloguePath(parentJob.Key);
			if (cataloguePath.IsEmpty)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BIV_NO_ITEMS_FOUND_FOR_VERIFICATION, string.Format(lsNoBackup, parentJob.Name), lsVerifyStep));
				FinaliseActivity(activity, section.Status);
				return false;
			}

			foreach (Path path in cataloguePath)
			{
				VerifyBackup(path, parentJob.Name, activity, section);
			}
			FinaliseActivity(activity, section.Status);
			return section.Status != BackupReportStatus.Errors;
		}

		/// <summary>
		/// Checks every file of the backup the catalogue describes with the verifier registered for
		/// the kind of backup it holds, and reports the result in the section.
		/// </summary>
		internal void VerifyBackup(Path cataloguePath, string jobName, Activity activity, BackupVerificationSection section)
		{
			NullPasswordPrompter<CatalogueID> passwordPrompter = new NullPasswordPrompter<CatalogueID>();
			using (WelmeVio.FileCatalogue.FileCatalogue catalogue = new WelmeVio.FileCatalogue.FileCatalogue(CatalogueRepository.GetCatalogueID(cataloguePath)))
			{
				catalogue.Open(passwordPrompter);
				IBackupVerifier verifier = BackupVerifierFactory.Instance.CreateBackupVerifier(catalogue.BackupSummary.BackupEngineType);
				if (verifier == null)
				{
					section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BACKUP_VERIFICATION_GENERAL_ERROR, string.Format(lsNoVerifier, jobName), lsVerifyStep));
					return;
				}
				Verify(verifier, catalogue, passwordPrompter, activity, section);
			}
		}

		private void Verify(IBackupVerifier verifier, WelmeVio.FileCatalogue.FileCatalogue catalogue, IPasswordPrompter<CatalogueID> passwordPrompter, Activity activity, BackupVerificationSection section)
		{
			ConfigureVerifier(verifier);
			BackupVerificationEngineStatus status = CreateStatus(executionKey);
			status.CancelButtonEnabled = true;
			status.Start(activity);
			// A verifier that stops making progress for the heartbeat timeout is cancelled by the
			// watchdog, as the job's own cancel would.
			CancellationTokenSource cancellation = CancellationTokenSource.CreateLinkedTokenSource(JobCancellationToken);
			_watchdog = new OperationWatchdog(executionKey, hang => LogDebug("Verification watchdog", hang), reason => cancellation.Cancel(), HeartbeatTimeoutSecondsDefault);
			_watchdog.Start();
			EventHandler progressHandler = (sender, e) =>
			{
				_watchdog.Heartbeat("Verify");
				IProgressInfo2 progress = verifier.Progress;
				IEnumerable<string> currentFiles = progress == null ? Enumerable.Empty<string>() : progress.FileStats.Select(stats => stats.Path.LogicalPath);
				status.Progress(activity, currentFiles, ExtractProgressStats(progress));
			};
			verifier.ProgressAvailable += progressHandler;
			try
			{
				// Every folder the catalogue holds is selected: the whole backup, within the scopes.
				WelmeVio.Traverser.BackupSelections.FileSelections fileSelections = new WelmeVio.Traverser.BackupSelections.FileSelections();
				WelmeVio.BA.BackupEngines.BackupVerification.BackupVerificationUtils.PopulateFileSelections(catalogue, passwordPrompter, fileSelections);
				VerificationSelections verificationSelections = new VerificationSelections
				{
					FileSelections = fileSelections,
					VerificationScope = GetBackupVerificationScope(),
				};
				timeLimitingScope.StartTimer();
				BackupVerificationResult result = verifier.Verify(catalogue, passwordPrompter, verificationSelections, cancellation.Token);
				section.ReportBackupVerificationResult(catalogue, result);
				section.SetTotalBytesProcessed(result.BytesProcessed);
				ReportResult(section, result);
			}
			catch (OperationCanceledException)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BACKUP_VERIFICATION_CANCELLED, string.Empty, lsVerifyStep));
				status.Cancel(activity);
			}
			finally
			{
				verifier.ProgressAvailable -= progressHandler;
				_watchdog.Stop();
				_watchdog.Dispose();
				_watchdog = null;
				cancellation.Dispose();
				status.Finish(activity);
			}
		}

		private static void ReportResult(BackupVerificationSection section, BackupVerificationResult result)
		{
			if (result.StorageFailureAborted)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.BIV_VERIFICATION_ABORTED_STORAGE_FAILURE, string.Empty, lsVerifyStep));
			}
			else if (result.TotalItemsCount == 0)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BIV_NO_ITEMS_FOUND_FOR_VERIFICATION, string.Empty, lsVerifyStep));
			}
			else if (result.FailedItemsCount > result.UncountedFailedItemsCount)
			{
				section.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.BIV_ONE_OR_MORE_ITEMS_FAILED_VERIFICATION, (result.FailedItemsCount - result.UncountedFailedItemsCount).ToString(), lsVerifyStep));
			}
		}

		/// <summary>
		/// The job whose backups are verified: the one of this job's backup job selection.
		/// </summary>
		private BackupJob ParentJob
		{
			get
			{
				if (selections == null || selections.BackupJobSelections == null)
				{
					return null;
				}
				return selections.BackupJobSelections.Selections.OfType<BackupJobSelection>().Select(s => s.BackupJob).FirstOrDefault(job => job != null);
			}
		}

		/// <summary>
		/// The catalogue of the job's most recent run found in the catalogue folder.
		/// </summary>
		internal static Maybe<Path> LatestCataloguePath(string jobKey)
		{
			BackupJobExecutionSummary latest = BackupHistory.GetInstance().FetchLatestSummaries(jobKey, 1).FirstOrDefault();
			if (latest == null)
			{
				return Maybe<Path>.Nothing;
			}
			FileCatalogueRepository repository = new FileCatalogueRepository(new NullPasswordPrompter<CatalogueID>());
			// The catalogues found are keyed by their summaries only with the metadata cache on.
			repository.SetMetadataCacheEnabled(true);
			List<KeyValuePair<CatalogueKey, Path>> found = repository.LookForCatalogue(Path.FromString(BasicPreferences.GetInstance().CataloguesPath), new ProgressState(), Maybe<IEnumerable<string>>.Just(new[] { latest.ExecutionKey }));
			return found.Count == 0 ? Maybe<Path>.Nothing : Maybe<Path>.Just(found.OrderByDescending(c => c.Key.JobRunTime).First().Value);
		}

		#endregion

		#region Engine description

		protected override BackupReportSection CreateBackupReportSection()
		{
			if (reports.VerificationReport.IsEmpty)
			{
				reports.VerificationReport = Maybe<BackupVerificationSection>.Just(new BackupVerificationSection());
			}
			return reports.VerificationReport.First();
		}

		protected override WelmeVio.Ransomware.Common.Services.IDetectorService DetectorService
		{
			get { return null; }
		}

		protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections
		{
			get { return null; }
		}

		protected override string ExecutionKey
		{
			get { return executionKey; }
		}

		protected override int SequenceNumber
		{
			get { return sequenceNumber; }
		}

		protected override string ForensicsPathDestination
		{
			get { return GetForensicsPathDestination(destination); }
		}

		public override BackupReportSection[] BackupReportSections
		{
			get { return reports == null ? new BackupReportSection[0] : reports.BackupReportSections; }
		}

		public override EngineCapabilities EngineCapabilities
		{
			get
			{
				if (capabilities == null)
				{
					capabilities = new BackupVerificationEngineCapabilities();
				}
				return capabilities;
			}
		}

		public override SelectionsCollection CreateSelections()
		{
			return new BackupJobSelectionsCollection();
		}

		public override BackupDestination[] GetDestinations()
		{
			return destination == null ? new BackupDestination[0] : new[] { destination };
		}

		public override IEmbeddedEngine[] EmbeddedEngines
		{
			get { return new IEmbeddedEngine[0]; }
		}

		public override bool IsExecuteHidden
		{
			get { return false; }
		}

		public override bool IsElevatedRightsRequired
		{
			get { return true; }
		}

		/// <summary>
		/// Licensed where one of the engines whose backups it verifies is licensed.
		/// </summary>
		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
			BALicenseManager licenseManager = BALicenseManager.GetInstance();
			return licenseManager.HasCapability(allowTrial, BACapabilities.FileReplication)
				|| licenseManager.HasCapability(allowTrial, BACapabilities.Zip)
				|| licenseManager.HasCapability(allowTrial, BACapabilities.ImagingNtbackup);
		}

		public override string UI_GetShortDescription()
		{
			return lsShortDescription;
		}

		public override string UI_GetName()
		{
			return lsName;
		}

		public override Image UI_GetSmallImage()
		{
			return WelmeVio.BA.Images.EngineImages.GetImage(WelmeVio.BA.Images.EngineImagesType.FileCopy);
		}

		public override Image UI_GetMediumImage()
		{
			return WelmeVio.BA.Images.EngineImages.GetImage(WelmeVio.BA.Images.EngineImagesType.FileCopy);
		}

		#endregion
	}
}
