/*
 * Backs up file, VSS and system selections to a cloud destination as a queue of step delegates run
 * by the base engine's workflow. SetupEngine stores the runtime instance, destination, medium,
 * selections and open-file settings, checks the job key, starts the execution key, watchdog, copy
 * manager and cancellation tokens, and then fills the step queue. CreateActivityTree lets each
 * queued step register its activity, and ExecuteWorkflow hands a copy of the queue to the base
 * class. Fields marked Setting are persisted, while NonSerialized fields are runtime state that
 * the constructors rebuild. When _parentJob is set, the engine is job-dependent: it uses no open
 * file manager and takes its volumes from the parent job's backup.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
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
using WelmeVio.BA.Images;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.CloudCity.Controls;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.Config;
using WelmeVio.DependencyInjection;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Preferences;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.Replicator;
using static WelmeVio.Replicator.Options;
using WelmeVio.Restore;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;

using Ninject;

namespace WelmeVio.BA.CloudCity
{
	[Serializable]
	[ClassSettingAttribute(ClassSectionType.BackupEngine)]
	public partial class CloudCityEngine : BareMetalBasedEngine, IBackupEngine, IKnowStorageName
	{
		#region Fields

		[NonSerialized]
		[NonSetting]
		private bool _limiterReportingToUI;

		/// <summary>
		/// Created in both constructors. The same instance is returned by EngineCapabilities and
		/// passed to every destination built in GetDestinations.
		/// </summary>
		[NonSetting]
		private readonly EngineCapabilities _engineCapabilities;

		/// <summary>
		/// Filled by SetupSteps. An empty queue means SetupEngine has not run, which
		/// CreateActivityTree treats as an error.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private readonly Queue<GenericStep> _mySteps;

		/// <summary>
		/// Assigned in SetupEngine. Its StartTime and BackupLabel feed BackupIdentifier, and its
		/// BackupPath becomes the catalogue name for container versions of 0 or below.
		/// </summary>
		[NonSetting]
		private RuntimeInstance _runtimeInstance;

		/// <summary>
		/// A non-null value makes IsJobDependent true, which changes open-file handling, volume
		/// selection and which steps are queued.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private BackupJob _parentJob;

		/// <summary>
		/// Taken from SetupEngine's destination argument. Its Actions flags decide whether the
		/// destination check and cleanup steps are queued.
		/// </summary>
		[NonSetting]
		private CloudDestinationBase _destination;

		[NonSetting]
		private GenericMedium _medium;

		/// <summary>
		/// Populated by SetupSelections. It supplies file, system, exclusion and VSS selections to
		/// the properties below.
		/// </summary>
		[NonSetting]
		private FileProtectionSelectionsCollection _selections;

		/// <summary>
		/// Lazy, so the reports object is only created on the first access through BackupReports.
		/// </summary>
		[NonSetting]
		private readonly Lazy<CloudCityReports> _reports;

		[NonSetting]
		private OpenFileSettings _openFileSettings;

		/// <summary>
		/// Created at the end of SetupEngine from the execution key.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private CloudCityEngineStatus _cloudEngineStatus;

		/// <summary>
		/// Starts as Nothing in both constructors and is exposed unchanged through CataloguePath.
		/// </summary>
		[NonSetting]
		private Maybe<Path> _cataloguePath;

		[NonSerialized]
		[NonSetting]
		private Func<Path, Path> _pathTranslator;

		[NonSerialized]
		[NonSetting]
		private Func<Path, Path> _reversePathTranslator;

		/// <summary>
		/// When loaded, GetVssOptions reads backed-up system state metadata from this catalogue,
		/// and ForensicsZipFilePath prefers its summary's path.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private FileCatalogue.FileCatalogue _parentJobBackupCatalogue;

		[NonSerialized]
		[NonSetting]
		private AccessFileInBackup _parentJobBackupAccessor;

		[NonSerialized]
		[NonSetting]
		private SimplePathTranslator _parentJobBackupPathTranslator;

		[NonSerialized]
		[NonSetting]
		private ConcurrentBag<Path> _skippedVssFilesAndDirectories;

		/// <summary>
		/// Maps each skipped path to the exception that caused the skip. It is a concurrent
		/// dictionary, so it can be written from several threads.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private ConcurrentDictionary<Path, Exception> _skippedFiles;

		[NonSerialized]
		[NonSetting]
		private readonly CancellationTokenSource _maxSkippedCancellationTokenSource;

		[NonSerialized]
		[NonSetting]
		private readonly CancellationTokenSource _cleanupCancellationTokenSource;

		[NonSerialized]
		[NonSetting]
		private bool skipCleanupForIncompleteTopLevelSync;

		/// <summary>
		/// Null until BackupReparsePoints first computes it. After that the cached value is reused
		/// for the rest of the engine's lifetime.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private bool? backupReparsePointsCached;

		/// <summary>
		/// Defaults to true in both constructors.
		/// </summary>
		[Setting]
		private bool copyNTFSAttrs;

		[Setting]
		private ReparsePointActionEnum reparsePointAction;

		[Setting]
		private bool ignoreInvalidSpaceDotSyntaxWarnings;

		/// <summary>
		/// Defaults to 100 in both constructors.
		/// </summary>
		[Setting]
		private int maxErrors;

		[Setting]
		private bool fullVSSMode;

		/// <summary>
		/// Marked ObsoleteSetting, so it remains a field but is flagged as an obsolete setting.
		/// </summary>
		[ObsoleteSetting]
		private bool validateChunksOneTimeVisible;

		/// <summary>
		/// May be null until the version 3 settings upgrade creates one.
		/// GetLimiterSettingsOrDefault handles the null case.
		/// </summary>
		[Setting]
		private CloudLimiterSettings limiterSettings;

		[Setting]
		private bool reduceThreadingForSlowerComputers;

		[Setting]
		private bool reduceThreadingForSlowerDestinations;

		private const string BACKUP_KEY_PREFIX_CLOUD = "CLOUDVOL:";

		/// <summary>
		/// When non-null in job-dependent mode, SelectedVolumes rebuilds the file selections from
		/// these paths.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private IList<Path> _parentJobVolumePaths;

		/// <summary>
		/// Assigned lazily by BackupTargetPath and then reused.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private Path _backupTargetPath;

		/// <summary>
		/// Starts at DateTime.MinValue.Ticks, which is 0.
		/// </summary>
		[NonSerialized]
		[NonSetting]
		private long _lastProgressUpdateTimeTicks;

		[NonSerialized]
		[NonSetting]
		private long _numberOfProgressUpdates;

		[NonSerialized]
		[NonSetting]
		private long _statusProgressSampleRateTicks;

		[NonSerialized]
		[NonSetting]
		private SemaphoreSlim _progressUpdateSemaphore;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Sets the defaults for a new engine: NTFS attributes copied, reparse points followed, up
		/// to 100 errors, and full VSS mode.
		/// </summary>
		public CloudCityEngine()
		{
			_engineCapabilities = new CloudCityEngineCapabilities();
			_mySteps = new Queue<GenericStep>();
			_reports = new Lazy<CloudCityReports>(delegate() { return new CloudCityReports(); });

			_cataloguePath = Maybe<Path>.Nothing;

			_skippedFiles = new ConcurrentDictionary<Path, Exception>();

			this._maxSkippedCancellationTokenSource = new CancellationTokenSource();

			this._cleanupCancellationTokenSource = new CancellationTokenSource();

			this.copyNTFSAttrs = true;
			this.reparsePointAction = ReparsePointActionEnum.Follow;
			this.maxErrors = 100;
			this.fullVSSMode = true;
			this._lastProgressUpdateTimeTicks = DateTime.MinValue.Ticks;
		}

		/// <summary>
		/// Runs after base(info, context) and repeats the parameterless constructor's setup,
		/// because readonly and NonSerialized fields must be created here rather than restored.
		/// </summary>
		public CloudCityEngine(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_engineCapabilities = new CloudCityEngineCapabilities();
			_mySteps = new Queue<GenericStep>();
			_reports = new Lazy<CloudCityReports>(delegate() { return new CloudCityReports(); });

			_cataloguePath = Maybe<Path>.Nothing;

			_skippedFiles = new ConcurrentDictionary<Path, Exception>();

			this._maxSkippedCancellationTokenSource = new CancellationTokenSource();

			this._cleanupCancellationTokenSource = new CancellationTokenSource();

			this.copyNTFSAttrs = true;
			this.reparsePointAction = ReparsePointActionEnum.Follow;
			this.maxErrors = 100;
			this.fullVSSMode = true;
			System.DateTime now = System.DateTime.MinValue;
			_lastProgressUpdateTimeTicks = now.Ticks;
		}

		#endregion Constructors

		#region Localized Lines

		[LocalizedSetting]
		static string lsSkipCleanupStep = @"Skip Cleanup";

		/// <summary>
		/// Each verification count equals the number of format placeholders in its string; for
		/// example, 1 goes with {0}, and 4 goes with {0} through {3} in
		/// lsFoundUnusedChunksWithLocked.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		internal static string lsWrongParentJobEngine = "This backup job references an unsupported backup job type ({0}).";

		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		internal static string lsSELECTED_VSS_COMPONENT_SKIPPED_DETAILS2 = "Component: {0}<br>Skipped: {1}";

		[LocalizedSetting]
		static string lsWebDAVBackupDestination = "WebDAV Cloud Destination";

		[LocalizedSetting]
		static string lsBackupIsPreservedUntil = "Backup is preserved until {0}.";

		[LocalizedSetting]
		[LocalizedSettingVerification(3, new string[] { })]
		internal static string lsFoundUnusedChunks = "Found {0} unused chunks with total size {1:0.00} MBytes. Deleted {2} chunks.";

		[LocalizedSetting]
		[LocalizedSettingVerification(4, new string[] { })]
		internal static string lsFoundUnusedChunksWithLocked = "Found {0} ({1} locked) unused chunks with total size {2:0.00} MBytes. Deleted {3} chunks.";

		[LocalizedSetting]
		static string lsGarbageCollectorUnexpectedlyDeletedNothing = "Some unused chunks could not be deleted. Cloud storage may not have been fully reclaimed.";

		#endregion Localized Lines

		/// <summary>
		/// Loads localized values into this type's LocalizedSetting fields before any instance or
		/// static member uses them.
		/// </summary>
		static CloudCityEngine() { LocalizedSettings.Load(typeof(CloudCityEngine)); }

		#region IBackupEngine Members

		public override BackupEngineType BackupEngineType
		{
			get { return BackupEngineType.CloudCityEngine; }
		}

		public override BackupReportSection[] BackupReportSections
		{
			get
			{
				return this.BackupReports.BackupReportSections;
			}
		}

		/// <summary>
		/// Returns a new empty array on each call, because this engine has no embedded engines.
		/// </summary>
		public override IEmbeddedEngine[] EmbeddedEngines
		{
			get { return new IEmbeddedEngine[0]; }
		}

		public override EngineCapabilities EngineCapabilities
		{
			get
			{
				return _engineCapabilities;
			}
		}

		public override bool IsElevatedRightsRequired
		{
			get
			{
				return true;
			}
		}

		public override bool IsExecuteHidden
		{
			get
			{
				return false;
			}
		}

		public override Maybe<Path> CataloguePath
		{
			get { return _cataloguePath; }
		}

		/// <summary>
		/// Requires SetupEngine to have queued the steps first; otherwise it logs the error under
		/// "CAT" and throws. It keeps root so ExecuteWorkflow can reuse the same activities, then
		/// calls each step with SetupActivity in queue order.
		/// </summary>
		public override void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			LogMethodStart(root, key, description);

			if (_mySteps.Count == 0)
			{
				Exception ex = new ApplicationException("CloudCityEngine: CreateActivityTree was called without the engine having been setup. Call SetupEngine first.");
				LogUnhandledException("CAT", ex);
				throw ex;
			}

			this._myActivities = root;

			StartOrContinueCloudEngineStatus();

			foreach (GenericStep stp in _mySteps)
			{
				stp(this._myActivities, StepCommand.SetupActivity);
			}

			LogMethodEnd();
		}


		public override SelectionsCollection CreateSelections()
		{
			return new FileProtectionSelectionsCollection();
		}

		/// <summary>
		/// Copies the step queue, so the base class can dequeue from the copy while _mySteps keeps
		/// every step. The report's exception section is replaced only when the base workflow
		/// produced one.
		/// </summary>
		public override void ExecuteWorkflow(bool skip)
		{
			Queue q = new Queue(this._mySteps);

			ExceptionSection exceptionSection = null;

			base.ExecuteWorkflowSteps(skip, this._myActivities, q, BackupConditionEnum.UNHANDLED_EXCEPTION_CLOUD_CITY_ENGINE,
				ref exceptionSection);

			if (exceptionSection != null)
			{
				BackupReports.Exceptions = Maybe.Create(exceptionSection);
			}
		}

		/// <summary>
		/// Builds the list in a fixed order. The three built-in cloud destinations come first, then
		/// the local directory and WebDAV destinations when their switches allow them, and last the
		/// factory's destinations for all builds and for this build.
		/// </summary>
		public override BackupDestination[] GetDestinations()
		{
			List<BackupDestination> l = new List<BackupDestination>();
			l.Add(new AmazonS3Destination(this.EngineCapabilities));
			l.Add(new AzureBlobStorageDestination(this.EngineCapabilities));
			l.Add(new AmazonS3CompatibleDestination(this.EngineCapabilities));
			if (ProductConfig.IsLocalDirectoryCloudBackupEnabled)
			{
				l.Add(new LocalDirectoryDestination(this.EngineCapabilities));
			}
			if (FeatureDisplay.WebDAVBackup.IsVisible())
			{
				l.Add(new WebDAVDestination(this.EngineCapabilities));
			}
			l.AddRange(UpdatableDestinationsFactory.Instance.AvailableDestinationsForAllBuilds(this.EngineCapabilities));
			l.AddRange(UpdatableDestinationsFactory.Instance.AvailableDestinationsForThisBuild(this.EngineCapabilities)); 
			return l.ToArray();
		}

		/// <summary>
		/// Returns the basic engine parameters control which will be mostly embedded within the backup job wizard.
		/// </summary>
		public override AutosizingSettingContainer GetEngineControl(BackupDestination destination)
		{
			return new CloudCityEngineControl(this, destination);
		}

		/// <summary>
		/// The destination is ignored. The result depends only on allowTrial and whether the
		/// license grants the Cloud capability.
		/// </summary>
		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
            return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.Cloud);
        }

		/// <summary>
		/// Throws ArgumentException if the destination is not a CloudDestinationBase, and
		/// InvalidOperationException if backupJobKey differs from JobKey. The runtime instance and
		/// destination are already stored when these checks run. Selections and open-file settings
		/// must be set before SetupSteps, because the queued steps depend on IsJobDependent and on
		/// the destination's Actions.
		/// </summary>
		public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium,
			SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
		{
			LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);

			_runtimeInstance = instance;
			_destination = destination as CloudDestinationBase;
			if (_destination == null)
			{
				throw new ArgumentException("CloudCityEngine.SetupEngine: BackupDestination must be CloudDestinationBase");
			}
			_destination.Context = OptionsContext.Backup;
			_medium = medium;

			if (backupJobKey != this.JobKey)
			{
				throw new InvalidOperationException(string.Format("JobKey is invalid. {0} != {1}", backupJobKey, this.JobKey));
			}

			this._backupJobName = backupJobName;
			this._backupJobSeqNumber = backupJobSeqNumber;

			SetupSelections(selectionsCollection);
			base.SetupBackupSelections(_selections.VssSelections);

			// A job-dependent run uses no open file manager. Otherwise a null openFileSettings
			// falls back to VSS, and a non-null value is used as given.
			if (IsJobDependent)
			{
				this._openFileSettings = new OpenFileSettings();
				this._openFileSettings.OFM = OpenFileManagerType.None;
			}
			else
			{
				if (openFileSettings == null)
				{
					this._openFileSettings = new OpenFileSettings();
					this._openFileSettings.OFM = OpenFileManagerType.VSS;
				}
				else
				{
					this._openFileSettings = openFileSettings;
				}
			}

			InitExecutionKey();
			InitWatchdog();
			InitCopyManager();
			InitCancellationTokens();

			// Bare-metal setup runs only for an independent job that has both VSS and bare-metal
			// recovery selected.
			if (!IsJobDependent && IsVSSAndBMRSelected)
			{
				SetupLazarus();
			}

			SetupSteps();
			_cloudEngineStatus = new CloudCityEngineStatus(this.ExecutionKey);
			this.LogMethodEnd();
		}

		/// <summary>
		/// When a parent backup catalogue is loaded and system state is selected, the VSS metadata
		/// is taken from that catalogue instead of being left as the base options give it.
		/// </summary>
		protected override VssOptions GetVssOptions()
		{
			VssOptions vo = base.GetVssOptions();
			if (_parentJobBackupCatalogue != null)
			{
				if (this.VssSelections.SystemStateSelected)
				{
					VssFactory.GetMetadataOptions opts = new VssFactory.GetMetadataOptions();
					vo.MetadataCollection = VssFactory.GetBackedUpMetadata(_parentJobBackupCatalogue, opts);
				}
			}
			return vo;
		}

		public override string UI_GetName()
		{
			return CloudCityEngineSteps.lsName;
		}

		public override string UI_GetShortDescription()
		{
			return CloudCityEngineSteps.lsShortDescription;
		}

		public override Image UI_GetSmallImage()
		{
			return CloudCityEngine.SmallImage;
		}

		public override Image UI_GetMediumImage()
		{
			return MenuImages.GetImage(MenuImagesType48.CloudCity);
		}

		public static System.Drawing.Image SmallImage
		{
			get
			{
				return EngineImages.GetImage(EngineImagesType.BackupEngine_CloudCity);
			}
		}

		#endregion IBackupEngine Members

		#region Engine Public Properties

		public bool CopyNTFSAttrs
		{
			get
			{
				return this.copyNTFSAttrs;
			}

			set
			{
				this.copyNTFSAttrs = value;
			}
		}


		public ReparsePointActionEnum ReparsePointAction
		{
			get
			{
				return this.reparsePointAction;
			}

			set
			{
				this.reparsePointAction = value;
			}
		}

		public bool IgnoreInvalidSpaceDotSyntaxWarnings
		{
			get
			{
				return this.ignoreInvalidSpaceDotSyntaxWarnings;
			}

			set
			{
				this.ignoreInvalidSpaceDotSyntaxWarnings = value;
			}
		}


		public int MaxErrors
		{
			get
			{
				return this.maxErrors;
			}

			set
			{
				this.maxErrors = value;
			}
		}


		public override bool FullVSSMode
		{
			get
			{
				return this.fullVSSMode;
			}

			set
			{
				this.fullVSSMode = value;
			}
		}

		public CloudLimiterSettings LimiterSettings
		{
			get { return limiterSettings; }
		}

		public void SetLimiterSettings(CloudLimiterSettings limiterSettings)
		{
			this.limiterSettings = limiterSettings;
		}

		/// <summary>
		/// Returns the defined limiter settings if specified, or the default limiter settings given a destination,
		/// or empty
		/// </summary>
		/// <param name="destination">destination taken into account when fetching the default limiter settings</param>
		public CloudLimiterSettings GetLimiterSettingsOrDefault(BackupDestination destination)
		{
			if (limiterSettings != null)
			{
				return limiterSettings;
			}

			CloudLimiterSettings mightDefault = (destination as CloudDestination)?.DefaultLimiterSettings;
			if (mightDefault != null)
			{
				return mightDefault;
			}

			return new CloudLimiterSettings();
		}

		public bool ReduceThreadingForSlowerComputers
		{
			get { return reduceThreadingForSlowerComputers; }
			set { reduceThreadingForSlowerComputers = value; }
		}

		public bool ReduceThreadingForSlowerDestinations
		{
			get { return reduceThreadingForSlowerDestinations; }
			set { reduceThreadingForSlowerDestinations = value; }
		}

		#endregion Engine Public Properties

		#region Settings Upgrade

		/// <summary>
		/// Settings saved with an older version are brought up to 3 by HandleSettingsUpgrade.
		/// </summary>
		public override int CurrentSettingsVersion
		{
			get { return 3; }
		}

		/// <summary>
		/// Version 1 settings get FullVSSMode set to true and, if missing, new limiter settings.
		/// Version 2 settings get only the limiter settings. It returns true when anything changed,
		/// and SaveOnSettingsUpgrade then causes a save.
		/// </summary>
		protected override bool HandleSettingsUpgrade()
		{
			bool changed = base.HandleSettingsUpgrade();

			if (settingsVersion < 2)
			{
				FullVSSMode = true;
				changed = true;
			}

			if (settingsVersion < 3 && limiterSettings == null)
			{
				limiterSettings = new CloudLimiterSettings();
				changed = true;
			}

			return changed;
		}

		protected override bool SaveOnSettingsUpgrade
		{
			get { return true; }
		}

		#endregion Settings Upgrade

		#region Properties Private

		CloudCityReports BackupReports
		{
			get { return this._reports.Value; }
		}

		/// <summary>
		/// Creates an empty exception section on first access, so later callers get the stored
		/// section rather than null.
		/// </summary>
		protected override WelmeVio.BA.BackupReporting.ExceptionSection BackupReportExceptionSection
		{
			get
			{
				if (BackupReports.Exceptions.IsEmpty)
				{
					BackupReports.Exceptions = Maybe.Create(new WelmeVio.BA.BackupReporting.ExceptionSection());
				}

				return BackupReports.Exceptions.FromMaybe(null);
			}
		}

        protected override FileSelections FileSelections
        {
            get
            {
                return this._selections.FileSelections;
            }
        }

        /// <summary>
        /// Resolves the detector service from the Ninject kernel on every access.
        /// </summary>
        protected override IDetectorService DetectorService
        {
            get
            {
                return NinjectKernel.Instance.Get<IDetectorService>();
            }
        }

        protected override bool IsJobDependent
		{
			get
			{
				return _parentJob != null;
			}
		}

		/// <summary>
		/// Ten minutes, that is 600 seconds.
		/// </summary>
		protected override int HeartbeatTimeoutSecondsDefault
		{
			get
			{
				return 10 * 60;
			}
		}

		/// <summary>
		/// In job-dependent mode it first opens the parent's backup without persistent access and,
		/// if volume paths were found, replaces the file selections with one included directory per
		/// path. Then it collapses the selections into distinct volume roots, so two selections
		/// under the same root give a single entry.
		/// </summary>
		protected override IEnumerable<string> SelectedVolumes
		{
			get
			{
				if (IsJobDependent)
				{
					BeginAccessParentJobBackup(persistent: false);

					if (_parentJobVolumePaths != null)
					{
						_selections.FileSelections = new FileSelections();
						foreach (Path p in _parentJobVolumePaths)
						{
							PathInfo pi = new PathInfo(p.LogicalPath);
							_selections.FileSelections.AddSelection(new FileSelection(pi, isInclude: true, isDirectory: true));
						}
					}
				}

				Dictionary<Path, Unit> s = new Dictionary<Path, Unit>();
				foreach (FileSelection fs in FileSelections.CurrentSelections)
				{
					Path p = Path.FromString(fs.Path);
					s[p.VolumeRoot] = Unit.Instance;
				}
				return s.Keys.Select(k => k.NormalPath);
			}
		}

		protected override SystemSelections SystemSelections
		{
			get
			{
				return _selections.SystemSelections;
			}
		}

		protected override string ForensicsPathDestination
		{
			get { return GetForensicsPathDestination(_destination); }
		}

		/// <summary>
		/// Uses the parent backup summary's forensics zip path when one exists, and otherwise the
		/// base path.
		/// </summary>
		protected override string ForensicsZipFilePath
		{
			get { return (_parentJobBackupCatalogue?.BackupSummary?.ForensicsZipFilePath) ?? base.ForensicsZipFilePath; }
		}

		private FileExclusionSelections FileExclusionSelections
		{
			get
			{
				return _selections.FileExclusionSelections;
			}
		}

		/// <summary>
		/// Returns "true" if the Open File Manager selection should use VSS.
		/// </summary>
		protected override bool UseVss
		{
			get
			{
				return _openFileSettings.OFM == OpenFileManagerType.VSS;
			}
		}

		/// <summary>
		/// Rebuilt on each access from the runtime instance, so SetupEngine must have run first. A
		/// registry test property can change the year: a start year Y with a configured year Y-5
		/// gives AddYears(-5). The identifier also includes the container version, the engine as
		/// machine name and job key provider, the sequence number, the installation GUID and the
		/// backup label.
		/// </summary>
		private BackupIdentifier BackupIdentifier
		{
			get
			{
				DateTime backupTime = _runtimeInstance.StartTime;

				if (ConfigHelper.RegistryOnly.HasProperty(ConfigHelper.InternalToolsConfigGroup, "TestCCBackupStartTimeYear"))
				{
					// The existing test tool positively wants to create backups in the past. Ugh
					int year = ConfigHelper.RegistryOnly.GetPropertyAsInt(ConfigHelper.InternalToolsConfigGroup, "TestCCBackupStartTimeYear", backupTime.Year);
					backupTime = backupTime.AddYears(year - backupTime.Year);
				}

				return BackupIdentifierFactory.Create(
					CloudProperties.ContainerVersion,
					this, // IMachineNameJobKey
					backupTime,
					this.SequenceNumber,
					BasicPreferences.GetInstance().InstallationGuid,
					_runtimeInstance.BackupLabel);

			}
		}

		private Path ForensicsZipFileVirtualPath
		{
			get
			{
				// Appends "Forensics.zip" to the backup path built from the current
				// BackupIdentifier.
				return CloudBackupManagerFactory.BackupPath(this.BackupIdentifier) / (Path.Component)"Forensics.zip";
			}
		}

		protected override string CatalogueName
		{
			get
			{
				// Container versions of 0 or below name the catalogue after the runtime instance's
				// backup path. Later versions use the base naming.
				if (CloudProperties.ContainerVersion <= 0)
				{
					return _runtimeInstance.BackupPath;
				}
				else
				{
					return base.CatalogueName;
				}
			}
		}

		private Path CatalogueDirectory
		{
			get
			{
				// One subdirectory per job key under the configured catalogues path.
				return Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)this.JobKey;
			}
		}

		private bool BackupReparsePoints
		{
			get
			{
				if (!backupReparsePointsCached.HasValue)
				{
					// True if system selections imply bare metal or the registry flag is set. The
					// non-short-circuit | evaluates both sides, and the result is cached.
					backupReparsePointsCached = IsBareMetalImplied(_selections.GetSelection<SystemSelections>()) |
						ConfigHelper.RegistryOnly.GetPropertyAsBool(ConfigHelper.DefaultConfigGroup, "CCAlwaysBackupReparsePoints", false);
				}
				return backupReparsePointsCached.Value;
			}
		}

		protected override Path BackupTargetPath
		{
			get
			{
				// Creates a temporary file name on first use, so every later access returns the
				// same path.
				if (_backupTargetPath == null)
				{
					_backupTargetPath = Path.FromString(BasicPreferences.GetInstance().GetTempFileName("CloudLaz"));
				}
				return _backupTargetPath;
			}
		}

		public override Path VirtualBackupBaseDirectory
		{
			// Always empty for this engine.
			get { return Path.Empty; }
		}

		#endregion Properties Private

		#region Setup

		/// <summary>
		/// Appends steps in run order: the license check first, then the optional checkpoint
		/// delete, forensics collection and ransomware scan, then the destination check, the
		/// backup, and cleanup last. It must run after _destination is set.
		/// </summary>
		private void SetupSteps()
		{
			_mySteps.Enqueue(StepLicenseCheck);

			if (ProductConfig.CheckGuestCheckpoints)
			{
				_mySteps.Enqueue(StepCheckpointDelete);
			}

			if (IsForensicDataCollectionEnabled)
			{
				this._mySteps.Enqueue(this.StepCollectForensics);
			}

			if (this.CryptoSafeGuardEnabled)
			{
				// A job-dependent run does not queue the ransomware scan and instead marks the
				// CryptoSafeGuard result as Skipped in the report.
				if (IsJobDependent)
				{
					((BackupEngine)this).CryptoSafeGuardSection.Result = BackupReporting.CryptoSafeGuardResult.Skipped;
				}
				else
				{
					this._mySteps.Enqueue(this.StepRansomwareScan);
				}
			}

			if (this._destination.Actions.SupportsDestinationCheck)
			{
				this._mySteps.Enqueue(this.StepDestinationCheck);
			}

			this._mySteps.Enqueue(this.StepPerformBackup);

			// Cleanup is queued last so it follows the backup step whenever the destination
			// supports cleanup.
			if (this._destination.Actions.SupportsCleanup)
			{
				// Always call destination cleanup even if we are skipping other steps
				this._mySteps.Enqueue(this.StepDestinationCleanup);
			}
		}
		#endregion Setup
	}
}
