using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Lazarus.LazarusWrapper;
using Ninject;
using WelmeVio.Activities;
using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Licensing;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;
using WelmeVio.Lazarus.LazarusEngine.BackupDestinations;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;
using WelmeVio.Lazarus.LazarusEngine.Controls;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.Lazarus.LazarusEngine
{
	/// <summary>
	/// Image backup through the Lazarus imaging engine: each selected volume is imaged into a VHDX
	/// file in the job's folder at the destination, in backup chains: a chain's first image full,
	/// the later ones children of the one before.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.BackupEngine)]
	public class LazarusEngine : BackupEngine
	{
		[LocalizedSetting]
		private static string lsName = "Next Gen Imaging";

		[LocalizedSetting]
		private static string lsShortDescription = "Image backup of whole volumes with incremental and reverse-incremental chains";

		[LocalizedSetting]
		private static string lsBackupVolumes = "Back up volumes";

		[LocalizedSetting]
		private static string lsNoVolumes = "No volume is selected";

		[Setting] private bool enableAutoSave = true;
		[Setting] private int autoSaveIntervalMB = 1024;
		[Setting] private bool enableRetryOnCopyFileFail = true;
		[Setting] private bool enableRetryOnReverseIncrFail = true;
		[Setting] private bool reCreateIndexQuickOneTime;
		[Setting] private bool reCreateIndexOneTime;
		[Setting] private bool disableNTFSOptimization;
		[Setting] private bool ignoreInvalidSpaceDotSyntaxWarnings;

		[NonSetting] private string executionKey;
		[NonSetting] private string jobName;
		[NonSetting] private int sequenceNumber;
		[NonSetting] private BackupDestination destination;
		[NonSetting] private LazarusEngineSelectionsCollection selections;
		[NonSetting] private Queue<GenericStep> mySteps;
		[NonSetting] private ActivityCollection myActivities;
		[NonSetting] private LazarusEngineReports reports;
		[NonSetting] private BackupChainManager chainManager;
		[NonSetting] private BackupChainInfo chain;

		public LazarusEngine()
		{
		}

		public LazarusEngine(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		static LazarusEngine()
		{
			LocalizedSettings.Load(typeof(LazarusEngine));
		}

		#region Settings

		public bool EnableAutoSave { get { return enableAutoSave; } set { enableAutoSave = value; } }

		public int AutoSaveIntervalMB { get { return autoSaveIntervalMB; } set { autoSaveIntervalMB = value; } }

		public bool EnableRetryOnCopyFileFail { get { return enableRetryOnCopyFileFail; } set { enableRetryOnCopyFileFail = value; } }

		public bool EnableRetryOnReverseIncrFail { get { return enableRetryOnReverseIncrFail; } set { enableRetryOnReverseIncrFail = value; } }

		/// <summary>
		/// Rebuild the volumes' index quickly on the next backup only.
		/// </summary>
		public bool ReCreateIndexQuickOneTime { get { return reCreateIndexQuickOneTime; } set { reCreateIndexQuickOneTime = value; } }

		/// <summary>
		/// Rebuild the volumes' index on the next backup only.
		/// </summary>
		public bool ReCreateIndexOneTime { get { return reCreateIndexOneTime; } set { reCreateIndexOneTime = value; } }

		public bool DisableNTFSOptimization { get { return disableNTFSOptimization; } set { disableNTFSOptimization = value; } }

		public bool IgnoreInvalidSpaceDotSyntaxWarnings { get { return ignoreInvalidSpaceDotSyntaxWarnings; } set { ignoreInvalidSpaceDotSyntaxWarnings = value; } }

		/// <summary>
		/// Asks the job's next backup to rebuild the index quickly (a restore test found a file that
		/// doesn't match its source).
		/// </summary>
		public static void SetOneTimeFlagForReCreateIndexQuick(string jobKey)
		{
			BackupJob job = new BackupJob(jobKey);
			LazarusEngine engine = job.BackupEngine as LazarusEngine;
			if (engine == null)
				return;
			engine.ReCreateIndexQuickOneTime = true;
			job.SaveSettings();
		}

		#endregion

		#region Engine description

		private LazarusEngineReports BackupReports
		{
			get
			{
				if (reports == null)
					reports = new LazarusEngineReports();
				return reports;
			}
		}

		protected override BackupReportSection CreateBackupReportSection()
		{
			if (BackupReports.Image == null)
				BackupReports.Image = new ImageSection();
			return BackupReports.Image;
		}

		public override BackupReportSection[] BackupReportSections => BackupReports.BackupReportSections;

		public override BackupEngineType BackupEngineType => BackupEngineType.LazarusEngine;

		public override EngineCapabilities EngineCapabilities => new LazarusEngineCapabilities();

		public override SelectionsCollection CreateSelections()
		{
			return new LazarusEngineSelectionsCollection();
		}

		public override IEmbeddedEngine[] EmbeddedEngines => new IEmbeddedEngine[] { };

		/// <summary>
		/// The engine reads volumes directly, which needs administrator rights.
		/// </summary>
		public override bool IsElevatedRightsRequired => true;

		public override bool IsExecuteHidden => false;

		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
			return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.ERImagingClassic);
		}

		public override BackupDestination[] GetDestinations()
		{
			return new BackupDestination[] { new LocalDriveForLazarus(EngineCapabilities, this), new NASForLazarus(EngineCapabilities, this), new HardDrivePoolForLazarus(EngineCapabilities, this) };
		}

		public override string JobName => jobName;

		protected override IDetectorService DetectorService => NinjectKernel.Instance.Get<IDetectorService>();

		protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections => null;

		protected override string ExecutionKey => executionKey;

		protected override int SequenceNumber => sequenceNumber;

		protected override string ForensicsPathDestination => null;

		public override AutosizingSettingContainer GetEngineControl()
		{
			return new LazarusEngineControl(this);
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
			return EngineImages.GetImage(EngineImagesType.Lazarus);
		}

		public override Image UI_GetMediumImage()
		{
			return EngineImages.GetImage(EngineImagesType.Lazarus);
		}

		#endregion

		#region Setup and workflow

		public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
		{
			this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
			this.jobName = backupJobName;
			this.sequenceNumber = backupJobSeqNumber;
			this.destination = destination;
			this.selections = (LazarusEngineSelectionsCollection)selectionsCollection;

			this.mySteps = new Queue<GenericStep>();
			this.mySteps.Enqueue(this.StepLicenseCheck);
			this.mySteps.Enqueue(this.StepPerformBackup);
		}

		public override void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			if (this.mySteps == null)
				throw new ApplicationException("LazarusEngine: CreateActivityTree was called without the engine having been setup. Call SetupEngine first.");
			this.myActivities = root;
			foreach (GenericStep step in this.mySteps)
				step(this.myActivities, StepCommand.SetupActivity);
		}

		public override void ExecuteWorkflow(bool skip)
		{
			ExceptionSection exception = null;
			base.ExecuteWorkflowSteps(skip, this.myActivities, new Queue(this.mySteps), BackupConditionEnum.UNHANDLED_EXCEPTION_LAZARUS_ENGINE, ref exception);
			if (exception != null)
				this.BackupReports.Exceptions = exception;
		}

		private bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
		{
			if (stepCommand != StepCommand.RunStep)
				return true;

			BackupConditionEnum errorCode;
			if (!this.DoLicenseCheck(this.destination, BACapabilities.ERImagingClassic, BackupConditionEnum.LICENSE_MISSING_NEWIMAGING_ENGINE, BackupConditionEnum.LICENSE_NOT_AVAILABLE_NEWIMAGING_ENGINE, out errorCode))
			{
				if (BackupReports.LicenseSection == null)
					BackupReports.LicenseSection = new LicenseSection();
				BackupReports.LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, errorCode, string.Empty, string.Empty));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Images the selected volumes into the job's folder: a volume whose image is there already
		/// gets a child image of it; the engine's errors go to the image section.
		/// </summary>
		protected override bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
		{
			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepPerformBackup", lsBackupVolumes);
				return true;
			}

			Activity activity = root["StepPerformBackup"];
			activity.Start();
			if (stepCommand == StepCommand.SkipStep)
			{
				activity.End(ActivityStatus.Skipped);
				return true;
			}

			ImageSection image = (ImageSection)CreateBackupReportSection();
			image.ReCreateIndexQuickOneTime = ReCreateIndexQuickOneTime;
			image.ReCreateIndexOneTime = ReCreateIndexOneTime;
			List<VolumeBackupInfo> volumes = GetVolumesToBackUp();
			if (volumes.Count == 0)
			{
				image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.LAZARUS_ENGINE_LOGIC_ERROR, lsNoVolumes));
				FinaliseActivity(activity, image.Status);
				return false;
			}

			LazarusEngineStatus status = new LazarusEngineStatus(executionKey);
			EventHandler<WelmeVio.Lazarus.BackupVolumeProgress> onProgress = (sender, progress) => status.Update(activity, (LazarusOperation)progress.Stage, progress.VolumeName);
			EventHandler<LazarusErrorCode> onError = (sender, error) => image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, ToCondition(error.Code), LocalizedEnums.ToString(error.Code), error.VolumeName ?? string.Empty));
			LazarusHelper helper = LazarusHelper.Instance;
			helper.BackupVolumeProgressEvent += onProgress;
			helper.BackupErrorEvent += onError;
			CancellationTokenSource logging = new CancellationTokenSource();
			LazarusEngineHelper.SetupLazarusLogging(logging.Token);
			try
			{
				helper.SetAutoSaveIntervalMB(EnableAutoSave ? AutoSaveIntervalMB : 0);
				helper.SetRetryIfCopyFileFails(EnableRetryOnCopyFileFail);
				helper.SetRetryIfReverseIncrFails(EnableRetryOnReverseIncrFail);
				LazarusReturnType ret = helper.BackupVolumes(volumes);
				if (ret != LazarusReturnType.LBK_OK && image.Status < BackupReportStatus.Errors)
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, ToCondition(ret), LocalizedEnums.ToString(ret)));
				if (ret == LazarusReturnType.LBK_OK)
				{
					RecordBackupInChain(volumes[0].BaseDirectory);
					// The one-time index flags are spent by a backup that went through.
					ReCreateIndexQuickOneTime = false;
					ReCreateIndexOneTime = false;
				}
			}
			finally
			{
				helper.BackupVolumeProgressEvent -= onProgress;
				helper.BackupErrorEvent -= onError;
				logging.Cancel();
			}

			if (image.Status < BackupReportStatus.Success)
				image.Status = BackupReportStatus.Success;
			FinaliseActivity(activity, image.Status);
			return image.Status < BackupReportStatus.Errors;
		}

		/// <summary>
		/// One image a selected volume in the job's folder (&lt;destination&gt;\PrineRexBackups\&lt;machine&gt;\&lt;job&gt;), in
		/// the folder of its backup chain: the chain's first backup is full, each later one a child
		/// of the backup before; a chain as long as the scheme allows starts a new one.
		/// </summary>
		private List<VolumeBackupInfo> GetVolumesToBackUp()
		{
			List<VolumeBackupInfo> volumes = new List<VolumeBackupInfo>();
			IBackupDestinationWithDestinationPath dest = destination as IBackupDestinationWithDestinationPath;
			if (dest == null || selections == null)
				return volumes;
			string baseDirectory = System.IO.Path.Combine(dest.DestinationPath, BackupDestination.BackupSubFolder, MachineName, JobKey);
			System.IO.Directory.CreateDirectory(baseDirectory);

			chainManager = new BackupChainManager(JobKey);
			IList<BackupChainInfo> chains = chainManager.GetBackupChains(baseDirectory);
			ISchemeWithBackupChains scheme = destination.BackupScheme as ISchemeWithBackupChains;
			int maxChainLength = scheme == null ? int.MaxValue : scheme.MaxChainLength;
			chain = chains.LastOrDefault();
			int? parentRevision = null;
			if (chain == null || chain.BackupRevisions.Count >= maxChainLength)
			{
				chain = chainManager.NewBackupChainInfo();
				chain.FirstBackupStartTime = DateTime.Now;
			}
			else
			{
				parentRevision = chain.BackupRevisions.Last();
			}
			string chainDirectory = System.IO.Path.Combine(baseDirectory, chain.Id);
			System.IO.Directory.CreateDirectory(chainDirectory);

			foreach (VolumeSelection volume in selections.VolumeSelections.Selections)
			{
				string name = new string(volume.VolumeName.Where(char.IsLetterOrDigit).ToArray());
				string parent = parentRevision == null ? null : System.IO.Path.Combine(chainDirectory, string.Format("{0}_{1}.vhdx", name, parentRevision));
				if (parent != null && !System.IO.File.Exists(parent))
					parent = null;
				BackupFlags flags = BackupFlags.Verify;
				if (ReCreateIndexQuickOneTime || ReCreateIndexOneTime)
					flags |= BackupFlags.IgnoreParentIndex;
				volumes.Add(new VolumeBackupInfo
				{
					Volume = volume.VolumeName,
					BaseDirectory = baseDirectory,
					VHD = System.IO.Path.Combine(chainDirectory, string.Format("{0}_{1}.vhdx", name, sequenceNumber)),
					Parent = parent,
					DiffType = parent == null ? DiffType.None : DisableNTFSOptimization ? DiffType.PlainCmp : DiffType.OptimCmp,
					Options = new BackupOptions { BackupFlags = flags, VolumeFlags = VolumeFlags.VolumeData }
				});
			}
			return volumes;
		}

		/// <summary>
		/// Adds the backup to its chain and saves the chain beside the images.
		/// </summary>
		private void RecordBackupInChain(string baseDirectory)
		{
			chain.BackupRevisions.Add(sequenceNumber);
			chain.LastBackupStartTime = DateTime.Now;
			chainManager.SaveBackupChainInfo(chain, baseDirectory);
		}

		/// <summary>
		/// The report condition of an engine result; the engine's own text of the result goes with it.
		/// </summary>
		private static BackupConditionEnum ToCondition(LazarusReturnType ret)
		{
			if (ret == LazarusReturnType.LBK_OK)
				return BackupConditionEnum.LAZARUS_ENGINE_OK_ERROR;
			if (ret == LazarusReturnType.LBK_USER_CANCELED)
				return BackupConditionEnum.LAZARUS_ENGINE_USER_CANCELED_ERROR;
			return BackupConditionEnum.LAZARUS_ENGINE_UNDEFINED_ERROR;
		}

		#endregion
	}
}
