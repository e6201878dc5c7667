/*
 * Implements the zip backup engine. SetupEngine turns a job's destination, selections and stored
 * options into per-run ZipInstructions and queues the step delegates in run order.
 * CreateActivityTree lets each queued step add its activities, and ExecuteWorkflow then runs them.
 * The main step, DoTheBackupSub, opens a copy manager for the selected volumes and writes the
 * archive to a tape or file stream through WelmeVio.Zip.Zip, while a background thread relays
 * cancellation and progress. It then builds the file catalogue and copies the catalogue and
 * auxiliary zip to the destinations. All findings collect in one lazily created Reports object,
 * whose getter orders the sections of the final report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using WelmeVio.Activities;
using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines.Daemons.Core;
using WelmeVio.BA.BackupEngines.Exmerge;
using WelmeVio.BA.BackupEngines.WinImage.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupJobs.Dependencies;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSelections.MailboxRestore;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Images;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.SupportedApplications.Exchange;

using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BitLocker;
using WelmeVio.Collections;
using WelmeVio.Config;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using static WelmeVio.Replicator.VssFactory;
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.Tape;
using WelmeVio.Text.Encoding;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.Zip;

using MountToolLib.Providers.VSS;

using Ninject;

using Path = WelmeVio.Traverser.Path;
using EventLog = WelmeVio.Logging.EventLog;
using MaybeM = WelmeVio.Functional.Maybe<WelmeVio.Traverser.Path>;
using System.Drawing;
using Activity = WelmeVio.Activities.Activity;
using FileSelection = WelmeVio.BA.BackupSelections.FileSelection;

namespace WelmeVio.BA.BackupEngines.Zip
{
	/// <summary>
	/// Per-run state, such as the instructions, the activities, the step queue and the zip, lives
	/// in fields marked NonSetting. The persisted options are kept in the fields marked Setting,
	/// which the public properties read and write.
	/// </summary>
	[Serializable()] // ZipEngine is serializable
	[ClassSetting((ClassSectionType)Classes.ZipEngineSettings)] // ZipEngine uses settings section "ZipEngineSettings"
	public class ZipEngine : FileBasedEngine, IEncryptionUIEnabled
	{
		/// <summary>
		/// Used with the counter name below to read the available memory for a debug log line in
		/// DoTheBackupSub. That read sits in a try block, so a wrong name only logs an info message
		/// and does not stop the run.
		/// </summary>
		[LocalizedSetting]
        [Description("This needs to be the name of the 'Memory' Performance Monitor (perfmon) category name")]
		static string lsPerformanceCounter_Memory = "Memory";

		[LocalizedSetting]
        [Description("This needs to be the name of the 'Available MBytes' Performance Monitor (perfmon) counter name")]
		static string lsPerformanceCounter_AvailableMBytes = "Available MBytes";

		[LocalizedSetting]
		static string lsName = "Zip";

		[LocalizedSetting]
		static string lsShortDescription = "File Archiving";

		[LocalizedSetting]
		static string lsEngineOptionsCaption = "Zip";

		/// <summary>
		/// Runs once per type, before the first instance is made or any static member is read, so
		/// the localized strings are loaded before the UI getters or the perfmon lookup use them.
		/// </summary>
		static ZipEngine()
		{
			LocalizedSettings.Load(typeof(ZipEngine));
		}

		/// <summary>
		/// End status for the zip activity when the zip finishes normally. Checks after zipping
		/// change it to Warning or Error, and DoTheBackupSub passes it to the activity only for a
		/// completed run.
		/// </summary>
		[NonSetting()]
		ActivityStatus zipActivityCompletedStatus = ActivityStatus.Success;
		/// <summary>
		/// Logical paths of target volumes that exist neither as a directory nor as a file. They
		/// are skipped during traversal and reported together as one Major condition after zipping.
		/// </summary>
		[NonSetting()]
		List<string> listFileSelectionNotFound = new List<string>();
		
		/// <summary>
		/// Created in SetupEngine. Apart from CataloguePath, the members that read it do not check
		/// for null, so they assume setup has already run.
		/// </summary>
		[NonSetting()]
		private ZipInstructions instructions; // Instructions that can vary between jobs from the same engine type

		[NonSetting()]
		ActivityCollection myActivities; // Holds all top level activities
		
		/// <summary>
		/// Non-generic queue of GenericStep delegates, filled by SetupEngine in run order.
		/// CreateActivityTree and ExecuteWorkflow both walk it, so SetupEngine must be called
		/// before either of them.
		/// </summary>
		[NonSetting()]
		Queue mySteps;

		/// <summary>
		/// Built in SetupEngine from the job key and sequence number. It tags the progress objects
		/// and is the key MonitorZip uses to poll for and acknowledge cancellation.
		/// </summary>
		[NonSetting()]
		private string executionKey;
		
		/// <summary>
		/// Copied from the zip once Start returns, together with the full path below.
		/// </summary>
		[NonSetting()]
		private bool hasLongNTFSStore = false;
		
		[NonSetting()]
		private string longNTFSStoreFullPath = string.Empty;
		
		/// <summary>
		/// Serial of this run's catalogue builder. It is written into the descriptor block of the
		/// archive on tape, and into the auxiliary zip and catalogue tape files, so each tape file
		/// can be matched to its catalogue.
		/// </summary>
		[NonSetting()]
		private uint fileCatalogueSerial;

		[ObsoleteSetting]
		private IEmbeddedEngine embeddedExmergeEngine;

		/// <summary>
		/// Zip writer for the current run. DoTheBackupSub creates it and sets it back to null after
		/// disposing it, and that null also ends MonitorZip's loop.
		/// </summary>
		private WelmeVio.Zip.Zip myZip;
		/// <summary>
		/// Destination stream for the archive. DoTheBackupSub picks a tape stream, a null stream or
		/// a file stream, based on the destination and the target directory.
		/// </summary>
		private Stream streamZipFile;
		/// <summary>
		/// Tape opened for the archive on tape destinations. It stays open for the whole zip and is
		/// closed in DoTheBackupSub's inner finally if still open.
		/// </summary>
		private Tape.Tape tape;
		private ulong tapeCapacity;
		/// <summary>
		/// When set, the end of DoTheBackupSub marks the backup as failed, whatever the zip itself
		/// reported.
		/// </summary>
		private bool tapeFull;

		/// <summary>
		/// True only for a tape destination that has append enabled. The &amp;&amp; short-circuits,
		/// so the cast to DirectTapeDrive is only reached when UsesTapeDrive has already confirmed
		/// the type.
		/// </summary>
		private bool TapeAppendEnabled
		{
			get
			{
				return instructions.UsesTapeDrive && (instructions.Destination as DirectTapeDrive).TapeAppendEnabled;
			}
		}

		/// <summary>
		/// The Lazy wrapper creates one Reports object on first access and returns that same object
		/// afterwards. As a result, every step in a run writes into one shared set of sections.
		/// </summary>
		protected Reports BackupReports
		{
			get
			{
				return reports.Value;
			}
		}
		
		// BackupEngine interface
        public override int CurrentSettingsVersion
        {
            // HandleSettingsUpgrade compares this number with the stored settingsVersion. Raising
            // it therefore needs a matching upgrade block there.
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Calls the base upgrade first, then applies this engine's blocks in version order, and
        /// always reports success. For example, settings stored at version 0 pass through all three
        /// blocks, while version 2 settings only get the file list default.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            base.HandleSettingsUpgrade();
            // Upgrades run cumulatively from the stored version. Each block moves a password one
            // step: plain text, to a hidden setting, to RSA-encrypted.
            if (settingsVersion < 1)
            {
                // A null or empty legacy password is left as it is, so the version 2 block then
                // stores an empty encrypted password.
                if (password != null && password != string.Empty)
                {
                    passwordSetting = password;
                    password = null;
                }
            }
            if (settingsVersion < 2)
            {
                if (string.IsNullOrEmpty(passwordSetting))
                {
                    _encryptedPassword = string.Empty;
                }
                else
                {
                    // RsaPasswordContainer opens the key container by its stored name on first
                    // use. The resulting cipher text is what OldEncryptedPassword later exposes.
                    _encryptedPassword = RSACryptoServiceHelper.Encrypt(RsaPasswordContainer, passwordSetting);
                }
                // The plain-text setting is always cleared, so only the encrypted form is kept.
                passwordSetting = string.Empty;
            }
            
            if (settingsVersion < 3)
            {
                // Older settings keep the previous behaviour of leaving the file list unprotected,
                // while new engines default to true.
                ProtectFileListWhenPasswordProtected = false;
            }
            return true;
        }

		/// <summary>
		/// PostStepActive and UI_PostStepControl both use this test, so the post-step counts as
		/// active exactly when its BitLocker control is offered.
		/// </summary>
		private bool DisplayBitlockerEncryption(BackupJob job)
		{
			return job.Destination is BitLockerDestination;
		}

		public override bool PostStepActive(BackupJob job)
		{
			return DisplayBitlockerEncryption(job);
		}

		/// <summary>
		/// Gives an empty list for any destination that is not a BitLocker destination.
		/// </summary>
		public override ArrayList UI_PostStepControl(BackupJob job)
		{
			ArrayList controls = new ArrayList();
			if (DisplayBitlockerEncryption(job))
			{
				controls.Add(new WinImageEnginePostStepControlBitlockerEncryption(job));
			}
			return controls;
		}

		public override BackupEngineType  BackupEngineType
		{
			get
			{
				return BackupEngineType.ZIPEngine;
			}
		}

		/// <summary>
		/// Lists the zip engine type as the only engine type allowed to back up at the same time as
		/// this one.
		/// </summary>
		public override BackupEngineType[]  CompatibleEnginesForConcurrentBackup
		{
			get
			{
				return new BackupEngineType[]{BackupEngineType.ZIPEngine};
			}
		}

	    /// <summary>
	    /// Before SetupEngine has created the instructions, the base class value is returned. After
	    /// that, the per-run catalogue path is returned, and it follows the current backup name.
	    /// </summary>
	    public override Maybe<Path> CataloguePath
        {
            get
            {
                if (instructions == null)
                {
                    return base.CataloguePath;
                }
                return instructions.CataloguePath;
            }
        }

	    /// <summary>
	    /// Starts from the base class dependencies, then adds a CSV dependency when the machine
	    /// check reports CSV support and a VSS dependency when an open file manager is chosen. A
	    /// destination dependency is always added. If the CSV check throws, it is logged as a minor
	    /// error and the rest of the list is still built.
	    /// </summary>
	    public override BackupJobDependency[] GetDependencies(BackupJob job)
		{
			var dependencies = new ArrayList(base.GetDependencies(job));
            try
            {
                if (ClusterSharedVolume.MachineHasCSVComprehensiveCheck)
                {
                    dependencies.Add(CSVDependency.GetInstance());
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Minor, "CSV", "", "Error checking CSV support", ex);
            }

		    if (job.OpenFileOptions.OFM != OpenFileManagerType.None)
		    {
				dependencies.Add(VSSDependency.GetInstance());
			}
			dependencies.Add(new DestinationDependency());
			return (BackupJobDependency[])dependencies.ToArray(typeof(BackupJobDependency));
		}

	    /// <summary>
	    /// Sends SetupActivity to each queued step, so that each step adds its activities under the
	    /// root, in queue order. The progress object attached here is only a placeholder until
	    /// DoTheBackupSub swaps in the zip's own.
	    /// </summary>
	    public override void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			LogMethodStart(root, key, description);
			myActivities = root;
			zipProgress = new ZipProgress {ExecutionKey = executionKey};
		    myActivities.Detail = zipProgress;

			foreach (GenericStep mc in mySteps)
			{
				mc(myActivities, StepCommand.SetupActivity);
			}
			LogMethodEnd();
		}

	    /// <summary>
	    /// Runs the queued steps against the activity tree. Unhandled exceptions are recorded in
	    /// the report's exceptions section under the zip engine condition code.
	    /// </summary>
	    public override void ExecuteWorkflow(bool skip)
		{
			ExecuteWorkflowSteps(skip, myActivities, mySteps, BackupConditionEnum.UNHANDLED_EXCEPTION_ZIP_ENGINE, ref BackupReports.Exceptions);
		}

		public override SelectionsCollection CreateSelections()
		{
			return new ZipEngineSelectionsCollection();
		}

		/// <summary>
		/// A new empty array is returned on every read. The loops over embedded engines in
		/// SetupEngine, SetupSelectionInstructions and StepCleanupEmbedded therefore find nothing
		/// here.
		/// </summary>
		public override IEmbeddedEngine[] EmbeddedEngines
		{
			get
			{
				return new IEmbeddedEngine[0];
			}
		}

		/// <summary>
		/// A new capabilities object is built on each read. SetupEngine stores one in the
		/// instructions, so a run keeps a single instance.
		/// </summary>
		public override EngineCapabilities EngineCapabilities
		{
			get
			{
				return new ZipEngineCapabilities();
			}
		}

		/// <summary>
		/// Destinations are listed in this order. The iSCSI destination is only offered when its
		/// service is installed.
		/// </summary>
		public override BackupDestination[] GetDestinations()
		{
			List<BackupDestination> destinations = new List<BackupDestination>();
			destinations.Add(new HardDrivePoolForFile(EngineCapabilities, this));
			destinations.Add(new DirectTapeDrive(EngineCapabilities, this));
			destinations.Add(new QuikStorDriveForFile(EngineCapabilities, this));
			destinations.Add(new LocalDirectoryForFile(EngineCapabilities, this));
			destinations.Add(new NASForFile(EngineCapabilities, this));
			if (ISCSI.IsServiceInstalled())
			{
				destinations.Add(new ISCSIForFile(EngineCapabilities, this));
			}
			return destinations.ToArray();
		}

		public override AutosizingSettingContainer GetEngineControl()
		{
			return new Controls.ZipEngineControl(this);
		}

		public override bool IsExecuteHidden
		{
			get
			{
				return true;
			}
		}

		public override bool IsElevatedRightsRequired
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Created on first use and kept in the shared reports, so conditions from the zip check
		/// and the tape check land in one section.
		/// </summary>
		private LicenseSection LicenseSection
		{
			get
			{
				if (BackupReports.LicenseSection == null)
				{
					BackupReports.LicenseSection = new LicenseSection();
				}
				return BackupReports.LicenseSection;
			}
		}
		
		/// <summary>
		/// Holds every report section for one run. Each field stays null until the step that fills
		/// it runs, and the ordering getter leaves null sections out.
		/// </summary>
		[Serializable]
		protected class Reports : FileBasedEngine.Reports
		{
		    public ExchangeCheckSection ExchangeCheckReport;
			public DataSection ZipReport;
		    public CompressionSection Compression;
			public RetensionSection Retension;
			public VssApplicationsSection VssApplicationsReport = null;
            public HyperVSection HyperVSection = null;
			public RecoverySection Recovery;
		    public RestoreSection Restore;
		    public RestoreTestSection RestoreTest;
		    public CryptoSafeGuardSection CryptoSafeGuardSection;
            public ForensicSection ForensicSection;
        
			/// <summary>
			/// Reads ZipReport without a null check, so it needs CreateBackupReportSection to have
			/// created that section first.
			/// </summary>
			public ulong Bytes
			{
				get
				{
					return ZipReport.Bytes;
				}
			}
			
			/// <summary>
			/// The order sections are added is the order they appear in the report. Restore and
			/// restore-test sections appear only for a successful run.
			/// </summary>
			public BackupReportSection [] BackupReportSections
			{
				get
				{
					ArrayList sections = new ArrayList();
					bool BackupWasSuccessful = false;
					
					// InProgress is treated as success here, because the engine marks a good run
					// as InProgress, not Completed.
					if (ZipReport != null)
						BackupWasSuccessful = ZipReport.Status == BackupReportStatus.Unknown || ZipReport.Status == BackupReportStatus.Success;
					
					if (Exceptions != null)
						sections.Add(Exceptions);
					
					if (LicenseSection != null)
						sections.Add(LicenseSection);

                    if (HyperVSection != null)
                        sections.Add(HyperVSection);

					// Recovery and Restore appear near the top of the report and RestoreTest at
					// the very end, but all three are shown only for a good run. Recovery and
					// Restore must also be non-empty.
					if (BackupWasSuccessful)
					{
						if (Recovery != null)
						{
							if (!Recovery.IsEmpty)
								sections.Add(Recovery);
						}

						if (Restore != null)
						{
							if (!Restore.IsEmpty)
								sections.Add(Restore);
						}
                    }

					if (DestinationCheck != null)
						sections.Add(DestinationCheck);
					
					if (DeleteOldBackups != null)
						sections.Add(DeleteOldBackups);
					
					// Sections from each embedded engine collection are inserted here, in the
					// collection's own order.
					foreach (EmbeddedEnginesReportSectionsCollection mc in EmbeddedEnginesReports)
						sections.AddRange(mc.ReportSections);

                    if(ExchangeCheckReport != null)
                        sections.Add(ExchangeCheckReport);

					if (ZipReport != null)
						sections.Add(ZipReport);
					
					if (Compression != null)
						sections.Add(Compression);
					
					if (Replication != null)
						sections.Add(Replication);
					
					if (OpenFileCopy != null)
						sections.Add(OpenFileCopy);

					// An empty VSS applications section is left out of the report even though it
					// exists.
					if (VssApplicationsReport != null)
					{
					    if (!VssApplicationsReport.IsEmpty)
					    {
					        sections.Add(VssApplicationsReport);
					    }
					}

					if (MediaUsage != null)
						sections.Add(MediaUsage);
					
					if (Retension != null)
						sections.Add(Retension);

				    if (CryptoSafeGuardSection != null)
				    {
				        sections.Add(CryptoSafeGuardSection);
				    }

				    if (ForensicSection != null)
				    {
				        sections.Add(ForensicSection);
				    }

					if (BackupWasSuccessful)
					{
					    if (RestoreTest != null)
					    {
					        sections.Add(RestoreTest);
					    }
					}
					return ((BackupReportSection[])(sections.ToArray(typeof(BackupReportSection))));
				}
			}
		}
		/// <summary>
		/// The factory builds an empty Reports. Marking the field NonSetting keeps the per-run
		/// report apart from the stored engine settings.
		/// </summary>
		[NonSetting()]
		Lazy<Reports> reports = new Lazy<Reports>(() => new Reports());
		/// <summary>
		/// Delegates to the shared Reports object, so the order of the report sections is decided
		/// in one place.
		/// </summary>
		public override BackupReportSection [] BackupReportSections
		{
			get
			{
				return BackupReports.BackupReportSections;
			}
		}

		[Setting()]
		private bool copyNTFSStreams = true;

		[Setting()]
		private bool preserveHiddenAttribute = true;

		[Setting()]
		private bool preserveSystemAttribute = true;

		/// <summary>
		/// Copied into the instructions in SetupEngine and given to the zip as its default level.
		/// Choosing no compression without encryption also cuts the run to one compressor thread.
		/// </summary>
		[Setting()]
		private ZLibCompressionLevel compressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
		
		/// <summary>
		/// Read through EncryptionRequiredOld, and offered to destinations as either true or null
		/// through EncryptionRequired.
		/// </summary>
		[Setting()]
		private bool encryptionRequired = false;
		
		/// <summary>
		/// Legacy plain-text password. HandleSettingsUpgrade moves it into passwordSetting and
		/// nulls it for settings older than version 1.
		/// </summary>
		[ObsoleteSetting]
		private string password = string.Empty;

		/// <summary>
		/// Intermediate store used by the upgrade chain. The version 2 block encrypts it into
		/// _encryptedPassword and then empties it.
		/// </summary>
		[ObsoleteEncryptedHiddenSetting]
		private string passwordSetting = string.Empty;

		// StringCipher variable stored in settings.
		// A simple string cannot be stored in the settings because the RSA provider's Encrypt function
		// has a restriction on the data length.
		[ObsoleteEncryptedHiddenSetting]
		private string _encryptedPassword = "";

		/// <summary>
		/// The field initializer generates a fresh container name. RsaPasswordContainer opens its
		/// provider by this name, and OldRsaPasswordContainerName exposes it.
		/// </summary>
		[ObsoleteEncryptedHiddenSetting]
		private string _rsaPasswordContainerName = RSACryptoServiceHelper.GetNewContainerName();

		/// <summary>
		/// Marked NonSerialized, so the provider object is never saved. After a load it is null,
		/// and the property below rebuilds it from the stored name.
		/// </summary>
		[NonSetting()]
        [NonSerialized()]
        RSACryptoServiceProvider _rsaPasswordContainer = null;
		/// <summary>
		/// Creates the provider on first read through ??= style assignment and returns the cached
		/// one afterwards.
		/// </summary>
		protected RSACryptoServiceProvider RsaPasswordContainer
		{
		    get
		    {
		        return _rsaPasswordContainer ?? 
                    (_rsaPasswordContainer = RSACryptoServiceHelper.CreateServiceProvider(_rsaPasswordContainerName));
		    }
		}

		/// <summary>
		/// When true, SetupEngine ignores numberOfCompressorThreads and uses the processor-based
		/// default instead.
		/// </summary>
		[Setting()]
		private bool useDefaultNumberOfThreads = true;

		[Setting()]
		private bool suppressNTFSStreamsWarning = false;

		public bool UseDefaultNumberOfThreads
		{
			get
			{
				return useDefaultNumberOfThreads;
			}
			set
			{
				useDefaultNumberOfThreads = value;
			}
		}

		public bool CopyNTFSStreams
		{
			get
			{
				// The setter ignores its value, and the stored field is only read by the NTFS
				// streams warning getter.
				return true; // Always on
			}
			set
			{
			}
		}

		public bool PreserveHiddenAttribute
		{
			get
			{
				return preserveHiddenAttribute;
			}
			set
			{
				preserveHiddenAttribute = value;
			}
		}

		public bool PreserveSystemAttribute
		{
			get
			{
				return preserveSystemAttribute;
			}
			set
			{
				preserveSystemAttribute = value;
			}
		}
		
		public bool SuppressNTFSStreamsWarning
		{
		    get
		    {
		        // Stream copying is always on. An engine saved with it turned off has that choice
		        // converted into suppressing the warning.
		        if (!copyNTFSStreams)
		        {
		            copyNTFSStreams = true;
		            suppressNTFSStreamsWarning = true;
		        }
		        return suppressNTFSStreamsWarning;
		    }
			set
			{
				suppressNTFSStreamsWarning = value;
			}
		}

        /// <summary>
        /// Copied to the instructions in SetupEngine, and from there into the catalogue builder
        /// instructions.
        /// </summary>
        [Setting()]
        private bool ignoreInvalidSpaceDotSyntaxWarnings = false;

        public bool IgnoreInvalidSpaceDotSyntaxWarnings
        {
            get
            {
                return ignoreInvalidSpaceDotSyntaxWarnings;
            }
            set
            {
                ignoreInvalidSpaceDotSyntaxWarnings = value;
            }
        }

		/// <summary>
		/// The initializer runs the processor-based default, so a new engine starts with that
		/// count. Both accessors clamp the value as well.
		/// </summary>
		[Setting()]
		private int numberOfCompressorThreads = GetDefaultNumberOfCompressorThreads();
		
		/// <summary>
		/// Clamping on read as well as on write means that a stored value outside the allowed range
		/// is never returned.
		/// </summary>
		public int NumberOfCompressorThreads
		{
			get
			{
				return limitNumberOfCompressorThreads(numberOfCompressorThreads);
			}
			set
			{
				numberOfCompressorThreads = limitNumberOfCompressorThreads(value);
			}
		}

		/// <summary>
		/// Used both as the field default and by SetupEngine when default threads are chosen. A
		/// single processor gives 0 after subtracting one, and the clamp raises it to 1. If reading
		/// the processor count fails, the result is 1.
		/// </summary>
		public static int GetDefaultNumberOfCompressorThreads()
		{
			try
			{
				// One core is left for other work, and the result is clamped between 1 and the
				// allowed maximum. For example, 8 processors give 7 threads.
				return limitNumberOfCompressorThreads((int)SystemInfo.NumberOfProcessors - 1);
			}
			catch (Exception)
			{
				return 1;
			}
		}

		public ZLibCompressionLevel CompressionLevel
		{
			get
			{
				return compressionLevel;
			}
			set
			{
				compressionLevel = value;
			}
		}

		/// <summary>
		/// Direct view of the stored flag. EncryptionRequired maps it to a nullable value for
		/// destinations.
		/// </summary>
		public bool EncryptionRequiredOld
		{
			get
			{
				return encryptionRequired;
			}
			set
			{
				encryptionRequired = value;
			}
		}

		/// <summary>
		/// Only true or null is returned. False maps to null, so the destination decides.
		/// </summary>
		public bool? EncryptionRequired
		{
			get
			{
				if (EncryptionRequiredOld)
				{
					return true;
				}
				return null;
			}
		}

		/// <summary>
		/// Clamps to between 1 and the allowed maximum. 0 or a negative number gives 1.
		/// </summary>
		public static int limitNumberOfCompressorThreads(int n)
		{
			if (n < 1)
			{
				return 1;
			}
			
			if (n > DefaultConstants.MaxNumberOfCompressorThreadsAllowed)
			{
				return DefaultConstants.MaxNumberOfCompressorThreadsAllowed;
			}
			
			return n;
		}

		/// <summary>
		/// Replaced by SetupEngine with the job's settings. DoTheBackupSub reads the VSS backup
		/// type from it, so a run needs setup first.
		/// </summary>
		[Setting()]
        private OpenFileSettings openFileSettings = null;

		/// <summary>
		/// Deserialisation constructor. It only forwards to the base class.
		/// </summary>
		public ZipEngine(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ZipEngine()
		{
		}

		public OpenFileSettings OpenFileSettings
		{
			get
			{
				return openFileSettings;
			}
			set
			{
				openFileSettings = value;
			}
		}

		/// <summary>
		/// New engines start with true, while HandleSettingsUpgrade sets it to false for settings
		/// older than version 3. The value is copied onto the zip before compression starts.
		/// </summary>
		[Setting()]
		private bool protectFileListWhenPasswordProtected = true;

		public bool ProtectFileListWhenPasswordProtected
		{
			get
			{
				return protectFileListWhenPasswordProtected;
			}
			set
			{
				protectFileListWhenPasswordProtected = value;
			}
		}

		/// <summary>
		/// Activity keys under the root for the zip activity, the VSS activity and the Exchange
		/// consistency check. The setup path and the run path must use the same keys, because
		/// activities are looked up by them.
		/// </summary>
		private const string functionKey = "DoZIP";
		private const string vssKey="VSS";
		private const string exchangeKey = "Exchange";

		/// <summary>
		/// Activities added by StepPerformBackupImpl. SkipBackupActivities ends any of them still
		/// open as skipped.
		/// </summary>
		private List<Activity> backupActivities = new List<Activity>();

		/// <summary>
		/// Filled by the compressor abortion handler while zipping. After zipping it is reported as
		/// one Major condition that lists every path.
		/// </summary>
		private List<string> compressorAbortionFileList = new List<string>();
		/// <summary>
		/// Filled by the archive-bit handler and capped at MaxArchiveBitErrorsRecorded entries.
		/// After zipping it is reported as one Major condition.
		/// </summary>
		private List<string> archiveBitErrorFileList = new List<string>();
		/// <summary>
		/// Set by the too-long streams handler. Read once after zipping to add a single summary
		/// condition, unless the warning is suppressed.
		/// </summary>
		private bool NTFSStreamsTooLong = false;

		/// <summary>
		/// Compressor exceptions are only written to the log at Info level. They add no report
		/// condition and do not change any status.
		/// </summary>
		private void myZip_LogCompressorException(object sender, ThreadExceptionEventArgs e)
		{
			LogEvent(EventLevel.Info, "Compressor exception", e.Exception + "\n\n" + e.Exception.StackTrace);
		}
		
		/// <summary>
		/// Runs on the zip's abortion event. The logical path is kept for the summary condition,
		/// and each abort is also logged as a Major error when it happens.
		/// </summary>
		private void myZip_ReportCompressorAbortionEvent(object sender, CompressorAbortionArgs e)
		{
			compressorAbortionFileList.Add(e.Filename.LogicalPath);
			LogError(ErrorLevel.Major, BackupConditionEnum.ZIP_COMPRESSION_ABORTED.ToString(), "Compression aborted : " + e.Filename, e.Exception);
		}
		
		private void myZip_NTFSStreamsTooLongEvent(string filePath)
		{
			string desc = "The NTFS streams of " + filePath +
						  " is greater than 64 KB and not stored in the zip archive";
			BackupConditionEnum code = BackupConditionEnum.ZIP_NTFS_STREAMS_TOO_LONG;

			NTFSStreamsTooLong = true;
			LogError(ErrorLevel.Minor, code.ToString(), desc);
		}

		private void myZip_ClearArchiveBitErrorEventHandler(string path)
		{
			// The number of recorded archive-bit errors is capped, so a large run cannot grow the
			// report without bound.
			if (archiveBitErrorFileList.Count < DefaultConstants.MaxArchiveBitErrorsRecorded)
			{
				EncodingValidator validator = new EncodingValidator();
				// Invalid characters are replaced with question marks, so the collected paths can
				// be placed safely into the report text.
				archiveBitErrorFileList.Add(validator.ReplaceInvalidCharWithQuestionMark(path));
			}
		}

		/// <summary>
		/// Recurses into collections first, so children end before their parent. Activities that
		/// have already ended keep their status.
		/// </summary>
		private void SkipActivity(Activity act)
		{
			if (act is ActivityCollection)
			{
				ActivityCollection actC = (ActivityCollection)act;
				for (int i = 0; i < actC.NumSubActivities; i++)
				{
					SkipActivity(actC[i]);
				}
			}
			if (!act.HasEnded)
			{
				act.End(ActivityStatus.Skipped);
			}
		}

		private void SkipBackupActivities()
		{
			foreach (Activity act in backupActivities)
			{
				SkipActivity(act);
			}
		}

		/// <summary>
		/// Runs on the background thread started in DoTheBackupSub. The body runs at least once,
		/// then repeats while a zip exists and has not finished. Because myZip is set to null after
		/// disposal, the loop also ends at that point.
		/// </summary>
		private void MonitorZip()
		{
			do {
				if (FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(executionKey))
				{
                    if (myZip != null)
                        myZip.Cancel();
					// Cancel is requested first, and acknowledgement is sent only after a 2 second
					// pause. The loop then keeps running until the zip reports finished.
					Thread.Sleep(2000);
					FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(executionKey);
				}
				// Reassigning Detail on each pass pushes the latest progress to the root activity.
				zipRootActivity.Detail = zipProgress;
				Thread.Sleep(2000);
			} while (myZip != null && !myZip.ZipProgress.IsFinished);
			// One last update after the loop shows the finished state.
			zipRootActivity.Detail = zipProgress;
		}

		/// <summary>
		/// Measures the drive that holds the temporary work directory, for a debug log line. For
		/// example, 5,368,709,120 free bytes give 5120 MB.
		/// </summary>
		long GetFreeDiskSpaceMB()
		{
			long freeDiskSpaceMB = 0;
			try
			{
				System.IO.DriveInfo di = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(BasicPreferences.GetInstance().TemporaryWorkDirectory));
				// Bytes are converted to whole MB by dividing by 1024 twice. Any failure reports
				// 0.
				freeDiskSpaceMB = di.AvailableFreeSpace / 1024 / 1024;
			}
			catch
			{
			}
			return freeDiskSpaceMB;
		}

		/// <summary>
		/// Called after the catalogue copy. It copies the zip's auxiliary archive next to the file
		/// copy target, into each target path, to tape and to FTP, depending on the destination.
		/// Every failure becomes a minor warning and the next copy is still tried. The local
		/// auxiliary file is then cleaned up and deleted.
		/// </summary>
		private void CopyAuxiliaryZip()
		{
			if (myZip == null)
			{
				return;
			}
			string methodName = "CopyAuxiliaryZip";

			// When the zip produced no auxiliary archive, a tape destination still gets a dummy
			// file in its place, so the tape layout stays the same.
			if (!myZip.AuxZip.IsEmpty)
			{
				LogEvent(EventLevel.Debug, "ZipEngine: Writing auxiliary zip.");
				string remoteFilename = myZip.AuxZip.Filename;

                // For a file copy, the auxiliary archive goes into the copy target's directory
                // under its own file name. A failure is reported with both the source and
                // destination paths.
                if (instructions.FileCopy)
                {
                	string tmpTarget = string.Empty;
					try
					{
						tmpTarget = System.IO.Path.GetDirectoryName(instructions.FileCopyTarget);
						tmpTarget = System.IO.Path.Combine(tmpTarget, remoteFilename);
						File.Copy(myZip.AuxZip.FullPath, tmpTarget, true);
					}
					catch (Exception ex)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_ERROR_STORING_AUXZIP;
                        string data = "Source path = " + myZip.AuxZip.FullPath +
									  " ; Destination path = " + tmpTarget;

						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MinorWarning, code, data, methodName));

						LogError(ErrorLevel.Minor, code, ex);
					}
                }

				// TargetPath is a Maybe, so this loop copies once when a target path is present
				// and does nothing otherwise.
				foreach (string path in instructions.TargetPath)
				{
					string tmpTarget = System.IO.Path.Combine(path, remoteFilename);
					try
					{
						File.Copy(myZip.AuxZip.FullPath, tmpTarget, true);
					}
					catch (Exception ex)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_ERROR_STORING_AUXZIP;
						string data = "Source path = " + myZip.AuxZip.FullPath +
									  " ; Destination path = " + tmpTarget;
						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MinorWarning, code, data, methodName));

						LogError(ErrorLevel.Minor, code, ex);
					}
				}
                // Writes the auxiliary archive as its own tape file through a separate Tape
                // object, tagged with the catalogue serial. The finally block closes the stream
                // and then the tape, even after a failure.
                if (instructions.Destination is DirectTapeDrive)
                {
                    Tape.Tape tape = new Tape.Tape(((DirectTapeDrive)instructions.Destination).SymbolicName);
                    DBlockTapeFile tapeFile = new DBlockTapeFile();
                    tapeFile.FullPath = myZip.AuxZip.Filename;
                    tapeFile.Serial = fileCatalogueSerial;
                    Stream tapeStream = null;
                    try
                    {
                        tape.Open();
                        tapeStream = new TapeStreamWriteAuto(tape, tapeFile);
                        myZip.AuxZip.CopyToStream(tapeStream);
                    }
                    catch (Exception ex)
                    {
                        BackupConditionEnum code = BackupConditionEnum.ZIP_ERROR_STORING_AUXZIP;
                        BackupReports.ZipReport.AddCondition(new BackupCondition(
                            BackupConditionSeverity.MinorWarning, code, string.Empty, ex.Message));

                        LogError(ErrorLevel.Minor, code, ex);
                    }
                    finally
                    {
                        if (tapeStream != null)
                            tapeStream.Close();
                        if (tape != null && tape.IsOpen)
                            tape.Close();
                    }
                }

			    // Each FTP call runs only if the previous one succeeded, and message keeps the
			    // last failure text. Only a failed transfer adds a report condition. A connect,
			    // login or path failure skips the transfer without adding one.
			    if (instructions.Destination is FTPServerForFile)
			    {
			        bool success = true;
			        string message = "";
			        FTPServerForFile ftp = (FTPServerForFile) instructions.Destination;
			        string oldPath = ftp.Path;

			        if (success) success = ftp.Client.Connect(ref message);
			        if (success) success = ftp.Client.Login(ref message);
			        if (success) success = ftp.Client.CreateBackupPath(ref message);
			        if (success)
			        {
			            success = ftp.Client.TransferSingleFile(myZip.AuxZip.FullPath, null, ref message);
			            if (success)
			            {
                            LogEvent(EventLevel.Info, "ZipEngine: Auxiliary Zip copied via FTP.");
			            }
			            else
			            {
			            	BackupConditionEnum code = BackupConditionEnum.ZIP_ERROR_STORING_AUXZIP;
			            	BackupReports.ZipReport.AddCondition(new BackupCondition(
			                                                     BackupConditionSeverity.MinorWarning, code, string.Empty, message));

			                LogEvent(EventLevel.Info, "ZipEngine: Auxiliary Zip copying failed :" + message);
			            }
			        }
			        if (success) success = ftp.Client.Disconnect(ref message);
		            // The saved path is restored whatever the transfer outcome was, even though
		            // the auxiliary upload did not change it.
		            ftp.Path = oldPath;
			    }
				// Cleanup and deletion run once all the copies have been tried.
				myZip.AuxZip.CleanUp();
				myZip.AuxZip.Delete();
			}
			else
			{
				if (instructions.Destination is DirectTapeDrive)
				{
					Tape.Tape tape = new Tape.Tape(((DirectTapeDrive)instructions.Destination).SymbolicName);
					DBlockTapeFile tapeFile = new DBlockTapeFile();
					tapeFile.FullPath = myZip.AuxZip.Filename;
					tapeFile.Serial = fileCatalogueSerial;
					Stream tapeStream = null;
					try
					{
						tape.Open();
						tapeStream = new TapeStreamWriteAuto(tape, tapeFile);
						DummyAuxZipForTape.CopyToStream(tapeStream);
					}
					catch (Exception ex)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_ERROR_STORING_AUXZIP;
						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MinorWarning, code, string.Empty, ex.Message)); 

						LogError(ErrorLevel.Minor, code, ex);
					}
					finally
					{
						if (tapeStream != null)
							tapeStream.Close();
						if (tape != null && tape.IsOpen)
							tape.Close();
					}
				}
			}

		}
		
		/// <summary>
		/// Copies the local catalogue to the file copy's catalogue folder first, then to the
		/// destination's catalogue folder, and then to tape or FTP. Missing parent folders are
		/// created. Each failure is recorded as a minor warning.
		/// </summary>
		private void BackupCatalogue()
		{
			try
			{
				// With no local catalogue there is nothing to copy, and a failed existence check
				// is treated the same way.
				if (!File.Exists(instructions.CataloguePath.LogicalPath))
				{
				    return;
				}
			}
			catch
			{
				return;
			}

            // SecondaryBackupCataloguePath only holds a path when a file copy is configured, so
            // this loop runs at most once.
            foreach (Path catalogueFileName in instructions.SecondaryBackupCataloguePath)
            {
                try
                {
                    Path parentDirName = catalogueFileName.Parent;
                    if (!Directory.Exists(parentDirName.LogicalPath))
                    {
                        Directory.CreateDirectory(parentDirName.LogicalPath);
                    }

                    // Overwriting is allowed, so a catalogue with the same name from an earlier
                    // run is replaced.
                    File.Copy(instructions.CataloguePath.LogicalPath, catalogueFileName.LogicalPath, true);
                }
                catch (Exception ex)
                {
                    BackupConditionEnum code = BackupConditionEnum.ZIP_CANNOT_WRITE_CATALOGUE_TO_DESTINATION;
                    BackupReports.ZipReport.AddCondition(new BackupCondition(
                        BackupConditionSeverity.MinorWarning, code, string.Empty, ex.Message));

                    LogError(ErrorLevel.Minor, code, ex);
                }
            }

		    foreach (Path catalogueFileName in instructions.BackupCataloguePath)
			{
				try
				{
					Path parentDirName = catalogueFileName.Parent;
					if (!Directory.Exists(parentDirName.LogicalPath))
					{
						Directory.CreateDirectory(parentDirName.LogicalPath);
					}
					
					File.Copy(instructions.CataloguePath.LogicalPath, catalogueFileName.LogicalPath, true);
				    // Only the first primary catalogue copy is tried. Both success and failure
				    // return here, so on a disk destination the tape and FTP copies below are
				    // never reached once a target path exists.
				    return;
				}
				catch(Exception ex)
				{
				    BackupConditionEnum code = BackupConditionEnum.ZIP_CANNOT_WRITE_CATALOGUE_TO_DESTINATION;
				    BackupReports.ZipReport.AddCondition(new BackupCondition(
				        BackupConditionSeverity.MinorWarning, code, string.Empty, ex.Message));

				    LogError(ErrorLevel.Minor, code, ex);
				    // Returning on failure also skips the tape and FTP copies below.
				    return;
				}
            }

            if (instructions.Destination is DirectTapeDrive)
			{
				// The tape file takes the catalogue's file name and the same catalogue serial as
				// the archive, so the two can be paired on the tape.
				Tape.Tape tape = new Tape.Tape(((DirectTapeDrive)instructions.Destination).SymbolicName);
				DBlockTapeFile tapeFile = new DBlockTapeFile();
				tapeFile.FullPath = instructions.CataloguePath.FileName.Name;
				tapeFile.Serial = fileCatalogueSerial;
				// The stream is created before the tape is opened, so the finally block can always
				// close it.
				Stream tapeStream = new TapeStreamWriteAuto(tape, tapeFile);
				try
				{
					tape.Open();
					// If the catalogue has vanished since the existence check, opening it throws.
					// That failure is recorded like any other tape error.
					using (Stream fileStream = new FileStream(instructions.CataloguePath.LogicalPath, FileMode.Open))
					{
						int bytesRead;
						int tapeBlockSize = (int)tape.TapeBlockSize;
						// Copies one tape block at a time. The last read may return fewer bytes,
						// and only the bytes actually read are written.
						byte[] buffer = new byte[tapeBlockSize];
						while ((bytesRead = fileStream.Read(buffer, 0, tapeBlockSize)) > 0)
						{
							tapeStream.Write(buffer, 0, bytesRead);
						}
					}
				}
				catch (Exception ex)
				{
					BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_CANNOT_WRITE_CATALOGUE_TO_TAPE;
					BackupReports.ZipReport.AddCondition(new BackupCondition(
						BackupConditionSeverity.MinorWarning, code, string.Empty, ex.Message));

					LogError(ErrorLevel.Minor, code, ex);
				}
				finally
				{
					tapeStream.Close();
					if (tape != null && tape.IsOpen)
						tape.Close();
				}
			}

		    if (instructions.Destination is FTPServerForFile)
		    {
		        bool success = true;
		        string message="";
		        FTPServerForFile ftp = (FTPServerForFile)instructions.Destination;
                string oldPath = ftp.Path;
                // Catalogues upload to a ".catalogues" subfolder. The original path is restored
                // afterwards so later steps use the backup folder.
                ftp.Path = ftp.Path + "/.catalogues";

		        if (success) success = ftp.Client.Connect(ref message);
		        if (success) success = ftp.Client.Login(ref message);
		        if (success) success = ftp.Client.CreateBackupPath(ref message);
                if (success) success = ftp.Client.TransferSingleFile(instructions.CataloguePath.LogicalPath, null, ref message);
		        if (success) success = ftp.Client.Disconnect(ref message);
		        ftp.Path = oldPath;
		        // The FTP outcome is only logged here. No report condition is added for the
		        // catalogue.
		        if (success)
		        {
                    LogEvent(EventLevel.Info, "ZipEngine: backup catalogue copied via FTP.");
		        }
		        else
		        {
		            LogEvent(EventLevel.Info, "ZipEngine: FTP Catalogue failed :" + message);
		        }
		    }
		}

		/// <summary>
		/// Queued first by SetupEngine. On SetupActivity or SkipStep it does nothing and returns
		/// true. On RunStep it returns false, after recording an UltraCritical license condition,
		/// when a required capability is missing.
		/// </summary>
		protected bool StepLicenseCheck(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();

			if (stepCommand != StepCommand.RunStep)
			{
				return true;
			}

		    BackupConditionEnum code = default(BackupConditionEnum);
            // Both license failures are fatal and stop the job. Warning-period notices are added
            // without stopping it.
            if (!DoLicenseCheck(instructions.Destination, BACapabilities.Zip
				, BackupConditionEnum.LICENSE_MISSING_ZIP_ENGINE, BackupConditionEnum.LICENSE_NOT_AVAILABLE_ZIP_ENGINE
				, out code))
			{
				LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, code));
				LogMethodEnd(false);
				return false;
			}
		    // The trial notice takes precedence over the subscription notice. The subscription
		    // expiry warning is added only when the zip capability is not in its warning period.
		    if (BALicenseManager.GetInstance().IsWarningPeriod(BACapabilities.Zip))
		    {
				code = AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_TRIAL_ZIP_ENGINE,
				                                          BackupConditionEnum.LICENSE_TRIAL_ZIP_ENGINE_DESKTOP, BACapabilities.Zip);
				LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, code));
			}
		    else if (BALicenseManager.GetInstance().IsWarningPeriodForSubscription())
		    {
				LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY));
			}

			AddBackupCareLicenseWarnings(LicenseSection);

            // Tape destinations need a second, tape-specific capability. It is checked the same
            // way, with its own trial notice.
            if (instructions.Destination is DirectTapeDrive)
			{
                if (!DoLicenseCheck(instructions.Destination, BACapabilities.ZipToTape
                    , BackupConditionEnum.LICENSE_MISSING_ZIP_TO_TAPE_DESTINATION, BackupConditionEnum.LICENSE_NOT_AVAILABLE_ZIP_TO_TAPE_DESTINATION
					, out code))
				{
					LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, code));
					LogMethodEnd(false);
					return false;
				}
                if (BALicenseManager.GetInstance().IsWarningPeriod(BACapabilities.ZipToTape))
				{
					code = AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_TRIAL_ZIP_TO_TAPE_DESTINATION,
					                                          BackupConditionEnum.LICENSE_TRIAL_ZIP_TO_TAPE_DESTINATION_DESKTOP, BACapabilities.ZipToTape);
					LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, code));
				}
			}
			LogMethodEnd(true);
			return true;
		}
		/// <summary>
		/// Set by StepPerformBackupImpl before the run starts. DoTheBackupSub ends it according to
		/// the zip's final progress status.
		/// </summary>
		ActivityAtomic zipActivity;
		/// <summary>
		/// Root collection whose Detail shows progress. MonitorZip writes to it from the background
		/// thread.
		/// </summary>
		ActivityCollection zipRootActivity;

		/// <summary>
		/// Progress shown on the root activity. It is a placeholder from CreateActivityTree until
		/// DoTheBackupSub replaces it with the zip's own progress object.
		/// </summary>
		ZipProgress zipProgress;
		
		public override string JobName
		{
			get
			{
				return instructions.JobName;
			}
		}
		
		/// <summary>
		/// Creates the main data section on the first call and returns the same one afterwards.
		/// Callers use it to make sure ZipReport exists before they add conditions.
		/// </summary>
		protected override BackupReportSection CreateBackupReportSection()
		{
			if (BackupReports.ZipReport == null)
			{
				BackupReports.ZipReport = new DataSection();
			}
			return BackupReports.ZipReport;
		}

        /// <summary>
        /// Created on first read and stored in the reports, so the section appears in the final
        /// report as soon as anything uses it.
        /// </summary>
        public override CryptoSafeGuardSection CryptoSafeGuardSection
        {
            get
            {
		        return BackupReports.CryptoSafeGuardSection ?? (BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection());
            }
        }
        
        /// <summary>
        /// Created on first read and stored in the reports, in the same way as the CryptoSafeGuard
        /// section.
        /// </summary>
        public override ForensicSection ForensicSection
        {
            get
            {
                return BackupReports.ForensicSection ?? (BackupReports.ForensicSection = new ForensicSection());
            }
        }

        /// <summary>
        /// Merges the current file selections with the VSS-required files, reduces them to a
        /// minimal set of paths, and returns their logical forms. Enumerating VssFiles to the end
        /// also rebuilds the instructions' CSV collection.
        /// </summary>
        protected override IEnumerable<string> PathsForRansomwareScan
        {
            get
            {
                var paths = CombineAllPaths(instructions.FileSelections.CurrentSelections, instructions.VssFiles);
                return ToMinimumPaths(paths).Select(x => x.LogicalPath);
            }
        }

        /// <summary>
        /// Resolved from the Ninject kernel on every read.
        /// </summary>
        protected override Ransomware.Common.Services.IDetectorService DetectorService
        {
            get
            {
                return NinjectKernel.Instance.Get<Ransomware.Common.Services.IDetectorService>();
            }
        }

        protected override IVssBackupSelections VssSelections
        {
            get
            {
                return instructions.VssSelections;
            }
        }

        protected override string ExecutionKey
        {
            get
            {
                return executionKey;
            }
        }

        protected override int SequenceNumber
        {
            get
            {
                return instructions.SequenceNumber;
            }
        }

        protected override string ForensicsPathDestination
        {
            get
            {
                return GetForensicsPathDestination(instructions.Destination);
            }
        }

		/// <summary>
		/// Guards the run. A destination that has a path but no target gets a Major condition and
		/// returns false after skipping the backup activities. An unreadable encryption password
		/// adds an UltraCritical condition and returns straight away, before the
		/// SkipBackupActivities call below.
		/// </summary>
		private bool DoTheBackup(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			bool result = false;

		    var destination = instructions.Destination;
		    var typedDestination = destination as IBackupDestinationWithDestinationPath;
            // Destinations with a path but no target path cannot receive the backup. A Major
            // condition is recorded and the run continues to skip the remaining activities.
            if (typedDestination != null && instructions.TargetPath.FromMaybe(null).IsNullOrEmpty())
			{
				// iSCSI destinations get their own condition code, and every other destination
				// reports the backup location as unavailable.
				CreateBackupReportSection().AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, 
                    destination is ISCSI ? BackupConditionEnum.ISCSIFailedToGetPartition : BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE, "", ""));
		        const string message = "targetPath is empty in DoTheBackup - aborting backup";
		        LogError(ErrorLevel.Major, string.Empty, message);
			}
			else if (destination.IsEncryptionPasswordUnableToBeRead)
		    {
                CreateBackupReportSection().AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, 
                    BackupConditionEnum.NO_VALID_PASSWORD_CONFIGURATION_FOR_JOB, string.Empty, "ZipEngine"));
                return false;
		    }
		    else
			{
				result = DoTheBackupSub(root);
			}
				
			// All backup activities still left open are ended as skipped, so none are left running
			// after the step.
			SkipBackupActivities();
			LogMethodEnd(result);
            
			return result;
		}
		
		/// <summary>
		/// Converts each path to its logical form, then joins the results one per line using the
		/// string helper below.
		/// </summary>
		private string ConvertPathListToString(IEnumerable<Path> pathList)
		{
			List<Path> listPath = new List<Path>(pathList);
			var listStr = listPath.ConvertAll(path => path.LogicalPath);
			return ConvertStringListToString(listStr);
		}
		
		/// <summary>
		/// Each entry is followed by a newline, so the list "a", "b" gives "a\nb\n". Invalid
		/// characters are then replaced with question marks.
		/// </summary>
		private string ConvertStringListToString(IEnumerable<string> stringList)
		{
			string errMsg = "";
			foreach (string line in stringList)
			{
				errMsg = errMsg + line + "\n";
			}
			
			EncodingValidator validator = new EncodingValidator();
			errMsg = validator.ReplaceInvalidCharWithQuestionMark(errMsg);
			return errMsg;
		}

		/// <summary>
		/// Carries out the run and returns whether the backup counts as allowed. It creates the
		/// copy manager, opens the archive stream, configures and starts the zip, builds the
		/// catalogue, and copies the catalogue and auxiliary zip. It then turns the zip's
		/// per-selection results and error lists into report conditions. Known exception types each
		/// map to one condition and set the result to false. The zip is unsubscribed and disposed
		/// in the final finally in every case.
		/// </summary>
		private bool DoTheBackupSub(ActivityCollection root)
		{
            bool backupAllowed = true;
			BackupReportSection section = CreateBackupReportSection();
			// The status is only raised to InProgress, never lowered. Earlier steps may have set a
			// worse status.
			if (section.Status < BackupReportStatus.Unknown)
			{
				section.Status = BackupReportStatus.Unknown;
			}
			
            try
            {
                // The perfmon category and counter names come from the localized settings. Any
                // failure is logged as info only.
                PerformanceCounter memPer = new PerformanceCounter(lsPerformanceCounter_Memory, lsPerformanceCounter_AvailableMBytes);
                LogEvent(EventLevel.Debug, "ZipEngine: free memory = " + memPer.NextValue() + " MB");
            }
            catch (Exception ex)
            {
                LogEvent(EventLevel.Info, "Error getting free memory info: " + ex);
            }
			LogEvent(EventLevel.Debug, "ZipEngine: free system disk space = " + GetFreeDiskSpaceMB() + " MB");
			// Assigned from the catalogue builder inside its using block and read after it. It
			// only gets a value when that block finished without throwing.
			IDictionary<FileCatalogueErrorType, IEnumerable<Path>> fileErrorRecords;

            // Stays null unless the copy manager reports invalid volumes. Both the general
            // exception handler and the check after the finally read it.
            List<string> aVolumeChangedList = null;

			try
			{
				// When VSS is requested but not enabled, the VSS activity is failed and no zipping
				// is attempted. The report sections and statistics below are skipped too.
				if (instructions.useVss && !IsVssEnabled())
				{
					BackupConditionEnum code = BackupConditionEnum.ZIP_BACKUPSTREAM_READ_ERROR_SERVER_ADMIN_RIGHTS_REQUIRED;
					BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.UltraCritical, code, string.Empty, string.Empty));

					LogError(ErrorLevel.Major, code);
					root[vssKey].End(ActivityStatus.Error);
				}
				else
				{
					BackupReports.Compression = new CompressionSection();
					BackupReports.Compression.Start();

				    // Records whether the snapshot-taken signal has already been sent, so the
				    // finally below sends it only when it is still owed.
				    bool seenVssActivityEnd = false;
                    try
                    {
                    	// Reading Volumes also rebuilds the CSV collection when VSS files are
                    	// included.
                    	List<Path> targetVolumes = instructions.Volumes;
                        WelmeVio.Replicator.Options vssOptions = new WelmeVio.Replicator.Options {UseVSS = instructions.useVss};
                    	if (vssOptions.UseVSS)
					    {
                    		// Each snapshot option gets the job's VSS backup type, and writer
                    		// failures are reported through AddVssWriterFailure.
                    		foreach (IVssSnapshotOptions opts in vssOptions.SnapshotOptions)
					    	{
					    		opts.BackupType = openFileSettings.VssBackupType;
					    		opts.WriterFailureFunc = AddVssWriterFailure;
					    	}

					        if (!instructions.VssSelections.IsEmpty)
					        {
					            vssOptions.VssSelections = Maybe<IVssSelections>.Just(instructions.VssSelections);
					        }

					        // The VSS activity starts before the copy manager is created and ends
					        // right after, so it spans snapshot creation.
					        root[vssKey].Start();
					    }

						if (!instructions.CSVCollection.IsEmpty)
						{
							LogEvent(EventLevel.Debug, instructions.CSVCollection.ToString());
						}

					    // The copy manager is disposed when this using block ends, which is after
					    // the catalogue and auxiliary zip copies.
					    using (var copyManager = CopyManager.Create(vssOptions, targetVolumes, instructions.CSVCollection))
                        {
                            LogEvent(EventLevel.Info, "ZipEngine: CopyManager set up successfully");

                            if (instructions.useVss)
                            {
                                // The VSS activity's status is derived from the zip report's
                                // status so far.
                                root[vssKey].End(BackupEngine.GetActivityStatusForReport(BackupReports.ZipReport.Status));

                            	if (instructions.HasExchange)
                            	{
                            		// The checker starts and ends the Exchange activity through
                            		// its events while the copy manager verifies the snapshots.
                            		// Its report is then kept for the final report.
                            		var consistencyChecker = new ExchangeConsistencyChecker();
                            		var exchAct = root[exchangeKey];
                                    consistencyChecker.OnStart += exchAct.Start;
                            		consistencyChecker.OnEnd += (success) => exchAct.End(success ? ActivityStatus.Success : ActivityStatus.Error);
                            		copyManager.VerifySnapshots(consistencyChecker.CheckConsistency);
                            		BackupReports.ExchangeCheckReport = consistencyChecker.Report;
                            	}
                                // The signal is sent only after the optional Exchange check has
                                // run.
                                BADaemonProxy.GetInstance().SignalVssSnapshotHasBeenTaken();

                                seenVssActivityEnd = true;
                            }

                            zipActivity.Start();


                            if (instructions.Destination is DirectTapeDrive)
							{
								// Rewinding is the default. Only a successful move to the end of
								// data, with no tape reset pending, switches the job to append.
								bool tapeWillBeRewind = true;
								LogEvent(EventLevel.Info, "ZipEngine: Write MTF to tape.");

								DirectTapeDrive destination = (DirectTapeDrive)instructions.Destination;
								DirectTapeDrive.CActions actions = (DirectTapeDrive.CActions)destination.Actions;

								// The archive tape stays open for the whole zip and is closed in
								// the finally below.
								tape = new Tape.Tape(destination.SymbolicName);
								tape.Open();

								// A one-off rewind was requested for an append-enabled tape. It is
								// reset after the backup, further down.
								if (TapeAppendEnabled && destination.RewindInNextBackupIfAppend)
								{
									LogEvent(EventLevel.Info,
												   "ZipEngine: Backup will be written from the beginning of the tape.");
								}
								else if (TapeAppendEnabled)
								{
									bool successfullyMovedToEndOfData = true;
									try
									{
										tape.MoveToTheEndOfDataset();
									}
									catch (Exception ex)
									{
										LogEvent(EventLevel.Info,
											string.Format("ZipEngine: Cannot detect end of tape: {0}", ex.Message));
										tapeWillBeRewind = true;
										successfullyMovedToEndOfData = false;
									}
									if (successfullyMovedToEndOfData && !destination.TapeWillBeReset)
									{
										tapeWillBeRewind = false;
										LogEvent(EventLevel.Info,
													   string.Format(
														"ZipEngine: Tape will be appended. Current used space = {0:F} %",
														tape.UsedSpacePercentage));
									}
									else
									{
										LogEvent(EventLevel.Info,
													   string.Format(
														   "ZipEngine: Tape will be rewound. Current used space = {0:F} %",
														   tape.UsedSpacePercentage));
									}
								}
                                instructions.Rewind = tapeWillBeRewind;
                                // The backup name is cached and depends on Rewind. It is cleared
                                // here, after Rewind is set, so the next read picks either the
                                // plain name or an indexed append name.
                                instructions.ClearBackupName();

								try
								{
									// Rewinding decides whether the header starts the tape or
									// follows the existing data. Any failure is wrapped in
									// CannotWriteMTFToTapeException, so it gets its own condition
									// further down.
									actions.WriteMTFHeader(tapeWillBeRewind, false, true, actions.NewTapeName,
															"Backup created " + DateTimeEx.Now.ToString());
								}
								catch (Exception ex)
								{
									throw new CannotWriteMTFToTapeException(ex);
								}

								var tapeFile = new DBlockTapeFile();
								// The tape file name uses BackupName, which for an appending run
								// can carry an index such as "(1)".
								tapeFile.FullPath = instructions.BackupName + instructions.EngineCapabilities.BackupFileExtension;
									
								streamZipFile = new TapeStreamWriteAuto(tape, tapeFile);
								LogEvent(EventLevel.Info, "ZipEngine: TapeStreamWriteAuto set up successfully");
								tapeCapacity = tape.Capacity;
								LogEvent(EventLevel.Debug, "ZipEngine: Tape capacity is " + tapeCapacity + " bytes.");
							}
							else
							{
								// A target in this one directory is written to a null stream, so
								// nothing reaches disk.
								if (System.IO.Path.GetDirectoryName(instructions.FileLocalTarget).ToUpper() == @"C:\5736884\3257356")
									streamZipFile = new NullStream();
								else
									streamZipFile = new
										FileStream(instructions.FileLocalTarget, FileMode.Create, FileAccess.Write);
							}

							LogEvent(EventLevel.Debug, "ZipEngine : Number of compressor threads used = " + instructions.ActualNumberOfCompressorThreads);
							// The zip is created for this run with the thread count chosen in
							// SetupEngine and the current backup name. Its progress object then
							// replaces the placeholder on the root activity.
							myZip = new WelmeVio.Zip.Zip(instructions.ActualNumberOfCompressorThreads, instructions.BackupName);
							myZip.ZipProgress.ExecutionKey = executionKey;
							zipProgress = myZip.ZipProgress;
						    zipRootActivity.Detail = zipProgress;

							// Set up destination stream
							myZip.DestStream = streamZipFile;

                            string password;
                            // Encryption is switched on only when the destination supplies a
                            // password.
                            if (instructions.Destination.TryGetEncryptionPassword(out password))
							{
								myZip.IsEncrypted = true;
								myZip.Password = password;
							}

						    myZip.ProtectFileListWhenPasswordProtected = ProtectFileListWhenPasswordProtected;

						    myZip.DefaultCompressionLevel = CompressionLevel;
							myZip.CopyNTFSStreams = CopyNTFSStreams;
							myZip.PrefixDriveLetterToPath = true;

							// Handlers subscribed here are removed in the final finally before the
							// zip is disposed.
							myZip.NTFSStreamsTooLongEvent += myZip_NTFSStreamsTooLongEvent;
							myZip.LogCompressorException += myZip_LogCompressorException;
							myZip.ReportCompressorAbortionEvent += myZip_ReportCompressorAbortionEvent;

							var backupMethod = instructions.RuntimeInstance.Method;
							// The job's backup method is mapped to the zip's enum by member name,
							// so both enums must share names. Enum.Parse throws ArgumentException
							// for a name that ZipBackupMethod lacks.
							myZip.BackupMethod = (ZipBackupMethod)Enum.Parse(typeof(ZipBackupMethod), backupMethod.ToString());
						    
							if (instructions.Destination is DirectTapeDrive)
							{
								// A tape stream is written forward only, so local file headers
								// cannot be rewritten after compression there. File streams allow
								// the rewrite.
								myZip.UpdateLocalFileHeaderAfterCompression = false;
							}
							else
							{
                            	myZip.UpdateLocalFileHeaderAfterCompression = true;
							}


                            // The selections become a lookup by directory, which each volume's
                            // traverser uses below.
                            ITraverserSelections traverserSelections = instructions.FileSelections;
                            SelectionInfo selectionInfo = SelectionInfo.FromSelections(new PathSelections(traverserSelections));
                           
                            // Environment variables in the system exclusions are expanded before
                            // they become filters. The job's own exclusions are then combined with
                            // AND, so an item must pass both keep-filters.
                            FileExclusionSelections systemExclusions = EngineCapabilities.SystemFileExclusions;
					        systemExclusions.ExpandEnvironmentVariables();
							Filter exclFilter = getFileExclusionsFilter(systemExclusions, copyManager);
							exclFilter &= getFileExclusionsFilter(instructions.FileExclusionSelections, copyManager);

                            // The copy manager supplies its own include and exclude filters, which
                            // are combined into each traverser below.
                            Filter includeFilter = copyManager.IncludeFilter;
							Filter excludeFilter = copyManager.ExcludeFilter;

							LogEvent(EventLevel.Info, "ZipEngine: File selections and exclusion set up successfully");

							foreach (Path path in targetVolumes)
							{
                                // Each volume is read at the path the copy manager translates it
                                // to. A volume that exists neither as a directory nor as a file is
                                // listed and skipped.
                                Traverser.Traverser pathTraverser = new FilesystemTraverser(copyManager.TranslatePath(path));
                                if (!pathTraverser.DirectoryExists() && !pathTraverser.FileExists())
                                {
                                    listFileSelectionNotFound.Add(path.LogicalPath);
                                    continue;
                                }
                                
                                // Precedence makes this ((selection AND exclusions) OR include)
                                // AND no-reparse-points AND exclude. The copy manager's include
                                // filter can bring back items that the selection or exclusions
                                // dropped, but its exclude filter and the reparse-point filter
                                // always apply last.
                                pathTraverser = new FilterTraverser(
										(new SelectionFilter(selectionInfo.LookupDirectory(path)) & exclFilter | includeFilter) &
										new IgnoreReparsePointsFilter() & excludeFilter, pathTraverser);

								// Traversers are added in target volume order, one per volume
								// found.
								myZip.AddTraverser(pathTraverser);
							}
							LogEvent(EventLevel.Info, "ZipEngine: Traversers set up successfully");

							myZip.CopyManager = copyManager;

							var info = instructions.FileCatalogueBuilderInstructions();
							// Catalogue entries are mapped back through the reverse translation,
							// so they record the original paths and not the translated ones.
							info.PathTranslator = copyManager.ReverseTranslatePath;

							// Rewinding a tape overwrites earlier backups, so older catalogues
							// named after this backup with a "(n)" suffix are deleted. Failures to
							// list or delete them are ignored.
							if (instructions.UsesTapeDrive && instructions.Rewind)
							{
								// For example, a backup path "Job.zip" with extension ".zip" gives
								// the search pattern "Job(*", which matches catalogues such as
								// "Job(1).bac".
								string fn = instructions.RuntimeInstance.BackupPath.Replace
										(instructions.EngineCapabilities.BackupFileExtension, string.Empty);

								string[] catFiles = new string[0];
								StringBuilder sb = new StringBuilder();
								sb.Append("Deleted old catalogues: ");
								try
								{
									catFiles = Directory.GetFiles(instructions.CatalogueDirectory.LogicalPath,
																  fn + "(*");
								}
								catch
								{
								}
								foreach (string n in catFiles)
								{
									try
									{
										File.Delete(n);
										sb.Append(n + "  ");
									}
									catch
									{
									}
								}
								LogEvent(EventLevel.Debug, sb.ToString());
							}

							// The catalogue builder is disposed when this block ends, which is
							// after the copy manager has been told the backup is complete.
							using (var colBuild = new FileCatalogueBuilderForZip(info))
							{
								try
								{
									myZip.CatalogueBuilder = colBuild;

									// The catalogue serial is copied into the tape descriptor
									// block so the archive on tape can be matched to its
									// catalogue. The auxiliary zip and catalogue tape files reuse
									// the same serial.
									fileCatalogueSerial = colBuild.Serial;
									if (streamZipFile is TapeStream)
										(streamZipFile as TapeStream).DescriptorBlock.Serial = fileCatalogueSerial;

									// The background monitor polls every 2 seconds for job
									// cancellation and pushes progress to the activity until the
									// zip reports finished. Being a background thread, it does not
									// hold the process open.
									Thread MonitorThread = new Thread(MonitorZip);
									MonitorThread.IsBackground = true;
									MonitorThread.Name = "MonitorZip";
									MonitorThread.Start();
									zipProgress = myZip.ZipProgress;

									LogEvent(EventLevel.Info, "ZipEngine: start zipping");
									// Zipping runs inside Start. The lines after it read the zip's
									// results and log completion.
									myZip.Start();
									hasLongNTFSStore = myZip.HasLongNTFSStore;
									longNTFSStoreFullPath = myZip.LongNTFSStoreFullPath;
									LogEvent(EventLevel.Info, "ZipEngine: Zip completed");
									// Stream errors are only reported when stream copying is on.
									// Suppressing the warning drops the report condition, but the
									// error is still logged.
									if (myZip.BackupStreamError && myZip.CopyNTFSStreams)
									{
										BackupConditionEnum returnCode = BackupConditionEnum.ZIP_NTFS_STREAM_ERROR;
										if (!SuppressNTFSStreamsWarning)
										{
											BackupReports.ZipReport.AddCondition(new BackupCondition(
												BackupConditionSeverity.MajorWarning, returnCode, myZip.ListOfBackupStreamErrors,
												"Server Administrator rights may be required when backing up network paths."));
										}
										LogError(ErrorLevel.Minor, returnCode.ToString(), myZip.TotalNumberOfBackupStreamErrors + " NTFS streams errors. The NTFS attributes and alternate data streams of these items are not backed up.");
									}

									// Files present in the most recent catalogue but missing now
									// give a minor warning, and the zip activity's completed
									// status becomes Error.
									if (colBuild.FilesNotFoundInMostRecentCatalogue.Count > 0)
									{
										BackupConditionEnum returnCode = BackupConditionEnum.FilesNotPresentInLastBackup;
										BackupReports.ZipReport.AddCondition(new BackupCondition(
											BackupConditionSeverity.MinorWarning, returnCode,
											ConvertPathListToString(colBuild.FilesNotFoundInMostRecentCatalogue), "ZipEngine"));
										LogError(ErrorLevel.Minor, returnCode);
										zipActivityCompletedStatus = ActivityStatus.Error;
									}

									// A null list counts as no invalid paths. The log text is
									// appended through the callback, together with a flag saying
									// whether the original log already holds text.
									if (colBuild.InvalidPaths?.Count > 0)
									{
	                                    this.AddInvalidSpaceDotSyntaxWarningToLogSection(BackupReports.ZipReport,
	                                                                                     (s) =>
	                                                                                     BackupReports.ZipReport.
	                                                                                         OriginalLog += s
	                                                                                     , !String.IsNullOrEmpty(
	                                                                                            BackupReports.ZipReport.
	                                                                                                OriginalLog),
	                                                                                     colBuild.InvalidPaths,
	                                                                                     colBuild.InvalidPathsTruncated,
	                                                                                     BackupConditionSeverity.MajorWarning);
	                                    zipActivityCompletedStatus = ActivityStatus.Warning;
                                    }

                                    foreach (WelmeVio.Zip.ZipReport.Selection sel in myZip.ZipReport.Selections)
									{
										if (sel.Status != WelmeVio.Zip.ZipReport.SelectionStatus.Normal)
										{
											// A single selection that is not OK marks the whole
											// copy and the whole catalogue as failed.
											copyManager.SetAllFailed();
											colBuild.SetBackupFailed();
											break;
										}
									}
								}
								catch (Exception ex)
								{
                                    LoggingHelper.LogError(ex, "", ErrorLevel.Minor);
									copyManager.SetAllFailed();
									colBuild.SetBackupFailed();
									// The copy and catalogue are marked failed before rethrowing,
									// so the outer handlers can map the exception to a report
									// condition.
									throw;
								}
								finally
								{
                                    try
                                    {
										// A null VSS selection counts as system state not selected
										// for the recovery section.
										var anyDirectorySelected =
										instructions.VssSelections != null
										&& instructions.VssSelections.SystemStateSelected;

										BackupReports.Recovery = new RecoverySection
										(
										false, // generateBootDisk
										false, // generateRepairingDisk
										WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Zip,
										RecoverySection.HardwareType.None,
										anyDirectorySelected,
										false,
										false,
										false
										);

									    if (instructions.VssSelections.HasActiveSelections && instructions.useVss && instructions.VssSelections.IncludeFiles)
									    {
                                            BackupReports.VssApplicationsReport =
                                                new VssApplicationsSection(instructions.VssSelections.SystemStateSelected,
                                                                           !instructions.UsesTapeDrive);
									    }

                                        // The section is always created, even when no VSS files
                                        // were included. Because of this, Hyper-V log checks and
                                        // report generation below never see a null section.
                                        if (BackupReports.VssApplicationsReport == null)
                                        {
                                            BackupReports.VssApplicationsReport = new VssApplicationsSection(instructions.VssSelections.SystemStateSelected,
                                                                          !instructions.UsesTapeDrive);
                                        }
                                    }
                                    finally
                                    {
                                        // This call sits in a finally, so it runs even if building
                                        // the recovery or VSS sections throws. It always receives
                                        // a non-null VSS report section.
                                        copyManager.BackupComplete(Maybe<IVssMetadataSaver>.Just(colBuild), Maybe<VssApplicationsSection>.Just(BackupReports.VssApplicationsReport));
                                    }
                                    if (instructions.HasHyperV)
                                    {
                                        // Hyper-V event log errors are searched from the end of
                                        // the ransomware scan if that step exists, otherwise from
                                        // the start of the job.
                                        var scanStartTime = myActivities[RansomwareScanKey]?.EndDateTime ?? myActivities.StartDateTime;
                                        
                                        BackupReports.VssApplicationsReport.CheckHyperVEventLogForErrors(scanStartTime);
                                    }

                                    try
                                    {
                                        // Invalid volumes are only recorded here, and the
                                        // condition is added after the outer handlers. A failure
                                        // in this check is logged as minor and leaves the list
                                        // null.
                                        var volumes = copyManager.GetInvalidVolumes().Select(v => v.ToString()).ToList();
                                        if (volumes.Count > 0)
                                        {
                                            aVolumeChangedList = volumes;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LoggingHelper.LogError(e, "Failed to check VSS snapshot validity", ErrorLevel.Minor);
                                    }
                                }

								fileErrorRecords = colBuild.CatalogueErrorRecords;
							}

							LogEvent(EventLevel.Info, "ZipEngine: copy backup catalogue.");

							// The catalogue is copied before the auxiliary zip, and both copies
							// run while the copy manager is still open.
							BackupCatalogue();

							CopyAuxiliaryZip();

							// The one-off rewind request is cleared both in memory and in the
							// saved append settings, so the next run appends again.
							if (TapeAppendEnabled && (instructions.Destination as DirectTapeDrive).RewindInNextBackupIfAppend)
						    {
                                (instructions.Destination as DirectTapeDrive).RewindInNextBackupIfAppend = false;
						    	new DirectTapeDriveApppendSettings(JobKey)
						    	{
						    		RewindInNextBackupIfAppend = false
						    	}.Save();
						    }
						}
                    }
                    finally
					{
						// A snapshot-taken signal is still sent if the copy manager failed before
						// sending one. Without it, anything waiting on the signal would wait
						// forever.
						if (instructions.useVss && !seenVssActivityEnd)
						{
                            BADaemonProxy.GetInstance().SignalVssSnapshotHasBeenTaken();
                        }


                        LogEvent(EventLevel.Info, "ZipEngine: Closing zip archive");

					    // The archive tape is closed here, whether or not zipping succeeded.
					    if (tape != null)
                        {
                            if (tape.IsOpen)
						    {
                                tape.Close();
						    }
                        }
				    }

                    try
                    {
                        // Each virtual machine that the CSV collection lists as missed adds a
                        // minor Hyper-V condition when the VSS section exists. A failure reading
                        // the list adds a Major condition instead.
                        if (instructions.HasHyperV)
                        {
                            foreach (var vm in instructions.CSVCollection.ListOfVmMissedBackupInHtml)
                            {
                                var code = BackupConditionEnum.HYPERV_CHECK_UNABLE_TO_ACCESS_FILES_IN_BACKUP;
                                if (BackupReports.VssApplicationsReport != null)
                                    BackupReports.VssApplicationsReport.AddHyperVCondition(new BackupCondition(
                                        BackupConditionSeverity.MinorWarning, code, vm, "CSV Backup")
                                    );
                                LogError(ErrorLevel.Minor, code.ToString(), vm);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var code = BackupConditionEnum.WmiPropertyDoesNotExists;
                        if (BackupReports.VssApplicationsReport != null)
                            BackupReports.VssApplicationsReport.AddHyperVCondition(new BackupCondition(
                                BackupConditionSeverity.MajorWarning, code,
                                e.Message, "CSV Backup")
                            );
                        LogError(ErrorLevel.Minor, code, e);
                    }
					
					StringBuilder errors = new StringBuilder();
					errors.Append("\n");
					ulong checkTotalSkippedFiles = 0;
					// Each selection becomes a report section. A Cancelled or Error selection also
					// sets the whole zip report's status, and the last such selection decides it.
					foreach (WelmeVio.Zip.ZipReport.Selection sel in myZip.ZipReport.Selections)
					{
						SelectionSection selSec = new SelectionSection();
						selSec.ComputerName = ComputerName;
						selSec.SelectionName = sel.Key;

						BackupSelectionSection backupSelection = new BackupSelectionSection();
						switch (sel.Status)
						{
							case WelmeVio.Zip.ZipReport.SelectionStatus.Normal:
								// Normal maps to Unknown, which is the status this engine treats
								// as a good run elsewhere.
								backupSelection.Status = BackupReportStatus.Unknown;
								break;
							case WelmeVio.Zip.ZipReport.SelectionStatus.Cancelled:
								BackupReports.ZipReport.Status =
									backupSelection.Status = BackupReportStatus.Cancelled;
								break;
							case WelmeVio.Zip.ZipReport.SelectionStatus.Error:
								BackupReports.ZipReport.Status =
									backupSelection.Status = BackupReportStatus.Errors;
								break;
						}

						backupSelection.Files = sel.Files;
						backupSelection.Directories = sel.Directories;
						backupSelection.NumberSkipped = sel.SkippedFiles;

						backupSelection.AddSkippedFiles((ICollection)sel.SkippedFilesList);
						foreach (string skippedFiles in sel.SkippedFilesList)
						{
							errors.Append("\n" + skippedFiles);
						}

						backupSelection.Bytes = sel.Bytes;
						backupSelection.Started = sel.StartDateTime;
						backupSelection.Completed = sel.FinishDateTime;
						backupSelection.TimeTaken = sel.TimeTaken.ToString();
						backupSelection.Log = sel.Summary;
						selSec.BackupSelection = backupSelection;

						// Selection keys starting with two backslashes are reported as network
						// files, and all others as local files.
						selSec.SelectionDataType = sel.Key.StartsWith(@"\\") ? DataType.NetworkFiles : DataType.LocalFiles;
						
						BackupReports.ZipReport.Add(selSec);

						// The deduplication check is best effort. Any exception is swallowed and
						// the volume is simply not listed.
						try
						{
							if (Volume.IsVolumeDeduplicated(selSec.SelectionName + @"\"))
							{
								Path selPath = Path.FromString(selSec.SelectionName);
								BackupReports.ZipReport.AddDedupBackupNonOptimisedVolume(selPath.LogicalPath);
							}

                        }
						catch
						{
						}
						
						// The sum over all selections feeds the minor skip conditions below.
						checkTotalSkippedFiles += backupSelection.NumberSkipped;
					}

					string errorText = new EncodingValidator().ReplaceInvalidCharWithQuestionMark(errors.ToString());
					
					// When skipped files exceed the maximum, the run fails fatally with the full
					// list. When they stay within the limit, the per-stage conditions below report
					// them as minor errors instead.
					if (myZip.TotalNumberOfSkippedFiles > DefaultConstants.MaxSkippedFilesAllowed)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_TOO_MANY_SKIPPED_FILES;
						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.UltraCritical, code, myZip.AllSkippedFiles, "Zip"));
						LogError(ErrorLevel.Major, code.ToString(), myZip.AllSkippedFiles);
					}

					// The skip count summed over selections gates these minor conditions. The
					// Fatal case above uses the zip's own total.
					if (checkTotalSkippedFiles <= DefaultConstants.MaxSkippedFilesAllowed && myZip.NumberOfSkippedFilesInInputStreamer > 0)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_TOO_MANY_SKIPPED_FILES;

						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MinorWarning, code, errorText,
							"Zip InputStreamer"));
						LogError(ErrorLevel.Minor, code);
						zipActivityCompletedStatus = ActivityStatus.Error;
					}

					if (checkTotalSkippedFiles <= DefaultConstants.MaxSkippedFilesAllowed && myZip.NumberOfSkippedFilesInCompressor > 0)
					{
						BackupConditionEnum code = BackupConditionEnum.ZIP_FILE_SKIPPED_DUE_TO_COMPRESSOR_ERROR;

						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MinorWarning, code, errorText,
							"Zip Compressor"));
						LogError(ErrorLevel.Minor, code);
						zipActivityCompletedStatus = ActivityStatus.Error;
					}
					
					if (compressorAbortionFileList.Count > 0)
					{
						string errMsg = ConvertStringListToString(compressorAbortionFileList);
						BackupConditionEnum code = BackupConditionEnum.ZIP_COMPRESSION_ABORTED;

						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MajorWarning, code, errMsg,
							"Zip Compressor"));
						LogError(ErrorLevel.Minor, code);
						zipActivityCompletedStatus = ActivityStatus.Error;
					}
					
					if (archiveBitErrorFileList.Count > 0)
					{
						string errMsg = ConvertStringListToString(archiveBitErrorFileList);
						BackupConditionEnum code = BackupConditionEnum.ZIP_CANNOT_CLEAR_ARCHIVE_BIT;

						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MajorWarning, code, errMsg,
							"Zip OutputStreamer"));
						LogError(ErrorLevel.Minor, code);
						zipActivityCompletedStatus = ActivityStatus.Error;
					}
					
					if (listFileSelectionNotFound.Count > 0)
					{
						string errMsg = ConvertStringListToString(listFileSelectionNotFound);
						BackupConditionEnum code = BackupConditionEnum.NTBACKUP_LOG_2000_WARNING_MESSAGE_SELECTION_FILE_S_COULD_NOT_BE_FOUND;
						
						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MajorWarning, code, errMsg,
							"Zip InputStreamer"));
						LogError(ErrorLevel.Major, code);
					}

					// Each catalogue error type adds its own Major condition listing its paths.
					// All three known types map to the same condition code.
					foreach(var p in fileErrorRecords)
					{
						var type = p.Key;
						string seleMsg = ConvertPathListToString(p.Value);
                        
						BackupConditionEnum code = BackupConditionEnum.BACKUP_SKIPPED_FILES;
						switch(type)
						{
							case FileCatalogueErrorType.DuplicateSerial:
								code = BackupConditionEnum.BACKUP_SKIPPED_FILES;
							break;
							case FileCatalogueErrorType.Corrupted:
								code = BackupConditionEnum.BACKUP_SKIPPED_FILES;
							break;
							case FileCatalogueErrorType.DuplicateItem:
								code = BackupConditionEnum.BACKUP_SKIPPED_FILES;
							break;
						}
                        
						BackupReports.ZipReport.AddCondition(new BackupCondition(
							BackupConditionSeverity.MajorWarning, code, seleMsg, "ZipEngine"));
						LogError(ErrorLevel.Minor, code);
						zipActivityCompletedStatus = ActivityStatus.Error;
					}

					// The restore section is built only for a run that is in progress or
					// completed. If the catalogue holds several summaries, the last one wins.
					if (BackupReports.ZipReport.Status == BackupReportStatus.Unknown
						|| BackupReports.ZipReport.Status == BackupReportStatus.Success)
					{
					    try
                        {
                            // The catalogue name is rebuilt from CatalogueName plus ".bac", the
                            // same name the catalogue builder was given.
                            var cataloguePath = instructions.CatalogueDirectory.Construct((Path.Component)(instructions.CatalogueName + ".bac"));

                            // A failure reading the summaries is only logged, and the restore
                            // section stays empty.
                            var summaryList = BackupSummary.FromFileCatalogue(cataloguePath);
                            foreach (var summary in summaryList)
                            {
                                BackupReports.Restore = new RestoreSection(summary);
                            }

                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError(ErrorLevel.Major, "BackupReport", "BR01", "Failed to add Restore section to the report", ex);
                        }
					}

					BackupReports.Compression.End();
					// The original size is the byte total of all selections. The compressed size
					// starts as the zip's own count and may be replaced by the file size below.
					BackupReports.Compression.OriginalSize = BackupReports.ZipReport.Bytes;
					BackupReports.Compression.CompressedSize = myZip.ZipProgress.CompressedBytes;
					
					ulong compressedFileLength = 0;
					try
					{
                        // The on-disk size of the archive is used when available, because it can
                        // differ from the compressed byte count. A tape target has no local file,
                        // so the progress count is kept.
                        if (!string.IsNullOrEmpty(instructions.FileLocalTarget) && File.Exists(instructions.FileLocalTarget))
                            compressedFileLength = FileRoutines.GetCompressedFileSize(instructions.FileLocalTarget);
					}
					catch
					{
					}
					if (compressedFileLength > 0)
					{
						BackupReports.Compression.CompressedSize = compressedFileLength;
					}
					
					// The compression type is fixed text, and the section status is set to
					// Unknown, the status this engine treats as good.
					BackupReports.Compression.CompressionType = "ZIP-64";
					BackupReports.Compression.Status = BackupReportStatus.Unknown;

					BackupReports.Compression.Log = "ZIP file: " + instructions.DisplayTarget + "\n";
				}
		    }
            catch (SnapshotException ex)
            {
                // A snapshot failure ends the VSS activity with Error and maps the VSS error code
                // to a condition. Each handler below likewise maps one exception type to one
                // condition and sets the result to false.
                if (instructions.useVss)
                {
                    root[vssKey].End(ActivityStatus.Error);
                }

                var condition = BackupEngine.vssError2BackupConditionEnum(ex.ErrorCode);
                AddVssCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, condition, ex.Message, ex.Message), BackupReports.ZipReport);
                LogError(ErrorLevel.Major, condition, ex);
                backupAllowed = false;
            }
		    catch (NoTapeInDriveException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_NO_TAPE_IN_DRIVE;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (OperationNotSupportedException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_OPERATION_NOT_SUPPORTED;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (WriteProtectedException ex)
			{
				// A write-protected tape is reported as MajorWarning rather than UltraCritical,
				// but it still fails the backup.
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_WRITED_PROTECTED;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.MajorWarning, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (NoTapeDriveException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_NO_TAPE_DRIVE;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (EndOfTapeException ex)
			{
				// Reaching the end of tape is reported with the unspecified tape error code.
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_UNSPECIFIED_TAPE_ERROR;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (DeviceNotReadyException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_TAPE_DRIVE_NOT_READY;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (MediaMayHaveChangedException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_MEDIA_MAY_HAVE_CHANGED;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (TapeCRCErrorException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_CRC_ERROR;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (TapeWin32Exception ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_UNSPECIFIED_TAPE_ERROR;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (EndOfCentralDirectoryException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_END_OF_CENTRAL_DIRECTORY_IO;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (Zip64Exception ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP64_ERROR_GENERAL;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (LocalFileHeaderException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_LOCAL_FILE_HEADER_IO;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, string.Empty, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch(CannotWriteMTFToTapeException ex)
			{
				// The condition carries the inner exception's message. The wrapper thrown at the
				// header write is always built from a caught exception, so an inner exception is
				// present.
				BackupConditionEnum code = BackupConditionEnum.ZIP_TAPE_CANNOT_WRITE_MTF_HEADER;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, ex.InnerException.Message, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
			catch (IOException ex)
			{
				// CentralDirectoryException is caught after this handler, which C# only allows
				// when it does not derive from IOException.
				BackupConditionEnum code = BackupConditionEnum.ZIP_IOEXCEPTION;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, ex.Message, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
            catch (CentralDirectoryException ex)
			{
				BackupConditionEnum code = BackupConditionEnum.ZIP_END_OF_CENTRAL_DIRECTORY_IO;
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.UltraCritical, code, ex.Message, ex.Message));
				LogError(ErrorLevel.Major, code, ex);
				backupAllowed = false;
			}
            catch (ConcurrentCSVBackupException ex)
            {
                var code = BackupConditionEnum.CANNOT_RUN_CONCURRENT_CSV_BACKUP;
                BackupReports.ZipReport.AddCondition(new BackupCondition(
                    BackupConditionSeverity.UltraCritical, code, ex.Message, ""));
                LogError(ErrorLevel.Major, code, ex);
                backupAllowed = false;
            }
            catch (PrepareCSVException ex)
            {
                var code = BackupConditionEnum.CANNOT_PREPARE_CLUSTER_SHARED_VOLUME;
                BackupReports.ZipReport.AddCondition(new BackupCondition(
                    BackupConditionSeverity.UltraCritical, code, ex.Message, ""));
                LogError(ErrorLevel.Major, code, ex);
                backupAllowed = false;
            }
            catch (ClusterException ex)
            {
                var code = BackupConditionEnum.CANNOT_PROCESS_CLUSTER_SHARED_VOLUME;
                BackupReports.ZipReport.AddCondition(new BackupCondition(
                    BackupConditionSeverity.UltraCritical, code, ex.Message, ""));
                LogError(ErrorLevel.Major, code, ex);
                backupAllowed = false;
            }
			catch (Exception ex)
			{
			    // When a snapshot volume went invalid, any exception is blamed on the deleted
			    // snapshot. That condition is added to the report after the finally block.
			    if (aVolumeChangedList != null && aVolumeChangedList.Count > 0)
			    {
			        LogError(ErrorLevel.Major, BackupConditionEnum.VSS_SNAPSHOT_DELETED_BY_VSS, ex);
                }
                else if (ex is BackupReadException)
				{
					BackupConditionEnum code = BackupConditionEnum.ZIP_IOEXCEPTION;
					BackupReports.ZipReport.AddCondition(new BackupCondition(
						BackupConditionSeverity.UltraCritical, code, ex.Message, ex.Message));
					LogError(ErrorLevel.Major, code, ex);
				}
				else
				{
					BackupConditionEnum code = BackupConditionEnum.ZIP_UNSPECIFIED_ZIPENGINE_EXCEPTION;
					BackupReports.ZipReport.AddCondition(new BackupCondition(
						BackupConditionSeverity.UltraCritical, code, ex.Message + "\n  " + ex.StackTrace.ToString(), ex.Source));
					LogError(ErrorLevel.Major, code.ToString(), "ZipEngine Error", ex, ex.StackTrace);
				}
                backupAllowed = false;
            }
            finally
            {
				// The zip is disposed and cleared even if unsubscribing throws. Clearing it also
				// ends MonitorZip's loop.
				if (myZip != null)
				{
					try
					{
						myZip.NTFSStreamsTooLongEvent -= myZip_NTFSStreamsTooLongEvent;
						myZip.LogCompressorException -= myZip_LogCompressorException;
						myZip.ReportCompressorAbortionEvent -= myZip_ReportCompressorAbortionEvent;
						// Input streamer skips above the maximum fail the backup, even if no
						// exception was thrown.
						if (myZip.NumberOfSkippedFilesInInputStreamer > DefaultConstants.MaxSkippedFilesAllowed)
						{
							backupAllowed = false;
						}
					}
					finally
					{
						myZip.Dispose();
						myZip = null;
					}
				}
            }

            // Volumes whose snapshot went invalid during the run fail the backup, even if zipping
            // itself succeeded.
            if (aVolumeChangedList != null && aVolumeChangedList.Count > 0)
            {
                // For example, volumes "C:\" and "D:\" give "C:\, D:\" in the message.
                string vol = string.Join(", ", aVolumeChangedList);
                BackupReports.ZipReport.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning,
                                    BackupConditionEnum.VSS_SNAPSHOT_DELETED_BY_VSS,
                                    String.Format(lsVssSnapshotDeletedDuringBackup, vol), String.Empty));
                backupAllowed = false;
            }

	        const string ntfsStreamsTooLong = "The NTFS streams of one or more files are greater than 64 KB and not stored in the zip archive";
	        // This reads the field, not the property, because the property getter also forces
	        // stream copying on. The summary warning is added once here, while each file was
	        // logged as it occurred.
	        if (!suppressNTFSStreamsWarning && NTFSStreamsTooLong)
			{
				BackupReports.ZipReport.AddCondition(new BackupCondition(
					BackupConditionSeverity.MajorWarning,
					BackupConditionEnum.ZIP_NTFS_STREAMS_TOO_LONG,
					ntfsStreamsTooLong, string.Empty));
			}

		    const string generateHyperVSectionTitle = "Generate HyperVSection (ZipEngine)";
		    if (BackupReports.VssApplicationsReport != null)
		    {
                // The chain only produces a Hyper-V section when a catalogue path, a backup
                // summary and Hyper-V components all exist. Each missing link is logged and gives
                // null.
                BackupReports.HyperVSection = CataloguePath
                    .OrElse(() => LogDebug(generateHyperVSectionTitle, "No CataloguePath"))
                    .SelectMany(cataloguePath => BackupSummary.FromFileCatalogue(cataloguePath)
                    .OrElse(() => LogDebug(generateHyperVSectionTitle, "No backup summary")), (cataloguePath, summary) => new {cataloguePath, summary})
                    .SelectMany(a => BackupReports.VssApplicationsReport
                    .GenerateHyperVReportSection(a.summary, false)
                    .OrElse(() => LogDebug(generateHyperVSectionTitle, "No HyperV components")), (a, hyperVSection) => hyperVSection)
                    .OrDefault();
		    }
            else
            {
                LogDebug(generateHyperVSectionTitle, "No VssApplicationSection");
            }
            
			// A progress object is guaranteed here, so the run can still be marked failed below.
			if (zipProgress == null)
			{
				zipProgress = new ZipProgress();
			}
		    // A full tape fails the backup whatever the zip reported.
		    if (tapeFull) backupAllowed = false;
			// A failed run forces the progress to failed and the report to Errors, so the switch
			// below ends the zip activity with Error.
			if (!backupAllowed)
			{
				zipProgress.SetStatus(ZipProgressStatus.failed);
				BackupReports.ZipReport.Status = BackupReportStatus.Errors;
			}
		    // The activity's end status follows the zip progress status, and a failure found after
		    // zipping has already forced it to Error above. Only Aborted, Error and Finished end
		    // the activity; any other progress status leaves it open here.
		    switch (zipProgress.Status)
            {
            	case ZipProgressStatus.cancelled:
            		zipActivity.End(ActivityStatus.Cancelled);
            		break;
		        case ZipProgressStatus.failed:
		            zipActivity.End(ActivityStatus.Error);
		            break;
		        case ZipProgressStatus.completed:
		            zipActivity.End(zipActivityCompletedStatus);
		            break;
		    }

			return backupAllowed;
		}

		/// <summary>
		/// On SetupActivity it adds the VSS activity, the Exchange activity and the zip activity,
		/// in that order, and records them for skipping. On SkipStep it ends them as skipped. On
		/// RunStep it stores the zip and root activities for DoTheBackupSub and runs the backup.
		/// </summary>
		protected override bool StepPerformBackupImpl(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string activityCaption = ZipEngineSteps.ZIP;
			if (stepCommand == StepCommand.SetupActivity)
			{
				if (instructions.useVss)
				{
					root.AddActivityAtomic(vssKey, ZipEngineSteps.VSS);
					backupActivities.Add(root[vssKey]);

					if (instructions.HasExchange)
					{
						root.AddActivityAtomic(exchangeKey, ZipEngineSteps.ExchangeConsistencyCheck);
						backupActivities.Add(root[exchangeKey]);
					}
				}

				root.AddActivityAtomic(functionKey, activityCaption);
				backupActivities.Add(root[functionKey]);
				LogMethodEnd(true);
				return true;
			}
			// CreateActivityTree must have run first, because this cast relies on the activity it
			// added.
			ActivityAtomic a = (ActivityAtomic)root[functionKey];
			
			if (stepCommand == StepCommand.SkipStep)
			{
				SkipBackupActivities();
				LogMethodEnd(true);
				return true;
			}

			// These fields are how DoTheBackupSub and MonitorZip reach the activities.
			zipActivity = a;
			zipRootActivity = root;
			// Protector access is held only while the backup runs, and is given back when the
			// using block ends.
			using (GrantProtectorAccess(instructions.Destination, ProtectorFilterHandlingPolicy.KeepNew))
			{
				return DoTheBackup(root, stepCommand);
			}
		}
		
		/// <summary>
		/// Only RunStep does any work. SetupActivity and SkipStep return true without adding an
		/// activity.
		/// </summary>
		private bool StepCleanupEmbedded(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			
			if (stepCommand == StepCommand.RunStep)
			{
				foreach (IEmbeddedEngine mc in EmbeddedEngines)
				{
					if (mc.RequiresExecution)
					{
						mc.CleanupEmbedded();
					}
				}
			}
			LogMethodEnd(true);
			return true;
		}

		/// <summary>
		/// Media usage is compiled from the destination, the medium and the bytes zipped.
		/// CannotCompileMediaUsageException is ignored, any other exception is logged as minor, and
		/// the activity ends as Success in every case.
		/// </summary>
		protected bool StepCompileMediaUsage(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string activityCaption = FileBasedEngineSteps.CompileMediaUsageReport;

			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepCompileMediaUsage", activityCaption);
				LogMethodEnd(true);
				return true;
			}
			
            Activity StepCompileMediaUsage = root["StepCompileMediaUsage"];
			if (stepCommand == StepCommand.SkipStep)
			{
				StepCompileMediaUsage.Start();
				StepCompileMediaUsage.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			StepCompileMediaUsage.Start();
			if (instructions.Destination.Actions.SupportsMediaUsage)
			{
				try
				{
					BackupReports.MediaUsage = instructions.Destination.Actions.MediaUsage(instructions.Medium, BackupReports.Bytes);
				}
				catch (MediaUsageSection.CannotCompileMediaUsageException)
				{
				}
				catch (Exception ex)
				{
					LogError(ErrorLevel.Minor, BackupConditionEnum.MEDIA_USAGE_CANNOT_COMPILE, ex);
				}
			}
			StepCompileMediaUsage.End(ActivityStatus.Success);
			LogMethodEnd(true);
			return true;
		}

	    /// <summary>
	    /// Queued only for tape destinations with retension enabled, so the cast to the tape
	    /// drive's actions holds. A failed retension adds a MajorWarning and ends the activity with
	    /// Warning, and the step still returns true.
	    /// </summary>
	    protected bool StepRetensionTape(ActivityCollection root, StepCommand stepCommand)
		{
			LogMethodStart();
			string activityCaption = ZipEngineSteps.Retension;

			if (stepCommand == StepCommand.SetupActivity)
			{
				root.AddActivityAtomic("StepRetensionTape", activityCaption);
				LogMethodEnd(true);
				return true;
			}
			
            Activity StepRetensionTape = root["StepRetensionTape"];
			if (stepCommand == StepCommand.SkipStep)
			{
				StepRetensionTape.Start();
				StepRetensionTape.End(ActivityStatus.Skipped);
				LogMethodEnd(true);
				return true;
			}

			StepRetensionTape.Start();
			BackupReports.Retension = new RetensionSection();
			if (((DirectTapeDrive.CActions)instructions.Destination.Actions).Retension())
			{
				BackupReports.Retension.Status = BackupReportStatus.Unknown;
				StepRetensionTape.End(ActivityStatus.Success);
			}
			else
			{
				BackupReports.Retension.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.ZIP_TAPE_UNSPECIFIED_TAPE_ERROR, string.Empty, LogCategory.Category));
				StepRetensionTape.End(ActivityStatus.Warning);
			}
			LogMethodEnd(true);
			return true;
		}

		/// <summary>
		/// Must run before CreateActivityTree and ExecuteWorkflow. It builds the execution key and
		/// the instructions, and attaches the destination, the runtime instance, the selections and
		/// the hardware in that order. It then picks the thread count and queues the steps.
		/// </summary>
		public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
		{
			LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);
			executionKey = new BackupJobs.ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
			instructions = new ZipInstructions(backupJobKey, GetVariables());
			eb = instructions;
			instructions.EngineCapabilities = EngineCapabilities;
			instructions.OpenFileSettings = openFileSettings;
			instructions.CompressionLevel = CompressionLevel;
			instructions.ExecutionKey = executionKey;
			instructions.Embedded = OperationMode == EngineOperationMode.Embedded;
			ea = BackupReports;
			// A new queue is created on each call, so calling setup again does not keep steps from
			// an earlier run.
			mySteps = new Queue();
			// The old RSA-encrypted password is handed to the destination before it is attached to
			// the instructions.
			destination.SetOldEncryptedPasswordIfRequired(this);
			instructions.Destination = destination;
			instructions.SetupRuntimeInstance(instance, backupJobName, MachineName, backupJobSeqNumber);
			// This must follow setting Destination, because selection setup and hardware setup
			// read it. SetupHardware throws for unsupported destinations.
			instructions.SetupSelectionInstructions((ZipEngineSelectionsCollection)selectionsCollection, openFileSettings, EmbeddedEngines);
			instructions.SetupHardware(destination, medium);
			OpenFileSettings = openFileSettings;

			// For example, with default threads chosen on 4 processors, 3 threads are used. With
			// Z_NO_COMPRESSION and no encryption, the count then drops to 1 whatever was chosen.
			if (useDefaultNumberOfThreads)
			{
				instructions.ActualNumberOfCompressorThreads = GetDefaultNumberOfCompressorThreads();
			}
			else
			{
				instructions.ActualNumberOfCompressorThreads = numberOfCompressorThreads;
			}

			// With no compression and no encryption there is no work to share between threads, so
			// only one compressor thread is used.
			if (instructions.CompressionLevel == ZLibCompressionLevel.Z_NO_COMPRESSION && !instructions.Destination.IsEncryptionEnabled())
			{
				instructions.ActualNumberOfCompressorThreads = 1;
			}

			instructions.IgnoreInvalidSpaceDotSyntaxWarnings = IgnoreInvalidSpaceDotSyntaxWarnings;

			// The queue order is the run order. License and checks come first, then cache
			// activation, the backup, copies, media usage, retension, cleanup and eject.
			mySteps.Enqueue(new GenericStep(StepLicenseCheck));
			// Optional checks are queued only when their feature is enabled.
			if (ProductConfig.CheckGuestCheckpoints)
			{
				mySteps.Enqueue(new GenericStep(StepCheckpointDelete));
			}
			if (IsForensicDataCollectionEnabled)
			{
				mySteps.Enqueue(new GenericStep(StepCollectForensics));
			}
			if (CryptoSafeGuardEnabled)
			{
				mySteps.Enqueue(new GenericStep(StepRansomwareScan));
			}
			if (instructions.Destination.Actions.SupportsDestinationCheck)
			{
				mySteps.Enqueue(new GenericStep(StepDestinationCheck));
			}
			// The file destination check is skipped for tape destinations.
			if (!instructions.UsesTapeDrive)
			{
				mySteps.Enqueue(new GenericStep(StepCheckFileDestination));
			}
			foreach (IEmbeddedEngine engine in EmbeddedEngines)
			{
				if (engine.RequiresExecution)
				{
					mySteps.Enqueue(GetEmbeddedEngineStep(engine));
				}
			}
			if (instructions.LocalBackupCache != null)
			{
				mySteps.Enqueue(new GenericStep(StepLocalBackupCacheActivate));
				instructions.LocalBackupCache.AdditionalFilesToDeleteExtension.Clear();
				// Auxiliary zip files share the backup's cache, so they are deleted along with it.
				instructions.LocalBackupCache.AdditionalFilesToDeleteExtension.Add(AuxiliaryZip.Extension);
			}
			// The remote cache also gets the auxiliary extension, but no activate or deactivate
			// step is queued for it.
			if (instructions.RemoteBackupCache != null)
			{
				instructions.RemoteBackupCache.AdditionalFilesToDeleteExtension.Clear();
				instructions.RemoteBackupCache.AdditionalFilesToDeleteExtension.Add(AuxiliaryZip.Extension);
			}
			// The backup step sits between cache activation and deactivation, so the local cache
			// is active only around it.
			mySteps.Enqueue(new GenericStep(StepPerformBackup));
			if (instructions.LocalBackupCache != null)
			{
				mySteps.Enqueue(new GenericStep(StepLocalBackupCacheDeactivate));
			}
			// The copy and FTP steps follow the backup, so they act on the finished archive.
			if (instructions.FileCopy)
			{
				mySteps.Enqueue(new GenericStep(StepCopyFile));
			}
			if (instructions.FTPFile)
			{
				mySteps.Enqueue(new GenericStep(StepFTPFile));
			}
			if (instructions.Destination.Actions.SupportsMediaUsage)
			{
				mySteps.Enqueue(new GenericStep(StepCompileMediaUsage));
			}
			if (instructions.UsesTapeDrive && ((DirectTapeDrive)instructions.Destination).Retension)
			{
				mySteps.Enqueue(new GenericStep(StepRetensionTape));
			}
			foreach (IEmbeddedEngine engine in EmbeddedEngines)
			{
				if (engine.RequiresExecution)
				{
					// One cleanup step is enough for all embedded engines, because the step itself
					// loops over every engine.
					mySteps.Enqueue(new GenericStep(StepCleanupEmbedded));
					break;
				}
			}
			if (IsForensicDataCollectionEnabled)
			{
				mySteps.Enqueue(new GenericStep(StepCopyForensicsToDestination));
			}
			if (instructions.Destination.Actions.SupportsCleanup)
			{
				mySteps.Enqueue(new GenericStep(StepDestinationCleanup));
			}
			// Ejecting needs both the destination and the scheme to allow it.
			if (instructions.EjectAfterBackup_Destination && instructions.EjectAfterBackup_Scheme)
			{
				mySteps.Enqueue(new GenericStep(StepEjectMedia));
			}
			LogMethodEnd();
		}

		public override string UI_GetShortDescription()
		{
			return lsShortDescription;
		}

		public override string UI_GetName()
		{
			return lsName;
		}

		public override string UI_GetEngineOptionsCaption()
		{
			return lsEngineOptionsCaption;
		}

		public override Image UI_GetSmallImage()
		{
			return SmallImage;
		}

		public override Image UI_GetMediumImage()
		{
			return MenuImages.GetImage(MenuImagesType48.Zip);
		}

		public static Image SmallImage
		{
			get
			{
				return EngineImages.GetImage(EngineImagesType.Zip);
			}
		}

		/// <summary>
		/// Tape destinations need the tape capability as well as the zip capability, while every
		/// other destination needs only the zip capability.
		/// </summary>
		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
			if (dest is DirectTapeDrive && !BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.ZipToTape))
			{
				return false;
			}
			return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.Zip);
		}

        /// <summary>
        /// Wraps one embedded engine as a step that forwards each command to it.
        /// </summary>
        private GenericStep GetEmbeddedEngineStep(IEmbeddedEngine engine)
		{
			return delegate(ActivityCollection root, StepCommand command)
			{
				bool success = false;
				switch (command)
				{
					case StepCommand.SetupActivity:
						engine.SetupEngine(root, instructions);
						break;
					
					case StepCommand.SkipStep:
						engine.Skip(root);
						break;
					
					case StepCommand.RunStep:
						BackupReportSection[] reports = engine.Execute(root, out success);
						// The same sections are added to every embedded-engine report collection.
						foreach (EmbeddedEnginesReportSectionsCollection embeddedEngineReportSections in BackupReports.EmbeddedEnginesReports)
						{
							embeddedEngineReportSections.AddBackupReportSections(reports);
						}
						break;
				}
				// The delegate returns the negation of the embedded engine's success. On
				// CreateActivityTree and Skip, success stays false, so those commands return true.
				return !success;
			};
		}

        /// <summary>
        /// Each exclusion's wildcard is translated through the copy manager so that it matches
        /// translated paths. It is then ORed into one of three groups, depending on whether it
        /// applies to files and folders, to files only or to folders only.
        /// </summary>
        private Filter getFileExclusionsFilter(FileExclusionSelections exclusions, CopyManager copyManager)
        {
            Filter onlyFilesExclFilter = Filter.False;
            Filter onlyDirsExclFilter = Filter.False;
            Filter filterPartsApplicableToDirectoriesAtTopLevel = Filter.False;
            foreach (FileExclusionSelection exclSel in exclusions.Exclusions)
            {
                WildcardSelection selection = new WildcardSelection(exclSel).TranslatePath(copyManager.TranslatePath);
                Filter exclFilter = selection.Filter;
                if (exclSel.IsApplicableToFilesAndFolders)
                    filterPartsApplicableToDirectoriesAtTopLevel |= exclFilter;
                else if (exclSel.IsApplicableToFiles)
                    onlyFilesExclFilter |= exclFilter;
                else
                    onlyDirsExclFilter |= exclFilter;
            }
            // Builds a keep-filter. A directory survives unless a folder-only rule matches, a file
            // survives unless a file-only rule matches, and anything is dropped if a rule for both
            // files and folders matches. With no exclusions every part is False, so everything
            // passes.
            Filter keepFilter = (new IsDirectoryFilter() | !onlyFilesExclFilter)
                & (!new IsDirectoryFilter() | !onlyDirsExclFilter)
                & !filterPartsApplicableToDirectoriesAtTopLevel;

            return keepFilter;
        }

		/// <summary>
		/// Exposes the upgraded encrypted password, and the container name below. SetupEngine
		/// passes this engine to the destination's SetOldEncryptedPasswordIfRequired.
		/// </summary>
		public string OldEncryptedPassword { get { return _encryptedPassword; } }

		public string OldRsaPasswordContainerName { get { return _rsaPasswordContainerName; } }

		/// <summary>
		/// Per-run instructions built by SetupEngine. They hold the selections, the tape and
		/// catalogue naming, and the inputs for the catalogue builder. Several properties are
		/// recomputed on each read, while BackupName caches its result until ClearBackupName is
		/// called.
		/// </summary>
		protected class ZipInstructions : FileBasedEngine.Instructions, IInstructionsForEmbeddedEngine
		{
            /// <summary>
            /// Yields the local catalogue path first, then one in each destination's ".catalogues"
            /// folder. For "Job.zip" with extension ".zip" that gives "Job.bac".
            /// </summary>
            protected override IEnumerable<Path> getCatalogues(Path.Component backupPath)
            {
                var backupName = backupPath.Name.Replace(EngineCapabilities.BackupFileExtension, string.Empty);
                var catName = new Path.Component(backupName + ".bac");
                yield return CatalogueDirectory.Construct(catName);

                // BackupCatalogueDirectory is a Maybe, so this loop yields at most one more path.
                foreach (Path path in BackupCatalogueDirectory)
                {
                    yield return path.Construct(catName);
                }
            }

			/// <summary>
			/// Replaceable variables given at construction. They are only used to build the
			/// catalogue's destination container.
			/// </summary>
			private List<ReplaceableVariable> variables;

			public WelmeVio.BA.BackupSelections.FileSelections FileSelections;
			public FileExclusionSelections FileExclusionSelections;
			public IVssBackupSelections VssSelections;
			string backupJobKey;
			private Stream outputStream;
			public bool copyNTFSAttrs;
			public bool preserveHiddenAttribute;
			public bool preserveSystemAttribute;
			public ZLibCompressionLevel CompressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
			/// <summary>
			/// Starts as true, so the default is to rewind. The engine sets it before writing to
			/// tape, and BackupName reads it.
			/// </summary>
			public bool Rewind = true;
			public EngineCapabilities EngineCapabilities;
			public string ExecutionKey;
			/// <summary>
			/// Set by SetupEngine after clamping and after the one-thread rule for uncompressed,
			/// unencrypted runs.
			/// </summary>
			public int ActualNumberOfCompressorThreads;
			private IEmbeddedEngine[] embeddedEngines;
		    private string backupName;

			public ZipInstructions(string backupJobKey, List<ReplaceableVariable> variables)
			{
				this.backupJobKey = backupJobKey;
				this.variables = variables;
			}

            public Stream OutputStream
			{
				get
				{
					return outputStream;
				}
				set
				{
					outputStream = value;
				}
			}
            public bool IgnoreInvalidSpaceDotSyntaxWarnings { get; set; }
		    private ClusterSharedVolumeCollection csvCollection = new ClusterSharedVolumeCollection();

            /// <summary>
            /// Needs OpenFileSettings to be set first. HasExchange, HasHyperV and the VSS file and
            /// volume lists all depend on it.
            /// </summary>
            public bool useVss
			{
				get
				{
					return OpenFileSettings.OFM == OpenFileManagerType.VSS;
				}
			}

			/// <summary>
			/// True only when VSS is used, the Exchange writer is selected and that writer is
			/// present.
			/// </summary>
			public bool HasExchange
		    {
		        get
		        {
		            return (useVss
		                    && VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.Exchange)
		                    && VssApplicationSupport.HasExchangeWriter);
		        }
		    }

	        public bool HasHyperV
	        {
	            get
	            {
	                return (useVss
	                        && VssSelections.IsWriterSelected(VssApplicationSupport.WriterGuids.HyperV)
	                        && VssApplicationSupport.HasHyperVWriter);
	            }
	        }

	        /// <summary>
	        /// Reading Volumes is a side effect: on first use it rebuilds the CSV collection from
	        /// the VSS selections. The list itself is discarded.
	        /// </summary>
	        public ClusterSharedVolumeCollection CSVCollection
	        {
	            get
	            {
	                var tmpVolumes = new List<Path>();
	                if (!csvCollection.AlreadyPopulated)
	                    tmpVolumes = Volumes;
	                return csvCollection;
	            }
	        }

	        /// <summary>
	        /// Sets the run's file, exclusion and VSS selections from the job's collection,
	        /// adjusting them for embedded engines and for edition limits.
	        /// </summary>
	        public void SetupSelectionInstructions(ZipEngineSelectionsCollection origSelections, OpenFileSettings openFileSettings, IEmbeddedEngine[] embeddedEngines)
			{
				this.embeddedEngines = embeddedEngines;

				FileSelections = origSelections.FileSelections;
				var newSelections = new WelmeVio.BA.BackupSelections.FileSelections();

				foreach (IEmbeddedEngine engine in embeddedEngines)
				{
					if (engine.RequiresExecution)
					{
						foreach (FileSelection selection in engine.GetMainJobFileSelections().Selections)
						{
							newSelections.AddSelection(selection);
						}
					}
				}

				// When embedded engines add their own selections, the job's selections are copied
				// into a new set after them. Otherwise the original set is used unchanged.
				if (newSelections.HasActiveSelections)
				{
					foreach (ITraverserSelection selection in FileSelections)
					{
                        // Each copy keeps the original's path, include flag and directory flag.
                        var info = new PathInfo(selection.Path);
						var toAdd = new FileSelection(info, selection.IsInclude, selection.IsDirectory);
						newSelections.AddSelection(toAdd);
					}
					FileSelections = newSelections;
				}

				// Enforce edition rules
				if (!EditionManager.NetworkSelectionsEnabled)
				{
                    // Without network selections in the edition, network paths are removed from
                    // whichever selection set is in use.
                    FileSelections.RemoveNetworkPathFileSelections();
				}

				FileExclusionSelections = origSelections.FileExclusionSelections;

				// Wrappers stack in order: enable all writers first, then add system state.
				// Without VSS in the edition, an empty selection set is used.
				if (EditionManager.VssEnabled)
				{
					VssSelections = origSelections.VssSelections;
					if (openFileSettings.EnableVssWriters)
					{
						VssSelections = new VssSelectionsEnableAllWriters(VssSelections);
					}

					if (origSelections.SystemSelections.SystemState)
					{
						VssSelections = new VssSelectionsSelectSystemState(VssSelections);
					}
				}
				else
				{
					VssSelections = new WelmeVio.BA.BackupSelections.VssSelections();
				}
			}
			
			/// <summary>
			/// Tape destinations are set up here. All others go to the base class, which reports
			/// whether it handled them.
			/// </summary>
			public void SetupHardware(BackupDestination destination, GenericMedium medium)
			{
				bool isInitialized = false;
				if (destination is DirectTapeDrive)
				{
                    try
                    {
                        // The drive's capabilities are written to a text file in the temp folder.
                        // Any failure while writing it is ignored.
                        using (StreamWriter w = new StreamWriter(System.IO.Path.Combine(BasicPreferences.GetInstance().TempPath, "TapeDriveCapabilities.txt")))
						{
							((DirectTapeDrive)destination).ReportDriveCapabilities(w);
						}
					}
					catch
					{
					}
					Destination = destination;
					Medium = medium;
					DirectTapeDrive portableDestination = (DirectTapeDrive)destination;
					EjectAfterBackup_Destination = portableDestination.EjectAfterBackup;
					// The tape target path is set here, because the base setup does not handle
					// tape destinations.
					FileLocalTarget = RuntimeInstance.BackupPath + this.EngineCapabilities.BackupFileExtension;
					isInitialized = true;
				}
				else
				{
					isInitialized = base.SetupHardware(destination, medium);				
				}

                var typedDestination = destination as IBackupDestinationWithDestinationPath;
                if (typedDestination != null)
				{
					TargetPath = typedDestination.DestinationPath;
				}
				else
				{
					// Destinations without a path get Nothing. DoTheBackup only checks for a
					// target on destinations that have a path.
					TargetPath = Maybe<string>.Nothing;
				}

				// The exception is thrown only after the target path is set, so the destination
				// state is already assigned when it fails.
				if (!isInitialized)
				{
					throw new Exception("The destination hardware is not supported by the ZIP engine...");
				}
			}

			public bool UsesTapeDrive
			{
				get
				{
				    return Destination is DirectTapeDrive;
				}
			}

		    /// <summary>
		    /// The catalogues folder from preferences plus a subfolder named after the job key,
		    /// rebuilt on each read.
		    /// </summary>
		    public Path CatalogueDirectory
			{
				get
				{
				    return Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / ((Path.Component)backupJobKey);
				}
			}

            // Property is not constant if tape backup and appending to existing tape
            public string BackupName
		    {
				// For example, a runtime backup path "Job.zip" with extension ".zip" gives "Job".
				// When appending on tape with "Job.bac" already present, it gives "Job(1)".
				get
				{
					if (backupName == null)
			        {
			            var commonBackupName = RuntimeInstance.BackupPath.Replace(this.EngineCapabilities.BackupFileExtension, string.Empty);
						backupName = commonBackupName;
			            if (!this.UsesTapeDrive)
			            {
			                backupName = commonBackupName;
			                return backupName;
			            }
			            // Only an appending tape backup needs a unique indexed name, because
			            // earlier backups stay on the same tape. Disk and rewound tape backups use
			            // the plain name.
			            if (!Rewind)
			            {
			                backupName = GetNameIfTapeAppend(CatalogueDirectory.LogicalPath, commonBackupName);
			            }
			        }
					return backupName;
				}
			}

			/// <summary>
			/// Must be called after Rewind changes, so the next read recomputes the name.
			/// </summary>
			public void ClearBackupName()
			{
				backupName = null;
			}

			public string CatalogueName
			{
                get
                {
                    return BackupName;
                }
            }

            /// <summary>
            /// Picks the first name free of a catalogue file, such as "name", then "name(1)",
            /// "name(2)" and so on. It gives up after index 65536 and returns that name even if it
            /// exists.
            /// </summary>
            private string GetNameIfTapeAppend(string catalogueDirectory, string normalCatalogueName)
            {
                string cataloguePrefix = normalCatalogueName;
                string catalogueSuffix = ".bac";

                var catalogueFullPath = System.IO.Path.Combine(catalogueDirectory, cataloguePrefix + catalogueSuffix);
                int catalogueIndex = 0;
                var catalogueName = normalCatalogueName;
                while (File.Exists(catalogueFullPath))
                {
                    catalogueIndex++;
                    catalogueName = string.Format("{0}({1})", normalCatalogueName, catalogueIndex);
                    var catalogueFileName = string.Format("{0}{1}", catalogueName, catalogueSuffix);
                    catalogueFullPath = System.IO.Path.Combine(catalogueDirectory, catalogueFileName);
                    // The bound is checked after the increment, so the last name tried carries
                    // index 65536.
                    if (catalogueIndex > 65535)
                    {
                        break;
                    }
                }

                return catalogueName;
            }
            
            private Path.Component CatalogueFileName
			{
				get
				{
					return new Path.Component(CatalogueName + ".bac");
				}
			}

			/// <summary>
			/// Follows BackupName, so the path changes when Rewind changes and the name is cleared.
			/// </summary>
			public Path CataloguePath
			{
				get
				{
					return CatalogueDirectory.Construct(CatalogueFileName);
				}
			}

			/// <summary>
			/// Nothing when there is no target path, otherwise a ".catalogues" folder inside it.
			/// </summary>
			MaybeM BackupCatalogueDirectory
			{
				get
				{
					var backupDestination = TargetPath;
					return backupDestination.Map(path => Path.FromString(path).Construct((Path.Component)".catalogues"));
				}
			}

			public MaybeM BackupCataloguePath
			{
				get
				{
					MaybeM dest = BackupCatalogueDirectory;
					return dest.Map(dir => dir.Construct(CatalogueFileName));
				}
			}

		    public MaybeM SecondaryBackupCataloguePath
		    {
		        get
		        {
		            if (!FileCopy)
		            {
                        return Maybe<Path>.Nothing;
                    }

		            // Catalogue copies for a file copy go in a ".catalogues" folder beside the
		            // copy target.
		            return new Maybe<Path>(Path.FromString(FileCopyTarget).Parent.Construct((Path.Component)".catalogues").Construct(CatalogueFileName));
		        }
		    }

			/// <summary>
			/// Tape for tape destinations, and ZIP for every other destination.
			/// </summary>
			FileCatalogue.FileCatalogue.MediumType CatalogueMedium
			{
				get
				{
                    if (Destination is DirectTapeDrive)
				    {
				        return FileCatalogue.FileCatalogue.MediumType.Tape;
					}
					else
					{
                        return FileCatalogue.FileCatalogue.MediumType.ZIP;
					}
				}
			}
			public bool Embedded { get; set; }


			/// <summary>
			/// Builds new catalogue builder instructions on each call, from this object's current
			/// naming, destination, runtime instance, encryption and VSS state.
			/// </summary>
			public FileCatalogueBuilder.Instructions FileCatalogueBuilderInstructions()
			{
				FileCatalogueBuilder.Instructions catalogueInstructions = new FileCatalogueBuilder.Instructions();
				
				catalogueInstructions.CatalogueName = CatalogueName;
				catalogueInstructions.CatalogueDirectory = CatalogueDirectory;
				catalogueInstructions.Medium = CatalogueMedium;
				// The runtime instance's backup path is used as a single path component.
				catalogueInstructions.BackupFileName = new Path.Component(RuntimeInstance.BackupPath);
                catalogueInstructions.IsDestinationCatalogueIgnored = true;
                catalogueInstructions.DestinationContainer = new DestinationContainer(Destination, variables);
                var globalSelections = GlobalSelections.GlobalSelections.Instance;
                // Drive information comes from the global selections instance, through a traverser
                // over the logical drives.
                catalogueInstructions.DriveInfoProvider = Traverser.RootFilesystemTraverser.ForLogicalDrives((WelmeVio.IO.IDriveInfoProvider)globalSelections);
                catalogueInstructions.JobId = this.backupJobKey;
                catalogueInstructions.Label = RuntimeInstance.UI_CustomizedBackupLabel;
                catalogueInstructions.JobName = this.JobName;
                catalogueInstructions.ComputerName = MachineNameHelper.GetComputerName(this.MachineName);
                catalogueInstructions.MachineName = this.MachineName;
                catalogueInstructions.JobRunTime = this.RuntimeInstance.StartTime;
                catalogueInstructions.JobScheduleTime = this.RuntimeInstance.ScheduleTime;
                string password;
                if (Destination.TryGetEncryptionPassword(out password))
                {
                    catalogueInstructions.BackupIsEncrypted = true;
                    catalogueInstructions.EncryptionPassword = password;
                }
                catalogueInstructions.HasSystemStateBackup = VssSelections.SystemStateSelected;
                catalogueInstructions.HasNtfsStreams = true;
			    foreach (IEmbeddedEngine embeddedEngine in embeddedEngines)
			    {
			        if (embeddedEngine is EmbeddedExmergeEngine && embeddedEngine.RequiresExecution)
			        {
			            string exchangeMailboxSelectionList = MailboxJobRestoreInfo.GetXmlStringFromJobKey(embeddedEngine.JobKey);
                        catalogueInstructions.MailboxJobRestoreInfoXML = exchangeMailboxSelectionList;

			            // Each mailbox restore entry overwrites the server list, so only the last
			            // entry's servers are kept.
			            foreach (var mailboxJobRestoreInfoXML in catalogueInstructions.MailboxJobRestoreInfoXML)
			            {
			                var restoreInfo = MailboxJobRestoreInfo.LoadFromSerializedData(mailboxJobRestoreInfoXML);
			                catalogueInstructions.ExchangeServersBackedUp = restoreInfo.Servers.Select(s=>s.Server).ToList();
			                
			            }
			        }
			    }
                // Reading CSVCollection fills the CSV collection from the VSS selections if it has
                // not been populated yet.
                catalogueInstructions.CSVPaths = CSVCollection.GetAllCSVPaths();
				// A bare drive such as "C:" becomes "C:\", so it parses as the drive root and not
				// the drive's current directory.
				catalogueInstructions.SelectedPaths = FileSelections.CurrentSelections.Cast<FileSelection>().Select(s => Path.FromString(s.Path.EndsWith(":") ? s.Path + "\\" : s.Path)).ToList();
                catalogueInstructions.ExecutionKey = ExecutionKey;
                catalogueInstructions.Embedded = Embedded;
				catalogueInstructions.HasExchangeVss = HasExchange;
                catalogueInstructions.HasHyperVVss = HasHyperV;
				// A missing runtime instance gives backup method 0.
				catalogueInstructions.BackupMethod = RuntimeInstance == null ? 0 : (Int32)RuntimeInstance.Method;
				// A post-processor is only needed when Exchange or Hyper-V VSS data has to be
				// summarised into the catalogue.
				if (HasExchange || HasHyperV)
				{
					catalogueInstructions.PostProcessor = new FileCataloguePostProcessorForVssSummary(catalogueInstructions, GuestInfoCollectorFactory.NewGuestInfoCollector());
				}

                catalogueInstructions.IgnoreInvalidSpaceDotSyntaxWarnings = IgnoreInvalidSpaceDotSyntaxWarnings;

				return catalogueInstructions;
			}

			public IEnumerable<string> VssFiles
			{
				get
				{
					return CollectVssFiles();
				}
			}

            /// <summary>
            /// A lazy iterator: nothing runs until it is enumerated, and it yields nothing unless
            /// VSS is used with active selections that include files. The paths required by the
            /// expanded writer selections come first, followed by each CSV's path.
            /// </summary>
            private IEnumerable<string> CollectVssFiles()
            {
                if (!useVss || !VssSelections.HasActiveSelections || !VssSelections.IncludeFiles) yield break;
                
                var wmc = VssApplicationSupport.MetadataCollection;
                var expandedSelections = wmc.ExpandSelections(VssSelections);

                var paths = wmc.LookupRequiredPaths(expandedSelections);
                foreach (string path in paths)
                {
                    yield return path;
                }

                // The CSV collection is replaced during enumeration, so it is only updated if the
                // caller enumerates this far.
                csvCollection = new ClusterSharedVolumeCollection(VssSelections, wmc);
                foreach (var clusterSharedVolume in csvCollection.GetAllCSVs())
                {
                    yield return clusterSharedVolume.CSVPath.LogicalPath;
                }
            }
			
            /// <summary>
            /// A distinct list of volume roots, taken from the file selections plus, when VSS files
            /// are included, volumes and CSVs required by the selected writers. Each read reassigns
            /// the CSV collection.
            /// </summary>
            public List<Path> Volumes
			    {

			      get
			      {
			          var result = new List<Path>();
			          // For example, selections "C:\Data" and "C:\Temp" both have the same volume
			          // root, which is added only once.
			          foreach (WelmeVio.BA.BackupSelections.FileSelection selection in FileSelections.Selections)
			          {
			              var path = Path.FromString(selection.Path).VolumeRoot;
			              if (!result.Contains(path))
			              {
			                  result.Add(path);
			              }
			          }

			          // Volumes required by VSS and CSV paths are added only when VSS files are
			          // included, and each is added once.
			          if (useVss && VssSelections.HasActiveSelections && VssSelections.IncludeFiles)
			          {
			              var wmc = VssApplicationSupport.MetadataCollection;
			              var expandedSelections = wmc.ExpandSelections(VssSelections);

			              var volumes = wmc.LookupRequiredVolumes(expandedSelections);
			              foreach (string v in volumes)
			              {
			                  var vol = Path.FromString(v);
			                  if (!result.Contains(vol))
			                  {
			                      result.Add(vol);
			                  }
			              }

			              csvCollection = new ClusterSharedVolumeCollection(VssSelections, wmc);
			              foreach (var clusterSharedVolume in csvCollection.GetAllCSVs())
			              {
			                  if (!result.Contains(clusterSharedVolume.CSVPath))
			                  {
			                      result.Add(clusterSharedVolume.CSVPath);
			                  }
			              }
			          }
			          return result;
			      }
			  }

			public string Key
			{
				get
				{
					return backupJobKey;
				}
			}

            /// <summary>
            /// Set by SetupEngine before the selections are set up. useVss dereferences it, so it
            /// must be set before any VSS-dependent member is read.
            /// </summary>
            private OpenFileSettings openFileSettings = null;
            public OpenFileSettings OpenFileSettings
			{
				get
				{
					return openFileSettings;
				}
				set
				{
					openFileSettings = value;
				}
			}
        }
    }
}
