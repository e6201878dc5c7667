/*
 * Runs a file backup through rsync as a queue of step delegates sharing one Instructions object.
 * SetupEngine builds the instructions and the queue, CreateActivityTree calls every queued step
 * with SetupActivity so each adds its progress activities, and ExecuteWorkflow passes a copy of
 * the queue to the base class to run or skip. The main backup step turns the engine settings into
 * an rsync Options object and wires per-activity progress, output, cancel and task-end callbacks
 * into an RsyncReplicator. It then replicates each volume and the file catalogue. Outcomes and
 * rsync exit codes become conditions in report sections held in one lazily created Reports object,
 * which later steps such as the media usage scan reuse. The encryption password is stored only
 * RSA-encrypted, and encryption counts as on while that stored text is non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines.Rsync.Controls;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.SupportedApplications.Exchange;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.Config;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Rsync;
using WelmeVio.Ransomware.Common.Services;
using WelmeVio.Replicator;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Restore.HyperV;
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Windows.Forms.Components;
using Ninject;
using static WelmeVio.Replicator.TreeReplicator;
using Path = WelmeVio.Traverser.Path;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.BackupEngines.Rsync {
	[Serializable,
	ClassSetting(ClassSectionType.Regular)]
	public partial class RsyncEngine : BackupEngine, IEngineHasWizardDestinationControls, ISupportsEncryption, global::WelmeVio.Core.IAssignable<ISupportsEncryption>, ISupportsBackupEncryption {
		/// <summary>
		/// Defaults for a newly created engine. Field initialisers such as maxRetries = 10 and
		/// incrementalRecursion = true have already run before this body. The zero bandwidth and
		/// transfer limits are copied unchanged into the rsync Options at backup time.
		/// </summary>
		public RsyncEngine() {
			this.UseFullPaths = true;
			this.bandwidthLimit = 0;
			this.maxDataTransfer = 0;
			this.optimizeForLocalNetwork = false;
			this.sshExtraOptions = string.Empty;
			this.rsyncExtraOptions = string.Empty;
			this.backupNtStreams = true;
		}

		/// <summary>
		/// Deserialisation path: field initialisers still run here, but the assignments in the
		/// parameterless constructor do not. Persisted values are restored through the base
		/// constructor.
		/// </summary>
		public RsyncEngine(SerializationInfo info, StreamingContext context): base (info, context) {}

		/// <summary>
		/// Runs once before the type is first used. It hands the type to StaticSettings.Load, so
		/// static settings such as the localized strings are in place before any instance or UI
		/// code reads them.
		/// </summary>
		static RsyncEngine() {
			StaticSettings.Load(typeof(RsyncEngine));
		}

		/// <summary>
		/// Wraps the UseFullPaths setting. SetupEngine copies it into instructions.useFullPath, so
		/// a change applies from the next SetupEngine call.
		/// </summary>
		public bool UseFullPath {
			get { return this.UseFullPaths; }
			set { this.UseFullPaths = value; } }

		/// <summary>
		/// This and the following setting properties are read only when StepPerformBackupImpl
		/// builds its rsync Options. A change therefore takes effect the next time that step runs.
		/// </summary>
		public int MaxRetries {
			get { return this.maxRetries; }
			set { this.maxRetries = value; } }

		public TimeSpan RetryInterval {
			get { return this.retryInterval; }
			set { this.retryInterval = value; } }

		public uint BandwidthLimit {
			get { return this.bandwidthLimit; }
			set { this.bandwidthLimit = value; } }

		public ulong MaxDataTransfer {
			get { return this.maxDataTransfer; }
			set { this.maxDataTransfer = value; } }

		public bool OptimizeForLocalNetwork {
			get { return this.optimizeForLocalNetwork; }
			set { this.optimizeForLocalNetwork = value; } }

		public string SshExtraOptions {
			get { return this.sshExtraOptions; }
			set { this.sshExtraOptions = value; } }

		public string RsyncExtraOptions {
			get { return this.rsyncExtraOptions; }
			set { this.rsyncExtraOptions = value; } }

		/// <summary>
		/// Passed to Options.SetupPackagePaths to choose which bundled rsync package the backup
		/// uses.
		/// </summary>
		public RsyncPackage.AvailableVersions CygwinVersion {
			get { return this.cygwinVersion; }
			set { this.cygwinVersion = value; } }

		public bool ChmodAllReadable {
			get { return this.chmodAllReadable; }
			set { this.chmodAllReadable = value; } }

		public bool ChmodAllWriteable {
			get { return this.chmodAllWriteable; }
			set { this.chmodAllWriteable = value; } }

		/// <summary>
		/// Forwarded as Options.UserMaxLinkDestArgCount. FindLinkDest may build a longer
		/// --link-dest candidate list than this.
		/// </summary>
		public int MaxLinkDestArgCount {
			get { return this.maxLinkDestArgCount; }
			set { this.maxLinkDestArgCount = value; } }

		/// <summary>
		/// SetupEngine queues StepCompileMediaUsage only when this is true and the destination
		/// actions support media usage.
		/// </summary>
		public bool EnableMediaUsageReport {
			get { return this.enableMediaUsageReport; }
			set { this.enableMediaUsageReport = value; } }

		public bool DetailedLogs {
			get { return this.detailedLogs; }
			set { this.detailedLogs = value; } }

		/// <summary>
		/// Inverted when it reaches rsync: true sets Options.DeleteFiles to false.
		/// </summary>
		public bool KeepDeletedFiles {
			get { return this.keepDeletedFiles; }
			set { this.keepDeletedFiles = value; } }

		/// <summary>
		/// Only decides whether the wizard shows a password control and what
		/// IsNonEmptyEncryptionPasswordRequired reports. It does not turn encryption on by itself.
		/// </summary>
		public bool EncryptionRequired {
			get { return this.encryptionRequired; }
			set { this.encryptionRequired = value; } }

		/// <summary>
		/// The getter decrypts _encryptedPassword with the RSA container, or returns empty when
		/// nothing is stored. The setter stores empty text for null or empty input, and because
		/// IsEncryptionEnabled tests only that stored text, clearing the password also turns
		/// encryption off.
		/// </summary>
		private string Password {
			get {
				return  IsEncryptionPasswordEmpty ? string.Empty : RSACryptoServiceHelper.Decrypt(RsaPasswordContainer, _encryptedPassword);
			}
			set {
				if (String.IsNullOrEmpty(value)) {
					_encryptedPassword = string.Empty;
				}
				else {
					_encryptedPassword = RSACryptoServiceHelper.Encrypt(RsaPasswordContainer, value);
				}
			}
		}

		/// <summary>
		/// Created lazily from the persisted container name. The provider field is NonSerialized,
		/// so after deserialisation it is null and is rebuilt from _rsaPasswordContainerName on
		/// first access.
		/// </summary>
		protected RSACryptoServiceProvider RsaPasswordContainer {
			get {
				if (_rsaPasswordContainer == null) {
					_rsaPasswordContainer = RSACryptoServiceHelper.CreateServiceProvider(_rsaPasswordContainerName);
				}

				return _rsaPasswordContainer;
			}
		}

		public bool BackupNtStreams {
			get { return this.backupNtStreams; }
			set { this.backupNtStreams = value; } }

		public bool PreserveHardLinks {
			get { return this.preserveHardLinks; }
			set { this.preserveHardLinks = value; } }

		public bool IncrementalRecursion {
			get { return this.incrementalRecursion; }
			set { this.incrementalRecursion = value; } }

		/// <summary>
		/// Write-only and not a persisted setting. The value lives only for this engine instance
		/// and is copied into Options.InPlace.
		/// </summary>
		public bool InPlace { set { this.inPlace = value; } }

		/// <summary>
		/// Reads from instructions, so it needs SetupEngine to have run first; before that,
		/// instructions is null.
		/// </summary>
		public override string JobName {
			get { return this.instructions.JobName; } }

		public ClusterSharedVolumeCollection CSVCollection { get { return this.instructions.CSVCollection; } }

		/// <summary>
		/// Offers a single RsyncServer destination built with this engine's capabilities.
		/// </summary>
		public override BackupDestination[] GetDestinations() {
			return new BackupDestination[] { new RsyncServer( this.EngineCapabilities ) };
		}

		/// <summary>
		/// Before SetupEngine there are no instructions, so the base path is used. Afterwards the
		/// path comes from the catalogue builder instructions, built with the current encryption
		/// state, password and NT streams flag.
		/// </summary>
		public override Maybe<Path> CataloguePath {
			get {
				if ( this.instructions == null ) {
					return base.CataloguePath;
				}

				return this.instructions.FileCatalogueBuilderInstructions( this.IsEncryptionEnabled, this.Password, this.BackupNtStreams ).CataloguePath;
			} }

		/// <summary>
		/// Forces the Lazy on first use. Every section accessor below reads and writes this one
		/// Reports instance.
		/// </summary>
		private Reports BackupReports {
			get { return this.reports.Value; } }

		/// <summary>
		/// Creates the rsync section once and returns the same object on later calls. A second call
		/// therefore keeps the conditions added so far instead of starting a fresh section.
		/// </summary>
		protected override BackupReportSection CreateBackupReportSection() {
			if ( !this.BackupReports.RsyncSection.HasValue ) {
				RsyncSection section = new RsyncSection();
				// The registry value defaults to false, so the informational unsupported warning
				// is added unless that value is explicitly true.
				if ( !((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool( "", "SuppressRsyncUnsupportedWarning", false ) ) {
					section.AddCondition( new BackupCondition( BackupConditionSeverity.Information, BackupConditionEnum.RsyncUnsupportedWarning, lsRsyncBackupDestination, "" ) );
				}

				this.BackupReports.RsyncSection = section;
			}

			return this.BackupReports.RsyncSection.FromMaybe( null );
		}

		/// <summary>
		/// Same create-once pattern as the rsync section. The section lives in the shared Reports
		/// object and persists across calls.
		/// </summary>
		public override CryptoSafeGuardSection CryptoSafeGuardSection {
			get {
				if ( !this.BackupReports.CryptoSafeGuardSection.HasValue ) {
					this.BackupReports.CryptoSafeGuardSection = new CryptoSafeGuardSection();
				}

				return this.BackupReports.CryptoSafeGuardSection.FromMaybe( null );
			} }

		/// <summary>
		/// Created on first access and then reused, like the other report sections.
		/// </summary>
		public override ForensicSection ForensicSection {
			get {
				if ( !this.BackupReports.ForensicSection.HasValue ) {
					this.BackupReports.ForensicSection = new ForensicSection();
				}

				return this.BackupReports.ForensicSection.FromMaybe( null );
			} }

		/// <summary>
		/// Resolved from the Ninject kernel on every access rather than cached.
		/// </summary>
		protected override IDetectorService DetectorService {
			get { return NinjectKernel.Instance.Get<IDetectorService>(); } }

		protected override IVssBackupSelections VssSelections {
			get { return this.instructions.VssSelections; } }

		protected override string ExecutionKey {
			get { return this.instructions.ExecutionKey; } }

		protected override int SequenceNumber {
			get { return this.instructions.SequenceNumber; } }

		/// <summary>
		/// Derived from the destination chosen in SetupHardware, so it is only valid after
		/// SetupEngine.
		/// </summary>
		protected override string ForensicsPathDestination {
			get { return this.GetForensicsPathDestination( this.instructions.Destination ); } }

		public override BackupReportSection[] BackupReportSections {
			get { return this.BackupReports.BackupReportSections.ToArray(); } }

		/// <summary>
		/// Run state: the execution key, instructions, steps, activities and reports are filled by
		/// SetupEngine, CreateActivityTree and the backup step.
		/// </summary>
		[NonSetting]
		private string executionKey;
		[NonSetting]
		protected Instructions instructions;
		[NonSetting]
		private OpenFileSettings openFileSettings;
		[NonSetting]
		private List<Activity> backupActivities;
		/// <summary>
		/// Steps run in the order they were enqueued in SetupEngine. ExecuteWorkflow works on a
		/// copy, so this queue stays intact.
		/// </summary>
		[NonSetting]
		private Queue<GenericStep> mySteps;
		/// <summary>
		/// Set by CreateActivityTree. The backup and link-dest code look activities up here by the
		/// same string keys used when they were added.
		/// </summary>
		[NonSetting]
		private ActivityCollection myActivities;
		[NonSetting]
		private Lazy<Reports> reports = new Lazy<Reports> (() => new Reports ());

		[ObsoleteSetting]
		private IEmbeddedEngine exmergeEngine;
		/// <summary>
		/// Forwarded to rsync as MaxRetries, alongside retryInterval's five-minute default.
		/// </summary>
		[Setting]
		private int maxRetries = 10;
		[Setting]
		private TimeSpan retryInterval = TimeSpan.FromMinutes( 5 );

		[Setting]
		private RsyncPackage.AvailableVersions cygwinVersion = RsyncPackage.AvailableVersions.Cygwin1_5;

		[Setting]
		private bool UseFullPaths;
		[Setting]
		private uint bandwidthLimit;
		[Setting]
		private ulong maxDataTransfer;
		[Setting]
		private bool optimizeForLocalNetwork;
		[Setting]
		private string sshExtraOptions;
		[Setting]
		private string rsyncExtraOptions;
		[Setting]
		private bool chmodAllReadable = true;
		[Setting]
		private bool chmodAllWriteable;
		/// <summary>
		/// Default upper count for link-dest arguments handed to rsync.
		/// </summary>
		[Setting]
		private int maxLinkDestArgCount = 2;
		[Setting]
		private bool enableMediaUsageReport = true;
		[Setting]
		private bool detailedLogs;
		[Setting]
		private bool preserveHardLinks = true;

		[Setting]
		private bool keepDeletedFiles;

		[Setting]
		private bool incrementalRecursion = true;

		[LocalizedSetting]
		private static string lsName = "Rsync";
		[LocalizedSetting]
		private static string lsShortDescription = "File Protection using Rsync";

		[LocalizedSetting]
		private static string lsReadMeTemplate =
@"Instructions for copying the seed to your rsync server

For a Windows server, assuming the seed is on E:\
    1. Go to Start menu / CopSSH / Start a Unix BASH shell
    2. Enter the following command:
       bash ""/cygdrive/e/{0}/seed.sh""

For a Linux or Unix server, assuming the seed is on /mnt/usbdrive/
    1. Run the following command in your shell:
       bash ""/mnt/usbdrive/{0}/seed.sh""
";
		[LocalizedSetting]
		private static string lsTheDestinationHardwareIsNotSupportedByTheRsyncEn = "The destination hardware is not supported by the Rsync engine...";
		[LocalizedSetting]
		private static string lsRsyncBackupDestination = "Rsync Backup Destination";

		[Setting]
		private bool encryptionRequired;

		[Setting]
		private bool backupNtStreams;

		[ObsoleteSetting]
		private bool lastPartialBackupWasEncrypted;
		[ObsoleteSetting]
		private bool lastSuccessfulBackupWasEncrypted;

		[NonSetting]
		[NonSerialized]
		private RSACryptoServiceProvider _rsaPasswordContainer;

		/// <summary>
		/// HandleSettingsUpgrade moves any value found here into _encryptedPassword and blanks this
		/// field.
		/// </summary>
		[EncryptedHiddenSetting]
		private string password = string.Empty; //obsolete as from version 1

		/// <summary>
		/// The only stored form of the encryption password. An empty string means encryption is
		/// disabled.
		/// </summary>
		[EncryptedHiddenSetting]
		private string _encryptedPassword = "";

		/// <summary>
		/// Each new instance gets a fresh container name through this initialiser. The name is
		/// persisted, and the RSA provider is rebuilt from it when needed.
		/// </summary>
		[EncryptedHiddenSetting]
		private string _rsaPasswordContainerName = RSACryptoServiceHelper.GetNewContainerName();

		[NonSetting]
		private bool inPlace;

		/// <summary>
		/// Holds a log file only while Replicate runs. RsyncOutputHandler writes each timestamped
		/// line here while a writer is present.
		/// </summary>
		[NonSetting]
		private Maybe<StreamWriter> logger;

		public override int CurrentSettingsVersion => 1;
		/// <summary>
		/// Runs after the base upgrade. For settings saved before version 1, any legacy plaintext
		/// password goes through the Password setter, so it is stored encrypted, and the old field
		/// is blanked. A null legacy value is treated as empty, which leaves encryption off.
		/// </summary>
		protected override bool HandleSettingsUpgrade() {
			base.HandleSettingsUpgrade();
			if ( this.settingsVersion < 1 ) {
				this.Password = this.password ?? string.Empty;
				this.password = string.Empty;
			}

			return true;
		}

		/// <summary>
		/// Starts from the base dependencies and adds the CSV dependency when the machine passes
		/// the comprehensive CSV check. If that check throws, the error is logged and the base list
		/// is still returned.
		/// </summary>
		public override BackupJobDependency[] GetDependencies( BackupJob job ) {
			ArrayList deps = new ArrayList( base.GetDependencies( job ) );
			try {
				if ( ClusterSharedVolume.MachineHasCSVComprehensiveCheck ) {
					deps.Add( CSVDependency.GetInstance() );
				}
			}
			catch ( Exception ex ) {
				WelmeVio.Logging.EventLog.LogError( ErrorLevel.Error, "CSV", String.Empty, "Error checking CSv support", ex );
			}

			return ( BackupJobDependency[] )deps.ToArray( typeof( BackupJobDependency ) );
		}
		
		/// <summary>
		/// Requires SetupEngine first, which fills FileSelections and mySteps. Each queued step is
		/// invoked with SetupActivity in queue order, so activities appear in the order the steps
		/// will run.
		/// </summary>
		public override void CreateActivityTree( ActivityCollection root, string key, string description ) {
			this.LogMethodStart( root, key, description );
			if ( this.instructions.FileSelections == null ) {
				Exception exception = new ApplicationException( "RsyncEngine: CreateActivityTree was called without the engine having been setup. Call SetupEngine first." );
				LogUnhandledException( "CAT", exception );
				throw exception;
			}

			this.myActivities = root;

			foreach ( GenericStep step in this.mySteps ) {
				step(this.myActivities, StepCommand.SetupActivity);
			}

			this.LogMethodEnd();
		}

		/// <summary>
		/// One delegate serves three commands. SetupActivity adds activities, SkipStep ends them as
		/// skipped, and any other command performs the backup and returns whether a report with
		/// Success, MinorWarnings or Errors status was produced.
		/// </summary>
		protected override bool StepPerformBackupImpl( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();
			if ( stepCommand == StepCommand.SetupActivity ) {
				// create activities for determining link dest to be used, creating destination directories and performing the backup of each volume
				this.backupActivities = new List<Activity>();
				// The link-dest activity exists only with a named backup path, a
				// single-instance-store scheme and a destination that supports preparation.
				// FindLinkDest returns early without touching it when the scheme is not
				// single-instance-store.
				if ( !string.IsNullOrEmpty(this.instructions.RuntimeInstance.BackupPath) && this.instructions.IsSingleInstanceStoreScheme && this.instructions.Destination.SupportsPrepareDestination ) {
					this.backupActivities.Add( root.AddActivityAtomic( this.FindLinkDestKey(), RsyncEngineSteps.FindLinkDest ) );
				}

				if ( this.instructions.Destination.SupportsPrepareDestination ) {
					this.backupActivities.Add( root.AddActivityAtomic( this.CreateDirKey(), RsyncEngineSteps.CreateDestinationDirectory ) );
				}

				// The VSS and Exchange activities are created under the same useVss and
				// HasExchange conditions that the run phase later relies on when it looks them up
				// by key.
				if ( this.instructions.useVss ) {
					this.backupActivities.Add( root.AddActivityAtomic( this.VSSKey(), RsyncEngineSteps.VSS ) );
					if ( this.instructions.HasExchange ) {
						this.backupActivities.Add( root.AddActivityAtomic( this.ExchangeConsistencyKey(), RsyncEngineSteps.ExchangeConsistencyCheck ) );
					}
				}

				// One activity per source volume, keyed by BackupKey of its logical path. The run
				// phase looks each activity up with the same key.
				foreach ( Path volume in this.instructions.SourcePaths.Keys ) {
					this.backupActivities.Add( root.AddActivityAtomic( this.BackupKey( volume.LogicalPath ), string.Format( RsyncEngineSteps.BackupVolume, volume.LogicalPath.ToUpper() ) ) );
				}

				if ( this.instructions.Destination.SupportsBackupCatalogue ) {
					this.backupActivities.Add( root.AddActivityAtomic( this.CatalogueKey(), RsyncEngineSteps.BackupFileCatalogue ) );
				}

				this.LogMethodEnd();
				return true;
			}
			else if (stepCommand == StepCommand.SkipStep)
			{
				// Ends only the activities this step created during setup, along with any children
				// they have.
				foreach (Activity act in this.backupActivities)
				{
					SkipActivity(act);
				}

				this.LogMethodEnd(true);
				return true;
			}
			else {
#region perform backup
				// Source paths are recalculated before they are counted, so an empty selection is
				// detected here. In that case an UltraCritical condition is reported and nothing
				// is replicated.
				this.instructions.RecalculateSourcePaths();

				if ( this.instructions.SourcePaths.Count == 0 ) {
					RsyncSection badRsyncSection = ( RsyncSection )this.CreateBackupReportSection();
					badRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.NO_VALID_SELECTIONS_TO_BACKUP, string.Empty, this.LogCategory.Category ) );
					this.BackupReports.RsyncSection = badRsyncSection;
				}
				else {
					WelmeVio.Rsync.Options rsyncOptions = new WelmeVio.Rsync.Options(instructions.Key);
					rsyncOptions.Selections = instructions.FileSelections;
					rsyncOptions.BandwidthLimit = this.BandwidthLimit;
					rsyncOptions.MaxDataTransfer = this.MaxDataTransfer;
					// A destination the code marks as local forces the local-network optimisation
					// even when the setting is off.
					rsyncOptions.OptimizeForLocalNetwork = (this.OptimizeForLocalNetwork ||
					                                        this.instructions.Destination.IsDestinationLocal);
					rsyncOptions.ChmodAllReadable = this.ChmodAllReadable;
					rsyncOptions.ChmodAllWriteable = this.ChmodAllWriteable;
					rsyncOptions.SshExtraOptions = this.SshExtraOptions;
					rsyncOptions.RsyncExtraOptions = this.RsyncExtraOptions;
					rsyncOptions.MaxRetries = this.MaxRetries;
					rsyncOptions.RetryInterval = this.RetryInterval;
					rsyncOptions.UserMaxLinkDestArgCount = this.MaxLinkDestArgCount;
					rsyncOptions.DetailedLogs = this.DetailedLogs;
					rsyncOptions.DeleteFiles = !this.KeepDeletedFiles;
					rsyncOptions.CompareDestType = CompareDestType.Link;
					rsyncOptions.PreserveHardLinks = this.PreserveHardLinks;
					rsyncOptions.IncrementalRecursion = this.IncrementalRecursion;
					rsyncOptions.InPlace = this.inPlace;

					// User exclusions are added first, then the engine's system exclusions. The
					// system exclusions have their environment variables expanded before their
					// masks are passed on.
					foreach (FileExclusionSelection exclusion in this.instructions.FileExclusionSelections.Selections)
					{
						rsyncOptions.AddFileExclusion(exclusion.Mask, exclusion.BaseFolder, exclusion.ApplyToSubfolders, exclusion.ApplicableTo);
					}

					FileExclusionSelections systemFileExclusions = this.EngineCapabilities.SystemFileExclusions;
					systemFileExclusions.ExpandEnvironmentVariables();
					foreach (FileExclusionSelection exclusion in systemFileExclusions.Selections)
					{
						rsyncOptions.AddFileExclusion(exclusion.Mask, exclusion.BaseFolder, exclusion.ApplyToSubfolders, exclusion.ApplicableTo);
					}

					rsyncOptions.Verbose = true;
					rsyncOptions.UseVSS = this.instructions.useVss;
					// Every snapshot option gets the VSS backup type from the open file settings.
					if (rsyncOptions.UseVSS)
					{
						IEnumerable<IVssSnapshotOptions> mOptions = rsyncOptions.SnapshotOptions;
						foreach (IVssSnapshotOptions option in mOptions)
						{
							option.BackupType = this.openFileSettings.VssBackupType;
						}

						// VSS selections are handed to rsync only when there are some. Otherwise
						// the Options keep whatever default they were built with.
						if (!this.instructions.VssSelections.IsEmpty)
						{
							rsyncOptions.VssSelections = Maybe<IVssSelections>.Just(this.instructions.VssSelections);
						}
					}

					// Seeding runs without ACLs.
					if ( this.instructions.IsSeeding ) {
						rsyncOptions.NoAcl = true;
					}
					
					// The package paths and the destination-specific options are applied after the
					// engine's own values. Encryption options and folders follow, all driven by
					// the same encryption and NT streams flags that cleanup checks later.
					rsyncOptions.SetupPackagePaths( this.CygwinVersion );
					this.instructions.Destination.SetDestinationSpecificOptions( rsyncOptions );
					this.instructions.SetEncryptionOptions( rsyncOptions.EncryptionOptions, this.IsEncryptionEnabled, this.BackupNtStreams);
					this.instructions.SetupEncryptionFolders( this.IsEncryptionEnabled, this.BackupNtStreams);
					if ( this.IsEncryptionEnabled ) {
						// Rsync's ssh client will terminate after 1 minute when keys not known to other end.
						// During that time placing newly generated keys on remote machine was impractical. 
						// Settings Timeout to zero disables idle timeout monitoring.
						rsyncOptions.Timeout = TimeSpan.Zero;
						
						// Generates the encryption keys through the rsync options. Each line the
						// key generator writes is logged at debug level.
						this.instructions.CreateEncryptionKeys(rsyncOptions, (o, args) =>
						                                                     {
							                                                     LogEvent( EventLevel.Debug, "ssh-keygen", args.Data );
						                                                     } );
					}
					else {
						//set backup to timeout if no network response for 1 hour
						rsyncOptions.Timeout = TimeSpan.FromHours( 1 );
					}
					
					// The replicator is stored on the instructions so that other code working from
					// the instructions can reach it.
					RsyncReplicator replicator = new RsyncReplicator( rsyncOptions );
					replicator.ClusterSharedVolumeCollection = this.instructions.CSVCollection;

					if ( !this.instructions.CSVCollection.IsEmpty ) {
						LogEvent( EventLevel.Debug, this.instructions.CSVCollection.ToString() );
					}
					
					this.instructions.DestinationReplicator = replicator;
										
					// This is the same section object CreateBackupReportSection cached, so
					// conditions added earlier, such as the unsupported warning, are kept.
					RsyncSection bRsyncSection = ( RsyncSection )this.CreateBackupReportSection();
					this.BackupReports.RsyncSection = bRsyncSection;

					// attach an open file canceller if required
					RsyncEngineStatus status = new RsyncEngineStatus( this.executionKey );
					// The status object acts as the canceller for the replicator. It is also
					// stored as instructions.mStatus, where the later media usage step picks it
					// up.
					replicator.RegisterCanceller( status );
					this.instructions.mStatus = status;

					// Lifts the section status to Success only if it ranks below Success. A status
					// already at or above Success is kept.
					if ( bRsyncSection.Status < BackupReportStatus.Success ) {
						bRsyncSection.Status = BackupReportStatus.Success;
					}

					replicator.TranslatePathError += bRsyncSection.AddTranslatePathError;

					#region exchange
					ExchangeConsistencyChecker exchangeChecker = new ExchangeConsistencyChecker();
					if ( this.instructions.useVss ) {
						// The VSS activity is certain to exist here because setup added it under
						// the same useVss condition. Its end uses the mapped task outcome.
						ActivityAtomic vssActivity = (ActivityAtomic)this.myActivities[this.VSSKey()];
						replicator.VssStart += () => status.StartVSS( vssActivity );
						replicator.VssEnd += ( outcome ) => vssActivity.End( taskOutcome2ActivityStatus( outcome ), DateTime.MinValue );

						replicator.WriterFailure += this.AddVssWriterFailure;
						if ( this.instructions.HasExchange ) {
							Activity exchAct = this.myActivities[this.ExchangeConsistencyKey()];

							// The Exchange activity is started and ended by the checker's events.
							// The check itself runs when the replicator raises VerifySnapshots.
							exchangeChecker.OnStart += delegate() {
								status.StartExchangeConsistencyCheck( exchAct );
							};
							exchangeChecker.OnEnd += delegate( bool success ) {
								exchAct.End( success ? ActivityStatus.Success : ActivityStatus.Error );
							};

							replicator.VerifySnapshots += exchangeChecker.CheckConsistency;
						}


						// Bare-metal flag for the recovery section: true only when VSS selections
						// exist and system state is selected.
						bool umVssFirmware = this.instructions.VssSelections != null && this.instructions.VssSelections.SystemStateSelected;
						this.BackupReports.Recovery = new RecoverySection(false, false, WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Rsync, RecoverySection.HardwareType.Unknown, umVssFirmware, false, false, false);
					
						// A VSS applications section is created only for active selections that
						// include files. It receives the replicator's VSS reporting and is kept in
						// the reports.
						if ( this.instructions.VssSelections.HasActiveSelections && this.instructions.VssSelections.IncludeFiles ) {
							VssApplicationsSection umVssAppSec = new VssApplicationsSection(this.instructions.VssSelections.SystemStateSelected, true);
							replicator.VssBackupReporter = umVssAppSec;
							this.BackupReports.VssApplicationsSection = umVssAppSec;
						}

						// Iterates the optional VSS applications section, so nothing happens when
						// none was created above.
						if ( this.instructions.HasHyperV && this.instructions.RuntimeInstance != null ) {
							foreach ( VssApplicationsSection umVssAppSec in this.BackupReports.VssApplicationsSection ) {
								umVssAppSec.CheckHyperVEventLogForErrors(this.myActivities.StartDateTime);
							}
						}
					}
					#endregion
					#region backup

					try {
						// When VSS was requested but IsVssEnabled is false, the run records an
						// UltraCritical VSS_DISABLED condition, marks the VSS activity as Error
						// and replicates nothing.
						if ( this.instructions.useVss && !this.IsVssEnabled() ) {
							// no VSS writers running
							BackupConditionEnum vssError = BackupConditionEnum.VSS_DISABLED;
							bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, vssError, string.Empty, string.Empty ) );
							this.LogError( ErrorLevel.Critical, vssError );
							root[this.VSSKey()].End( ActivityStatus.Error );
						}
						else {
							// Determine --link-dest
							bool succeeded = true;
							// Each preparation phase runs only if the previous one succeeded. A
							// cancelled link-dest search therefore also skips directory creation
							// and replication.
							if ( !string.IsNullOrEmpty( this.instructions.RuntimeInstance.BackupPath ) && this.instructions.Destination.SupportsPrepareDestination ) {
								succeeded = this.FindLinkDest( replicator, rsyncOptions, status, bRsyncSection );
							}

							// ensure a directory is on the remote side for each destination
							if ( succeeded && this.instructions.Destination.SupportsPrepareDestination ) {
								succeeded = this.CreateDestinationDirectory( replicator, status, bRsyncSection );
							}

							if ( succeeded ) {
								// Tracks volume roots already checked, so the deduplication check
								// runs once per root. For example, start paths C:\a and C:\b cause
								// only one check, of C:\.
								List<Path> notifiedVolumes = new List<Path>();
								foreach ( KeyValuePair<Path, Path> pair in this.instructions.GetVolumeStartPaths() ) {
									string logicalPath = pair.Key.LogicalPath;
									// The handlers created here are bound to this volume's
									// activity, so progress, output and end events update the
									// right entry.
									ActivityAtomic actvivity = (ActivityAtomic)this.myActivities[this.BackupKey( logicalPath )];

									TaskStartHandler taskStartHandler = this.taskStartHandler( actvivity, status, logicalPath );
									RsyncWrapper.LogEventHandler logEventHandler = this.progressCounterHandler( actvivity, status, bRsyncSection );
									RsyncWrapper.OutputTextHandler outputTextHandler = this.RsyncOutputHandler( actvivity, status, bRsyncSection );
									RsyncReplicator.TaskEndHandler taskEndHandler = this.taskEndHandler( actvivity, status, bRsyncSection );
									ICygwinPath destPath = this.instructions.GetDestinationPath( pair.Value );
									List<Path> linkDestPath = this.instructions.GetLinkDestPath( pair.Value );
									replicator.Add( pair.Value, destPath, linkDestPath, logEventHandler, outputTextHandler, taskStartHandler, taskEndHandler );

									Path volumeRoot = pair.Value.VolumeRoot;
									if (!notifiedVolumes.Contains(volumeRoot))
									{
										notifiedVolumes.Add(volumeRoot);
										try
										{
											if (Volume.IsVolumeDeduplicated(volumeRoot.LogicalPath))
											{
												bRsyncSection.AddDedupBackupNonOptimisedVolume(volumeRoot.LogicalPath);
											}
										}
										catch
										{
										}
									}
								}

								// The catalogue is queued either way. When the destination does
								// not support a backup catalogue, it is queued with null handlers
								// and no catalogue activity is used.
								if ( this.instructions.Destination.SupportsBackupCatalogue ) {
									ActivityAtomic catalogueActivity = (ActivityAtomic)this.myActivities[this.CatalogueKey()];

									TaskStartHandler taskStartHandler = () => status.StartBackupFileCatalogue( catalogueActivity );
									RsyncWrapper.LogEventHandler logEventHandler = this.progressCounterHandler( catalogueActivity, status, bRsyncSection );
									RsyncWrapper.OutputTextHandler outputTextHandler = this.RsyncOutputHandler( catalogueActivity, status, bRsyncSection );
									RsyncReplicator.TaskEndHandler taskEndHandler = this.taskEndHandler( catalogueActivity, status, bRsyncSection );

									replicator.AddFileCatalogueBuilderInstructions( 
									                                               this.instructions.FileCatalogueBuilderInstructions(this.IsEncryptionEnabled, this.Password, this.BackupNtStreams),
									                                               logEventHandler, 
									                                               outputTextHandler, 
									                                               taskStartHandler, 
									                                               taskEndHandler
									);
								} else {
									replicator.AddFileCatalogueBuilderInstructions (this.instructions.FileCatalogueBuilderInstructions (this.IsEncryptionEnabled, this.Password, this.BackupNtStreams),
										null,
										null,
										null,
										null
									);
								}

								// The log writer exists only for the duration of Replicate. The
								// finally block resets the field, so later output handlers skip
								// writing to a file.
								logger = openLogger();
								try {
									using (logger)
									{
										IHyperVGuestInfoCollector collector = MountToolLib.Providers.VSS.GuestInfoCollectorFactory.NewGuestInfoCollector();
										replicator.Replicate( collector );
									}
								}
								finally {
									logger = (StreamWriter)null;
								}

								this.instructions.UpdateLastSuccessful( bRsyncSection.Status );
								if ( this.instructions.HasExchange ) {
									this.BackupReports.ExchangeCheck = exchangeChecker.Report;
								}
								// A restore section is added only after Success or MinorWarnings.
								// Its summary is read from the catalogue file named CatalogueName
								// plus ".bac" in CatalogueDirectory. Failures there are logged as
								// critical but do not change the backup status.
								if ( bRsyncSection.Status == BackupReportStatus.Success || bRsyncSection.Status == BackupReportStatus.MinorWarnings ) {
									try {
										Maybe<BackupSummary> mSummary = BackupSummary.FromFileCatalogue( this.instructions.CatalogueDirectory.Construct( (Path.Component)(instructions.CatalogueName+".bac") ) );
										foreach (BackupSummary summary in mSummary) {
											this.BackupReports.Restore = new RestoreSection( summary );
										}
									} catch ( Exception ex ) {
										WelmeVio.Logging.EventLog.LogError( ErrorLevel.Critical, "BackupReport", "BR01", "Failed to add Restore section to the report", ex );
									}
								}

								// Each string in SeedScript is written to SeedScriptPath with a
								// new StreamWriter, which replaces any existing contents of that
								// file.
								foreach (string script in this.instructions.SeedScript) {
									try {
										using ( StreamWriter swScript = new StreamWriter( this.instructions.SeedScriptPath.LogicalPath ) ) {
											swScript.Write( script );
										}
									}
									catch {}
								}


								// The readme text is written to ReadMePath the same way, replacing
								// any existing file.
								foreach (string script in this.instructions.SeedReadMe) {
									try {
										using ( StreamWriter swScript = new StreamWriter( this.instructions.ReadMePath.LogicalPath ) ) {
											swScript.Write( script );
										}
									}
									catch {}
								}
							}
						}
					}
					catch ( SnapshotException e ) {

						// Each recognised exception becomes one UltraCritical condition plus a
						// critical log entry. Exception types not caught here propagate, after
						// FinaliseLog has still run.
						BackupConditionEnum cond = BackupEngine.vssError2BackupConditionEnum( e.ErrorCode );
						AddVssCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, cond, e.Message, e.Message ), bRsyncSection );

						this.LogError( ErrorLevel.Critical, cond, e );
					}
					catch ( NoFreeDriveLettersException e ) {
						
						BackupConditionEnum cond = BackupConditionEnum.VSS_NO_FREE_DRIVE_LETTERS;
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, cond, string.Empty, e.Message ) );
						
						this.LogError( ErrorLevel.Critical, cond, e );
					}
					catch ( TouchDestinationException e ) {
						// Both a failed destination touch and a missing device are reported as
						// BACKUP_LOCATION_UNAVAILABLE. Only this case carries the exception
						// message.
						BackupConditionEnum cond = BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, cond, string.Empty, e.Message ) );

						this.LogError( ErrorLevel.Critical, cond, e );
					}
					catch ( DiskFullException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.BACKUP_INSUFFICIENT_SPACE, string.Empty, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.BACKUP_INSUFFICIENT_SPACE, e );
					}
					catch ( DeviceNotExistException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE, string.Empty, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE, e );
					}
					catch ( UnauthorizedAccessException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED, e.Message, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED, e );
					}
					catch ( ConcurrentCSVBackupException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.CANNOT_RUN_CONCURRENT_CSV_BACKUP, e.Message, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.CANNOT_RUN_CONCURRENT_CSV_BACKUP, e );
					}
					catch ( PrepareCSVException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.CANNOT_PREPARE_CLUSTER_SHARED_VOLUME, e.Message, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.CANNOT_PREPARE_CLUSTER_SHARED_VOLUME, e );
					}
					catch ( ClusterException e ) {
						bRsyncSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, BackupConditionEnum.CANNOT_PROCESS_CLUSTER_SHARED_VOLUME, e.Message, string.Empty ) );

						this.LogError( ErrorLevel.Critical, BackupConditionEnum.CANNOT_PROCESS_CLUSTER_SHARED_VOLUME, e );
					}
					finally {
						// Runs whether replication finished, failed with a recognised exception or
						// threw something else.
						bRsyncSection.FinaliseLog();
					}
				} // is backup source valid?
				
			}
				#endregion
#endregion
			// Runs after every backup attempt, including when there were no source paths. Each
			// missed VM adds a Critical condition to the VSS applications section, if one exists,
			// and an error log entry.
			try {
				if ( this.instructions.HasHyperV ) {
					foreach ( string vmBackupMissing in this.instructions.CSVCollection.ListOfVmMissedBackupInHtml ) {
						foreach ( VssApplicationsSection section in this.BackupReports.VssApplicationsSection ) {
							section.AddHyperVCondition(
							                           new BackupCondition(
								                           BackupConditionSeverity.Critical,
								                           BackupConditionEnum.VM_MISSED_BACKUP ,
								                           vmBackupMissing,
								                           "CSV Backup" ) );
						}
						
						this.LogError( ErrorLevel.Error, BackupConditionEnum.VM_MISSED_BACKUP.ToString(), vmBackupMissing );
					}
				}
			}
			catch ( Exception ex ) {
				// If listing the missed VMs throws, the failure is downgraded to a single
				// MajorWarning that carries the exception message.
				BackupConditionEnum cond = BackupConditionEnum.VM_MISSED_BACKUP;
				foreach ( VssApplicationsSection section in this.BackupReports.VssApplicationsSection ) {
					section.AddHyperVCondition(
					                           new BackupCondition(
						                           BackupConditionSeverity.MajorWarning,
						                           cond,
						                           ex.Message,
						                           "CSV Backup" ) );
				}
				
				this.LogError( ErrorLevel.Error, cond, ex );
			}

			

			// Builds the Hyper-V section only when each link is present: the VSS applications
			// section, the catalogue path, the summary read from it, and Hyper-V components in it.
			// The first missing link logs a debug line and leaves HyperVSection empty. For
			// example, with no catalogue path, "No CataloguePath" is logged and the later steps
			// are skipped.
			string logTitle = "Generate HyperVSection (RsyncEngine)";
			this.BackupReports.HyperVSection = this.BackupReports.VssApplicationsSection
			                                       .OrElse(() => this.LogDebug(logTitle, "No VssApplicationsSection"))
			                                       .SelectMany(vssApplicationSection => this.CataloguePath
			                                                   .OrElse(() => this.LogDebug(logTitle, "No CataloguePath")), (vssApplicationSection, cataloguePath) => new {vssApplicationSection, cataloguePath})
			                                       .SelectMany(a => BackupSummary.FromFileCatalogue(a.cataloguePath)
			                                                                     .OrElse(() => this.LogDebug(logTitle, "No backup summary")), (a, summary) => new {a, summary})
			                                                                     .SelectMany(a => a.a.vssApplicationSection.GenerateHyperVReportSection(a.summary, false)
			                                                                     .OrElse(() => this.LogDebug(logTitle, "No HyperV components")), (a, hyperVSection) => hyperVSection );

			// Mirrors the flags given to SetupEncryptionFolders, so the folders are cleaned
			// whenever either flag could have created them.
			if ( this.IsEncryptionEnabled || this.BackupNtStreams) {
				this.instructions.CleanupEncryptionFolders();
			}

			// Any activity not ended by now, for example because a preparation phase stopped the
			// run, is marked Skipped. Activities that already ended keep their status.
			foreach ( Activity activity in this.backupActivities ) {
				SkipActivity(activity);
			}

			// With no rsync section the result is false. With one, only Success, MinorWarnings or
			// Errors count as a performed backup.
			bool backupWasPerformed = this.BackupReports.RsyncSection.Match(
			                                                                false, section => section.Status == BackupReportStatus.Success
			                                                                                  || section.Status == BackupReportStatus.MinorWarnings
			                                                                                  || section.Status == BackupReportStatus.Errors );

			this.LogMethodEnd( backupWasPerformed );
			return backupWasPerformed;
		}
		/// <summary>
		/// Children are handled before the parent, recursively. Only activities that have not ended
		/// are set to Skipped, so finished work keeps its real status.
		/// </summary>
		private void SkipActivity (Activity act)
		{
			if (act is ActivityCollection)
			{
				ActivityCollection collection = act as ActivityCollection;
				for (int i = 0; i < collection.NumSubActivities; i++)
				{
					SkipActivity(collection[i]);
				}
			}

			if (!act.HasEnded)
			{
				act.End (ActivityStatus.Skipped);
			}
		}

		/// <summary>
		/// Adapts an embedded engine to the step signature. Setup and skip leave completed false,
		/// so those commands return true. RunStep returns false only when Execute reports
		/// completed, after its report sections have been added to the embedded engine reports.
		/// </summary>
		private GenericStep GetEmbeddedEngineStep( IEmbeddedEngine engine ) {
			return delegate( ActivityCollection root, StepCommand command ) {
			               bool completed = false;
			               switch ( command ) {
			               case StepCommand.SetupActivity:
				               engine.SetupEngine( root, this.instructions );
				               break;

			               case StepCommand.SkipStep:
				               engine.Skip( root );
				               break;

			               case StepCommand.RunStep:
				               BackupReportSection[] result = engine.Execute( root, out completed );
				               this.BackupReports.EmbeddedEnginesReports.AddBackupReportSections( result );

				               break;
			               }

			               return !completed;
		               };
		}

		/// <summary>
		/// Cleanup happens only on RunStep, and only for engines that require execution. The step
		/// returns true for every command.
		/// </summary>
		private bool StepCleanupEmbedded( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();
			if ( stepCommand == StepCommand.RunStep ) {
				foreach ( IEmbeddedEngine engine in this.EmbeddedEngines ) {
					if ( engine.RequiresExecution ) {
						engine.CleanupEmbedded();
					}
				}
			}

			this.LogMethodEnd( true );
			return true;
		}
		
		/// <summary>
		/// Unlike RsyncOutputHandler, this neither timestamps nor logs lines. It forwards
		/// non-detailed lines to the status, then throws MediaUsageCancelledException once the
		/// status reports cancellation. StepCompileMediaUsage catches that exception to end the
		/// scan as cancelled.
		/// </summary>
		private RsyncWrapper.OutputTextHandler MediaUsageOutputHandler( Activity activity, RsyncEngineStatus status ) {
			return delegate( Maybe<string> text, bool detailed ) {
				if ( !detailed ) {
					status.AddOutputLine( activity, text );
				}

				if ( status.Cancelled ) {
					throw new MediaUsageCancelledException();
				}
			};
		}

		/// <summary>
		/// Every line in text, whether detailed or not, gets a UTC timestamp in "yyyy-MM-dd
		/// HH-mm-ssK" form plus a tab. It goes to the report when that is an RsyncSection and to
		/// the open log file, flushed per line. Only non-detailed text reaches the status display,
		/// and a cancel check follows every call.
		/// </summary>
		private RsyncWrapper.OutputTextHandler RsyncOutputHandler( Activity activity, RsyncEngineStatus status, BackupReportSection report ) {
			return delegate( Maybe<string> text, bool detailed ) {
				foreach ( string s in text ) {
					string line = DateTimeEx.UtcNow.ToString( "yyyy-MM-dd HH-mm-ssK\t" ) + s;
					RsyncSection rs = report as RsyncSection;
					if ( rs != null ) {
						rs.AddLine( line );
					}

					foreach ( StreamWriter log in logger ) {
						log.WriteLine( line );
						log.Flush();
					}
				}
				
				if ( !detailed ) {
					status.AddOutputLine( activity, text );
				}

				maybeCancel( status.Cancelled, report);
			};
		}

		
		/// <summary>
		/// Tries RsyncEngine.log first, then RsyncEngine0.log through RsyncEngine9.log, and keeps
		/// the first file that opens. Opening overwrites that file's previous contents. When all
		/// eleven names fail, no log is written.
		/// </summary>
		private static Maybe<StreamWriter> openLogger() {
			string fileName = System.IO.Path.Combine(
			                                  BasicPreferences.GetInstance().LogsPath, "RsyncEngine{0}.log"
			                                     );
			string[] ext = new[]{ "", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9"};
			foreach ( string i in ext ) {
				string candidate = string.Format( fileName, i );
				Maybe<StreamWriter> swLogFile;
				try {
					swLogFile = new StreamWriter( candidate );
				}
				catch {
					continue;
				}

				return swLogFile;
			}

			return Maybe<StreamWriter>.Nothing;
		}

		/// <summary>
		/// Marks this volume's activity as started in the status, under the given logical path.
		/// </summary>
		private TaskStartHandler taskStartHandler( Activity activity, RsyncEngineStatus status, string key ) {
			return delegate() {
				status.StartVolume( activity, key );
			};
		}

		/// <summary>
		/// Forwards each rsync progress event, with the file size and bytes transferred, to the
		/// status for this execution. It then checks for cancellation after every event.
		/// </summary>
		private RsyncWrapper.LogEventHandler progressCounterHandler( Activity activity, RsyncEngineStatus status, RsyncSection report ) {
			return delegate( RsyncWrapper.LogEventType eventType, Path path, ulong fileSize, ulong bytesTransferred, Maybe<string> message ) {
				status.Progress( activity, this.executionKey, eventType, path.LogicalPath, fileSize, bytesTransferred, message );

				maybeCancel( status.Cancelled, report);
			};
		}

	
		/// <summary>
		/// Succeeded and Cancelled add nothing. Otherwise the exit code is mapped to a condition
		/// and the outcome to a severity. For example, Failed with SocketIOError adds a Critical
		/// RSYNC_SOCKET_IO_ERROR condition and logs "Rsync code=RSYNC_SOCKET_IO_ERROR
		/// exitCode=SocketIOError".
		/// </summary>
		private void updateReport(RsyncSection report, TaskOutcome outcome, RsyncExitCode exitCode)
		{
			if ( outcome == TaskOutcome.Succeeded || outcome == TaskOutcome.Cancelled ) {
				return;
			}
			BackupConditionEnum bacCond = rsyncExitCode2BackupConditionEnum( exitCode );
			BackupConditionSeverity bacSeverity = taskOutcome2BackupConditionSeverity(outcome);
			report.AddCondition( new BackupCondition( bacSeverity, bacCond, string.Empty, string.Empty ) );

			ErrorLevel level = taskOutcome2ErrorLevel( outcome ); 
			
			base.LogError(level, string.Empty,"Rsync code=" +bacCond+ " exitCode=" + exitCode );
		}

		private RsyncReplicator.TaskEndHandler taskEndHandler(Activity activity, RsyncEngineStatus status, RsyncSection report)
		{
			// Captured by the returned delegate, one per activity. Across repeated calls it only
			// moves to a higher-ranked status, so a later, milder outcome cannot lower what an
			// earlier call recorded.
			ActivityStatus activityStatus = ActivityStatus.Executing;
			return delegate( TaskOutcome outcome, RsyncExitCode exitCode ) {
				ActivityStatus newActivityStatus = taskOutcome2ActivityStatus( outcome );
				if ( newActivityStatus > activityStatus ) {
					activityStatus = newActivityStatus;
				}

				updateReport( report, outcome, exitCode );

				if ( outcome == TaskOutcome.Cancelled ) {
					status.Cancel( activity );
				}
				else {
					status.Finish( activity );
				}

				activity.End( activityStatus );
			};
		}

		/// <summary>
		/// Lists the directories under the remote target and rebuilds LinkDest from the earlier
		/// successful backups and the directories found. It also decides whether the current backup
		/// directory exists and whether its contents should be deleted. Returns false only when the
		/// listing was cancelled.
		/// </summary>
		private bool FindLinkDest( RsyncReplicator replicator, WelmeVio.Rsync.Options options, RsyncEngineStatus status, RsyncSection report ) {
			if ( !this.instructions.IsSingleInstanceStoreScheme ) {
				return true;
			}

			Activity activity = this.myActivities[this.FindLinkDestKey()];
			status.StartFindLinkDest(activity);

			ICygwinPath remotePath = this.instructions.GetRemotePath( this.instructions.targetPath );
			RsyncTraverser traverser = replicator.GetTraverser( remotePath );

			RsyncWrapper.OutputTextHandler outputHandler = this.RsyncOutputHandler( activity, status, report );
			Action<string> logEvents = s => outputHandler(s, false);
			traverser.OutputEvent += outputHandler ;

			List<Path> dirs = traverser.GetMediaUsageTraverser().GetDirectories().Select(c => Path.FromRelativePath(c.Name)).ToList();
			if ( dirs.Count > 0 ) {
				logEvents("SIS found directories to consider:");
				foreach ( Path match in dirs ) {
					logEvents(string.Format("\"{0}\"", match.LogicalPath));
				}
				logEvents(String.Empty);
			}
			else {
				logEvents("SIS no directories found");
			}

			List<Path> dirtyListOfSuccessfulBackups = new List<Path>();
			
			Path backupDir = Path.FromRelativePath( this.instructions.RuntimeInstance.BackupPath );
			// Deletion starts as true exactly when the current backup directory already exists. It
			// is then cleared if LinkDest names that directory, if any earlier successful backup
			// is missing remotely, or if no link-dest candidates remain.
			this.instructions.BackupAlreadyExists = dirs.Contains( backupDir );
			this.instructions.DeleteExistingBackup = this.instructions.BackupAlreadyExists;
			// Earlier backups are kept in their original order even when they were not found
			// remotely, and found directories not yet listed are added after them. Example: found
			// {A, B, Cur}, LinkDest {A, X}, backup Cur gives [A, X, B]. X is missing, so Cur is
			// not deleted.
			foreach ( Path dir in this.instructions.LinkDest ) {
				logEvents(string.Format("SIS considering previous successful backup ({0})", dir));
				if ( dir == backupDir ) {
					logEvents("SIS previous successful backup has the same path as the current backup");
					this.instructions.DeleteExistingBackup = false;
					continue;
				}

				if ( dir != backupDir ) {
					logEvents(string.Format("SIS adding previous successful backup ({0})", dir));
					dirtyListOfSuccessfulBackups.Add( dir );
					if ( !dirs.Contains( dir ) ) {
						this.instructions.DeleteExistingBackup = false;
					}
				}

			}

			foreach ( Path dir in dirs ) {
				if (dir != backupDir && !this.instructions.LinkDest.Contains(dir))
				{
					logEvents(string.Format("SIS adding found directory ({0})", dir));
					dirtyListOfSuccessfulBackups.Add(dir);
				}
			}
			
			this.instructions.LinkDest = dirtyListOfSuccessfulBackups;
			
			if ( this.instructions.LinkDest.Count == 0 ) {
				logEvents("SIS no suitable directories found for --link-dest");
				this.instructions.DeleteExistingBackup = false;
			}
			else {
				logEvents("SIS --link-dest directories:");
				foreach ( Path path in this.instructions.LinkDest ) {
					logEvents(string.Format("\"{0}\"", path.LogicalPath));
				}
				logEvents(String.Empty);
			}

			if ( this.instructions.DeleteExistingBackup ) {
				logEvents(string.Format("SIS will delete existing backup ({0})", backupDir.LogicalPath));
			}

			// Any outcome other than Cancelled is treated as Succeeded. A failed listing therefore
			// adds no condition through updateReport and does not stop the backup.
			RsyncExitCode exitCode = traverser.ExitCode;
			TaskOutcome outcome = RsyncReplicator.exitCode2TaskOutcome( exitCode );
			logEvents(string.Format("SIS outcome: {0}", outcome.ToString()));

			if ( outcome != TaskOutcome.Cancelled ) {
				outcome = TaskOutcome.Succeeded;
			}

			this.updateReport( report, outcome, exitCode );

			if ( outcome == TaskOutcome.Cancelled ) {
				status.Cancel( activity );
			}
			else {
				status.Finish( activity );
			}
			activity.End(taskOutcome2ActivityStatus(outcome));

			return ( outcome != TaskOutcome.Cancelled );
		}

		/// <summary>
		/// Three cases. If the backup directory does not exist, it creates the backupPath
		/// subdirectory, or an empty list of subdirectories when the path is empty. If it exists
		/// and FindLinkDest chose deletion, its contents are deleted. Otherwise nothing runs and
		/// the outcome stays Succeeded.
		/// </summary>
		private bool CreateDestinationDirectory( RsyncReplicator replicator, RsyncEngineStatus status, RsyncSection report ) {
			ICygwinPath remotePath = this.instructions.GetRemotePath( this.instructions.targetPath );
			List<Path.Component> subDirs = new List<Path.Component>();
			string backupPath = this.instructions.RuntimeInstance.BackupPath;

			if (!string.IsNullOrEmpty(backupPath))
			{
				subDirs.Add(new Path.Component(backupPath));
			}

			Activity activity = this.myActivities[this.CreateDirKey()];
			
			status.StartCreateDir(activity);

			RsyncWrapper.OutputTextHandler outputHandler = this.RsyncOutputHandler( activity, status, report );
			RsyncExitCode exitCode = RsyncExitCode.Success;
			TaskOutcome outcome = TaskOutcome.Succeeded;
			if ( !this.instructions.BackupAlreadyExists ) {
				outcome = replicator.CreateDestinationSubdirectories( remotePath, subDirs, outputHandler, out exitCode );
			}
			else if ( this.instructions.DeleteExistingBackup && !string.IsNullOrEmpty(backupPath)) {
				outcome = replicator.DeleteRemoteDirectoryContents( remotePath.Construct( new Path.Component( backupPath ) ), outputHandler, out exitCode );
			}

			this.updateReport( report, outcome, exitCode );

			if ( outcome == TaskOutcome.Cancelled ) {
				status.Cancel( activity );
			}
			else {
				status.Finish( activity );
			}
			activity.End(taskOutcome2ActivityStatus(outcome));

			// A Failed outcome still lets replication go ahead. Only Cancelled, or an unlisted
			// outcome, stops the later phases.
			return ( outcome == TaskOutcome.Succeeded
			         || outcome == TaskOutcome.MinorWarnings
			         || outcome == TaskOutcome.Failed );
		}

		/// <summary>
		/// Unlisted outcomes become NotStarted.
		/// </summary>
		private static ActivityStatus taskOutcome2ActivityStatus( TaskOutcome outcome ) {
			switch ( outcome ) {
			case TaskOutcome.Succeeded:
				return ActivityStatus.Success;
			case TaskOutcome.MinorWarnings:
				return ActivityStatus.Warning;
			case TaskOutcome.Failed:
				return ActivityStatus.Error;
			case TaskOutcome.Cancelled:
				return ActivityStatus.Cancelled;
			default:
				return ActivityStatus.NotStarted;
			}
		}

		/// <summary>
		/// Unlisted outcomes become Unknown.
		/// </summary>
		private static BackupReportStatus taskOutcome2BackupReportStatus( TaskOutcome outcome ) {
			switch ( outcome ) {
			case TaskOutcome.Succeeded:
				return BackupReportStatus.Success;
			case TaskOutcome.MinorWarnings:
				return BackupReportStatus.MinorWarnings;
			case TaskOutcome.Failed:
				return BackupReportStatus.Errors;
			case TaskOutcome.Cancelled:
				return BackupReportStatus.Cancelled;
			default:
				return BackupReportStatus.Unknown;
			}
		}
		
		/// <summary>
		/// The severities here are not ranked like the outcome names suggest: MinorWarnings becomes
		/// MajorWarning, and Cancelled becomes MinorWarning. Unlisted outcomes become Information.
		/// </summary>
		private static BackupConditionSeverity taskOutcome2BackupConditionSeverity ( TaskOutcome outcome )
		{
			switch ( outcome ) {
			case TaskOutcome.Succeeded:
				return BackupConditionSeverity.Information;
			case TaskOutcome.MinorWarnings:
				return BackupConditionSeverity.MajorWarning;
			case TaskOutcome.Failed:
				return BackupConditionSeverity.Critical;
			case TaskOutcome.Cancelled:
				return BackupConditionSeverity.MinorWarning;
			default:
				return BackupConditionSeverity.Information;
			}
		}
		
		/// <summary>
		/// Every outcome, listed or not, maps to ErrorLevel.Error.
		/// </summary>
		private static ErrorLevel taskOutcome2ErrorLevel ( TaskOutcome outcome )
		{
			switch ( outcome ) {
			case TaskOutcome.Succeeded:
				return ErrorLevel.Error;
			case TaskOutcome.MinorWarnings:
				return ErrorLevel.Error;
			case TaskOutcome.Failed:
				return ErrorLevel.Error;
			case TaskOutcome.Cancelled:
				return ErrorLevel.Error;
			default:
				return ErrorLevel.Error;
			}
		}
		
		/// <summary>
		/// Codes from 9988 to 9999 are raised by the wrapper and not by rsync itself; any code
		/// not listed becomes RSYNC_UNKNOWN_ERROR.
		/// </summary>
		private static BackupConditionEnum rsyncExitCode2BackupConditionEnum( RsyncExitCode exitCode )
		{
			switch ( exitCode ) {
			case RsyncExitCode.SyntaxError:
				return BackupConditionEnum.RSYNC_SYNTAX_ERROR;
			case RsyncExitCode.ProtocolIncompatibility:
				return BackupConditionEnum.RSYNC_PROTOCOL_INCOMPATIBILITY;
			case RsyncExitCode.FileSelectionError:
				return BackupConditionEnum.RSYNC_FILE_SELECTION_ERROR;
			case RsyncExitCode.ActionNotSupported:
				return BackupConditionEnum.RSYNC_ACTION_NOT_SUPPORTED;
			case RsyncExitCode.ErrorStartingClientServerProtocol:
				return BackupConditionEnum.RSYNC_ERROR_STARTING_CLIENT_SERVER_PROTOCOL;
			case RsyncExitCode.UnableToAppendToLogFile:
				return BackupConditionEnum.RSYNC_UNABLE_TO_APPEND_TO_LOG_FILE;
			case RsyncExitCode.SocketIOError:
				return BackupConditionEnum.RSYNC_SOCKET_IO_ERROR;
			case RsyncExitCode.FileIOError:
				return BackupConditionEnum.RSYNC_FILE_IO_ERROR;
			case RsyncExitCode.RsyncProtocolDataStreamError:
				return BackupConditionEnum.RSYNC_PROTOCOL_DATA_STREAM_ERROR;
			case RsyncExitCode.ProgramDiagnosticsError:
				return BackupConditionEnum.RSYNC_PROGRAM_DIAGNOSTICS_ERROR;
			case RsyncExitCode.IPCError:
				return BackupConditionEnum.RSYNC_IPC_ERROR;
			case RsyncExitCode.SiblingCrashed:
				return BackupConditionEnum.RSYNC_SIBLING_CRASHED;
			case RsyncExitCode.SiblingTerminated:
				return BackupConditionEnum.RSYNC_SIBLING_TERMINATED_ABNORMALLY;
			case RsyncExitCode.ReceivedSiguser1:
				return BackupConditionEnum.RSYNC_RECEIVED_SIGUSR1;
			case RsyncExitCode.ReceivedSigint:
				return BackupConditionEnum.RSYNC_RECEIVED_SIGINT;
			case RsyncExitCode.WaitpidError:
				return BackupConditionEnum.RSYNC_WAITPID_ERROR;
			case RsyncExitCode.ErrorAllocatingCoreMemoryBuffers:
				return BackupConditionEnum.RSYNC_ERROR_ALLOCATING_CORE_MEMORY_BUFFERS;
			case RsyncExitCode.PartialTransferDueToError:
				return BackupConditionEnum.RSYNC_PARTIAL_TRANSFER_DUE_TO_ERROR;
			case RsyncExitCode.PartialTransferDueToVanishedSourceFiles:
				return BackupConditionEnum.RSYNC_PARTIAL_TRANSFER_DUE_TO_VANISHED_SOURCE_FILES;
			case RsyncExitCode.MaxDeleteLimitStoppedDeletions:
				return BackupConditionEnum.RSYNC_MAX_DELETE_LIMIT_STOPPED_DELETIONS;
			case RsyncExitCode.TimeoutInDataSendReceive:
				return BackupConditionEnum.RSYNC_TIMEOUT_IN_DATA_SEND_RECEIVE;
			case RsyncExitCode.TimeoutWaitingForDaemonConnection:
				return BackupConditionEnum.RSYNC_TIMEOUT_WAITING_FOR_DAEMON_CONNECTION;
			case RsyncExitCode.RemoteCommandFailed:
				return BackupConditionEnum.RSYNC_REMOTE_COMMAND_FAILED;
			case RsyncExitCode.RemoteCommandKilled:
				return BackupConditionEnum.RSYNC_REMOTE_COMMAND_WAS_KILLED;
			case RsyncExitCode.RemoteCommandCouldNotRun:
				return BackupConditionEnum.RSYNC_REMOTE_COMMAND_COULD_NOT_BE_RUN;
			case RsyncExitCode.RemoteCommandNotFound:
				return BackupConditionEnum.RSYNC_REMOTE_COMMAND_NOT_FOUND;
			case RsyncExitCode.SshError:
				return BackupConditionEnum.RSYNC_SSH_ERROR;
			case RsyncExitCode.TpNumCBufsTooSmall:
				return BackupConditionEnum.RSYNC_TP_NUM_C_BUFS_TOO_SMALL;
			// Shares BACKUP_INSUFFICIENT_SPACE with the DiskFullException handler, so both sources
			// of a full destination produce the same condition.
			case RsyncExitCode.NoSpaceLeftOnDevice:
				return BackupConditionEnum.BACKUP_INSUFFICIENT_SPACE;
			case RsyncExitCode.CouldNotEstablishConnection:
				return BackupConditionEnum.RSYNC_COULD_NOT_ESTABLISH_CONNECTION;
			case RsyncExitCode.LostConnection:
				return BackupConditionEnum.RSYNC_CONNECTION_LOST;
			case RsyncExitCode.MkdirFailed:
				return BackupConditionEnum.RSYNC_MKDIR_FAILED;
			case RsyncExitCode.HostnameResolutionFailed:
				return BackupConditionEnum.RSYNC_HOSTNAME_RESOLUTION_FAILED;
			case RsyncExitCode.HostKeyVerificationFailed:
				return BackupConditionEnum.RSYNC_HOST_KEY_VERIFICATION_FAILED;
			case RsyncExitCode.SshAuthFailed:
				return BackupConditionEnum.RSYNC_SSH_AUTH_FAILED;
			case RsyncExitCode.UnknownModule:
				return BackupConditionEnum.RSYNC_UNKNOWN_MODULE;
			case RsyncExitCode.MaxDataTransferExceeded:
				return BackupConditionEnum.RSYNC_MAX_DATA_TRANSFER_EXCEEDED;
			// A killed rsync is reported as a user cancellation rather than as an rsync error.
			case RsyncExitCode.Killed:
				return BackupConditionEnum.USER_CANCELLED_BACKUP;
			case RsyncExitCode.CouldNotStartProgram:
				return BackupConditionEnum.RSYNC_COULD_NOT_START;

			default:
				return BackupConditionEnum.RSYNC_UNKNOWN_ERROR;
			}
		}

		/// <summary>
		/// Created once in the shared Reports, so every license condition from StepLicenseCheck
		/// lands in the same section.
		/// </summary>
		private LicenseSection LicenseSection {
			get {
				if ( !this.BackupReports.LicenseSection.HasValue ) {
					this.BackupReports.LicenseSection = new LicenseSection();
				}

				return this.BackupReports.LicenseSection.FromMaybe( null );
			} }
	
		/// <summary>
		/// The "StepCheckDestination" key ties the setup activity to the later lookup. The step
		/// passes only when the report status ranks below Errors, and only then is the
		/// rapid-recovery VM check applied to the report.
		/// </summary>
		protected bool StepDestinationCheck( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();

			string titleString = FileBasedEngineSteps.CheckingDestination;
			if ( stepCommand == StepCommand.SetupActivity ) {
				root.AddActivityAtomic( "StepCheckDestination", titleString );
				this.LogMethodEnd(true);
				return true;
			}

			Activity activity = root["StepCheckDestination"];

			if ( stepCommand == StepCommand.SkipStep ) {
				activity.Start();
				activity.End( ActivityStatus.Skipped );
				this.LogMethodEnd(true);
				return true;
			}

			activity.Start();
			if (this.instructions.Destination.Actions.SupportsDestinationCheck) {
				DestinationCheckSection report = this.instructions.Destination.Actions.DestinationCheck( new DestinationCheckArgs( this.instructions.Medium, this.instructions.BackupMode ) );
				
				if ( report.Status < BackupReportStatus.Errors ) {
					DestinationCheckerForVMRR.CheckDestinationForRapidRecoveredVM( this.instructions.Destination, report );
				}

				this.BackupReports.DestinationCheck = report;
				bool destinationCheckOkay = ( report.Status < BackupReportStatus.Errors );
				this.FinaliseActivity( activity, report.Status );
				this.LogMethodEnd( destinationCheckOkay );
				return destinationCheckOkay;
			}
			else {
				// SetupEngine queues this step only when the destination supports the check, so
				// this branch is reached only if that support changes between setup and execution.
				throw new InvalidOperationException(
				                                    "The destination does not support DestinationCheck, "
				                                    + "but StepDestinationCheck was called. " + "This is an error "
				                                    + "in the Instructions.SetupHardware code, and should "
				                                    + "not occur!" );
			}
		}

		/// <summary>
		/// Ends as Success whenever PerformCacheStartupCheck returns. An exception from it escapes
		/// to the workflow runner without ending the activity here.
		/// </summary>
		protected bool StepCacheStartupCheck( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();

			string titleString = RsyncEngineSteps.CacheStartupCheck;
			if ( stepCommand == StepCommand.SetupActivity ) {
				root.AddActivityAtomic( "StepCacheStartupCheck", titleString );
				this.LogMethodEnd(true);
				return true;
			}

			Activity activity = root["StepCacheStartupCheck"];

			if ( stepCommand == StepCommand.SkipStep ) {
				activity.Start();
				activity.End( ActivityStatus.Skipped );
				this.LogMethodEnd(true);
				return true;
			}

			activity.Start();

			this.instructions.PerformCacheStartupCheck();

			activity.End(ActivityStatus.Success);
			this.LogMethodEnd(true);
			return true;
		}

		protected bool StepCompileMediaUsage( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();

			string titleString = FileBasedEngineSteps.CompileMediaUsageReport;
			if ( stepCommand == StepCommand.SetupActivity ) {
				root.AddActivityAtomic( "StepCompileMediaUsage", titleString );
				this.LogMethodEnd(true);
				return true;
			}

			Activity activity = root["StepCompileMediaUsage"];

			if ( stepCommand == StepCommand.SkipStep ) {
				activity.Start();
				activity.End( ActivityStatus.Skipped );
				this.LogMethodEnd(true);
				return true;
			}

			// When the backup step left a status object, the activity is started through it and
			// the cancellable output handler is installed on the instructions. Otherwise the
			// activity is just started.
			this.instructions.mStatus.Match(
				() => {
					activity.Start();
				},
				status
				         => {
					         status.StartMediaUsage(activity);
					         RsyncWrapper.OutputTextHandler usageOutputHandler = this.MediaUsageOutputHandler( activity, status );
					         this.instructions.DestinationMediaUsageHandler = usageOutputHandler;
				         } );

			bool umCancelled = false;
			if ( this.instructions.Destination.Actions.SupportsMediaUsage ) {
				try {
					((RsyncServer.CActions)this.instructions.Destination.Actions).IsMirror = string.IsNullOrEmpty(this.instructions.RuntimeInstance.BackupPath);
					// Mirror mode is chosen when the job has no backup path. The report is stored
					// only when MediaUsage returns normally.
					MediaUsageSection umMediaUsage = this.instructions.Destination.Actions.MediaUsage( this.instructions.Medium, 0);
					this.BackupReports.MediaUsage = umMediaUsage;
				}
				catch ( MediaUsageSection.CannotCompileMediaUsageException ) {
				}
				catch ( MediaUsageCancelledException ) {
					// Only a cancellation ends the activity as Cancelled. A failure to compile, or
					// any other exception, which is logged, still ends it as Success, and the step
					// returns true in every case.
					umCancelled = true;
				}
				catch ( Exception e ) {
					base.LogError (ErrorLevel.Error, BackupConditionEnum.MEDIA_USAGE_CANNOT_COMPILE, e );
				}
			}
			activity.End( umCancelled ? ActivityStatus.Cancelled : ActivityStatus.Success);
			
			foreach ( RsyncEngineStatus status in this.instructions.mStatus) {
				if ( umCancelled ) {
					status.Cancel(activity);
				}
				else {
					status.Finish(activity);
				}
			}
			this.LogMethodEnd(true);
			return true;
		}
		
		/// <summary>
		/// Setup and skip commands return true without doing anything. A failed license check adds
		/// an UltraCritical condition and returns false. After that, either a trial warning,
		/// adjusted for the alternate edition, or a subscription-expiry warning is added, never
		/// both.
		/// </summary>
		protected bool StepLicenseCheck( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();

			if ( stepCommand != StepCommand.RunStep ) {
				return true;
			}


			BackupConditionEnum errorCode;
			if ( !this.DoLicenseCheck(this.instructions.Destination, BACapabilities.RSync, BackupConditionEnum.LICENSE_MISSING_RSYNC_ENGINE, BackupConditionEnum.LICENSE_NOT_AVAILABLE_RSYNC_ENGINE, out errorCode ) ) {
				this.LicenseSection.AddCondition( new BackupCondition( BackupConditionSeverity.UltraCritical, errorCode, string.Empty, string.Empty ) );
				this.LogMethodEnd(false);
				return false;
			}

			if ( BALicenseManager.GetInstance().IsWarningPeriod( BACapabilities.RSync ) ) {
				errorCode = BackupEngine.AdjustConditionForAlternateEdition( BackupConditionEnum.LICENSE_TRIAL_RSYNC_ENGINE, BackupConditionEnum.LICENSE_TRIAL_RSYNC_ENGINE_DESKTOP, BACapabilities.RSync);
				this.LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, errorCode, string.Empty, string.Empty));
			}
			
			else if ( BALicenseManager.GetInstance().IsWarningPeriodForSubscription() ) {
				this.LicenseSection.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.LICENSING_WARNING_WFH_SUBSCRIPTION_EXPIRY, string.Empty, string.Empty));
			}

			this.AddBackupCareLicenseWarnings( this.LicenseSection );

			this.LogMethodEnd( true );
			return true;
		}

		/// <summary>
		/// Every command except SetupActivity runs the destination cleanup, including SkipStep.
		/// </summary>
		protected bool StepDestinationCleanup( ActivityCollection root, StepCommand stepCommand ) {
			this.LogMethodStart();
			if ( stepCommand == StepCommand.SetupActivity ) {
				return true;
			}

			this.instructions.Destination.Actions.CleanupDestination();

			this.LogMethodEnd(true);
			return true;
		}
		
		/// <summary>
		/// Passes a copy of the step queue, so mySteps keeps every step for a later run. An
		/// exception section is stored only when the base runner produced one.
		/// </summary>
		public override void ExecuteWorkflow( bool skip ) {
			Queue skipSteps = new Queue( this.mySteps );
			ExceptionSection exception = null;
			base.ExecuteWorkflowSteps( skip, this.myActivities, skipSteps, BackupConditionEnum.UNHANDLED_EXCEPTION_RSYNC_ENGINE, ref exception );

			if ( exception != null ) {
				this.BackupReports.Exceptions = exception;
			}
		}

		/// <summary>
		/// Combines the current file selections with the VSS files and reduces them to the minimal
		/// set of paths, so a folder and its own subfolder are not scanned twice.
		/// </summary>
		protected override IEnumerable<string> PathsForRansomwareScan =>
			ToMinimumPaths( CombineAllPaths( this.instructions.FileSelections.CurrentSelections, this.instructions.VssFiles ) )
				.Select(x => x.LogicalPath);

		public override SelectionsCollection CreateSelections() {
			return new FileProtectionSelectionsCollection();
		}

		/// <summary>
		/// Returns a new empty array on each call.
		/// </summary>
		public override IEmbeddedEngine[] EmbeddedEngines {
			get { return new IEmbeddedEngine[0]; } }
		
		/// <summary>
		/// A new capabilities object on each access, so expanding its system file exclusions during
		/// backup does not alter any shared instance.
		/// </summary>
		public override EngineCapabilities EngineCapabilities => new RsyncEngineCapabilities();

		public override AutosizingSettingContainer GetEngineControl()
		{
			return new RsyncEngineControl(this);
		}

		public static AutosizingSettingContainer GetEngineControl( BackupEngine engine )
		{
			return new RsyncEngineControl((RsyncEngine)engine);
		}

		public override bool IsElevatedRightsRequired => false;

		public override bool IsExecuteHidden => false;

		/// <summary>
		/// Must run before CreateActivityTree and ExecuteWorkflow. The queue order is: license
		/// check, the optional checkpoint deletion, forensics collection, ransomware scan and
		/// destination check, embedded engine steps, cache check, backup, media usage, a single
		/// embedded cleanup, forensics copy and destination cleanup. SetupHardware runs first
		/// because the destination actions decide several of these steps.
		/// </summary>
		public override void SetupEngine(
			RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection,
			OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber ) {
				
			this.LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);
			
			this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;

			this.instructions = new Instructions( backupJobKey, this.GetVariables() );
			this.instructions.useFullPath = this.UseFullPath;

			this.instructions.ExecutionKey = this.executionKey;
			this.instructions.Embedded = this.OperationMode == EngineOperationMode.Embedded;

			// With no open file settings supplied, the engine defaults to VSS.
			if ( openFileSettings == null ) {
				this.openFileSettings = new OpenFileSettings();
				this.openFileSettings.OFM = OpenFileManagerType.VSS;
			}
			else {
				this.openFileSettings = openFileSettings;
			}

			this.instructions.OpenFileSettings = this.openFileSettings;
			
			this.mySteps = new Queue<GenericStep>();

			this.instructions.SetupSelectionInstructions((FileProtectionSelectionsCollection)selectionsCollection, this.openFileSettings, this.EmbeddedEngines );
			this.instructions.SetupHardware( destination, medium );
			this.instructions.SetupRuntimeInstance( instance, backupJobName, base.MachineName, backupJobSeqNumber );

			//Setup Generic Step Instructions
			this.mySteps.Enqueue( this.StepLicenseCheck );

			if ( ProductConfig.CheckGuestCheckpoints ) {
				this.mySteps.Enqueue( this.StepCheckpointDelete );
			}

			if ( this.IsForensicDataCollectionEnabled ) {
				this.mySteps.Enqueue( this.StepCollectForensics );
			}
			
			if ( this.CryptoSafeGuardEnabled ) {
				this.mySteps.Enqueue(this.StepRansomwareScan);
			}

			if ( this.instructions.Destination.Actions.SupportsDestinationCheck ) {
				this.mySteps.Enqueue( this.StepDestinationCheck );
			}

			foreach ( var embeddedEngine in this.EmbeddedEngines )
			{
				if ( embeddedEngine.RequiresExecution ) {
					this.mySteps.Enqueue(this.GetEmbeddedEngineStep(embeddedEngine));
				}
			}

			if ( this.instructions.RsyncBackupCache != null ) {
				this.mySteps.Enqueue( this.StepCacheStartupCheck );
			}

			this.mySteps.Enqueue( this.StepPerformBackup );

			if ( this.EnableMediaUsageReport && this.instructions.Destination.Actions.SupportsMediaUsage ) {
				this.mySteps.Enqueue( this.StepCompileMediaUsage );
			}

			// The break ensures that only one cleanup step is queued, however many embedded
			// engines require execution.
			foreach ( IEmbeddedEngine embeddedEngine in this.EmbeddedEngines ) {
				if ( embeddedEngine.RequiresExecution ) {
					this.mySteps.Enqueue( this.StepCleanupEmbedded );
					break;
				}
			}


			if ( this.IsForensicDataCollectionEnabled ) {
				this.mySteps.Enqueue( this.StepCopyForensicsToDestination );
			}

			if ( this.instructions.Destination.Actions.SupportsCleanup ) {
				this.mySteps.Enqueue( this.StepDestinationCleanup );
			}

			this.LogMethodEnd();
		}

		public override string UI_GetShortDescription() {
			return lsShortDescription;
		}
		public override string UI_GetName() {
			return lsName;
		}
		public override Image UI_GetSmallImage() {
			return RsyncEngine.SmallImage;
		}
		
		public override Image UI_GetMediumImage() {
			return MenuImages.GetImage( MenuImagesType48.AddRsync );
		}

		public static Image SmallImage {
			get {
				return EngineImages.GetImage( EngineImagesType.Rsync );
			}
		}
		
		#region translation  friend methods
		/// <summary>
		/// These keys are used both when activities are added and when they are looked up later, so
		/// the two uses must match exactly.
		/// </summary>
		private string VSSKey() {
			return "VSS";
		}

		private string ExchangeConsistencyKey()
		{
			return "ExchangeConsistency";
		}

		private string CatalogueKey() {
			return "Catalogue";
		}

		private string FindLinkDestKey() {
			return "LinkDest";
		}

		private string CreateDirKey() {
			return "CreateDir";
		}

		/// <summary>
		/// A volume label with parentheses is reduced to the last piece containing a colon, then
		/// lowercased and prefixed. For example, "Data (D:)" splits into "Data ", "D:" and "",
		/// giving "VOLUME:d:". A plain "C:\" gives "VOLUME:c:\".
		/// </summary>
		private string BackupKey( string volume ) {
			if ( volume.Contains( "(" ) && volume.Contains( ")" ) ) {
				foreach ( string s in volume.Split( new char[] {'(', ')' } ) ) {
					if ( s.Contains( ":" ) ) {
						volume = s;
					}
				}
			}

			return "VOLUME:" + volume.ToLower();
		}
		#endregion

		public override BackupEngineType BackupEngineType => BackupEngineType.RsyncEngine;

		/// <summary>
		/// Does nothing unless cancel is true. When it is, the method logs the cancellation,
		/// acknowledges it to the daemon for this execution key and adds a MinorWarning
		/// USER_CANCELLED_BACKUP condition to the report.
		/// </summary>
		private void maybeCancel(bool cancel, BackupReportSection report)
		{
			if ( cancel ) {
				this.LogDebug( "Rsync Engine cancelled" );
				FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution( this.executionKey );
				report.AddCondition( new BackupCondition( BackupConditionSeverity.MinorWarning, BackupConditionEnum.USER_CANCELLED_BACKUP, string.Empty, this.LogCategory.Category) );
			}
		}
		
		/// <summary>
		/// Only the RSync capability is checked. The destination argument does not affect the
		/// result.
		/// </summary>
		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
			return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.RSync);
		}

		/// <summary>
		/// Returns null when encryption is not required, so the wizard shows no password page for
		/// this engine.
		/// </summary>
		public SettingContainer UI_GetDestinationWizardControl( BackupDestination destination ) {
			Zip.Controls.EncryptionPasswordControl control = null;
			if ( this.EncryptionRequired ) {
				control = new Zip.Controls.EncryptionPasswordControl((ISupportsBackupEncryption)this);
				control.Title = Zip.Controls.EncryptionPasswordControl.lsRsyncEncryptionTitle;
			}

			return control;
		}

		public string EncryptionPasswordOrEmpty { get { return this.EncryptionPassword; } }

		public string EncryptionPassword { get { return this.Password; } }

		public void SetEncryptionPassword(string password)
		{
			this.Password = password;
		}

		/// <summary>
		/// With no stored password this evaluates IsEncryptionEnabled, which is then false, so an
		/// empty password is never reported as unreadable. Otherwise the RSA helper decides whether
		/// the stored text can be decrypted.
		/// </summary>
		public bool IsEncryptionPasswordUnableToBeRead =>
			this.IsEncryptionPasswordEmpty
				? this.IsEncryptionEnabled
				: RSACryptoServiceHelper.IsTextUnableToBeDecrypted(this.RsaPasswordContainer, this._encryptedPassword);

		public bool IsEncryptionEnabled => ! this.IsEncryptionPasswordEmpty;
		public bool IsEncryptionPasswordEmpty => string.IsNullOrEmpty( this._encryptedPassword );

		public void Assign(ISupportsEncryption other)
		{
		    this.SetEncryptionPassword(other.EncryptionPassword);
		}

		// The encryption panel edits the engine through ISupportsBackupEncryption: encryption is
		// on while a password is stored, and the file catalogue is encrypted with the files.
		string ISupportsBackupEncryption.EncryptionPassword {
			get { return this.EncryptionPassword; }
			set { this.SetEncryptionPassword(value); }
		}

		/// <summary>
		/// Setting false clears the stored password. Setting true changes nothing, since encryption
		/// only comes on once a non-empty password is set.
		/// </summary>
		bool ISupportsBackupEncryption.IsEncryptionEnabled {
			get { return this.IsEncryptionEnabled; }
			set { if ( !value ) this.SetEncryptionPassword(string.Empty); }
		}

		bool ISupportsBackupEncryption.IsNonEmptyEncryptionPasswordRequired { get { return this.EncryptionRequired; } }

		bool ISupportsBackupEncryption.EncryptCatalogueAtDestination { get { return this.IsEncryptionEnabled; } }

		/// <summary>
		/// Copies only the password from the other object, which is also enough to carry over its
		/// encryption on or off state.
		/// </summary>
		void global::WelmeVio.Core.IAssignable<ISupportsBackupEncryption>.Assign(ISupportsBackupEncryption other)
		{
			this.SetEncryptionPassword(other.EncryptionPassword);
		}

	    /// <summary>
	    /// Logs key-generator output at debug level, like the handler passed to
	    /// CreateEncryptionKeys.
	    /// </summary>
	    private void sshKeygenOutputReceived(object sender, DataReceivedEventArgs args) {
			LogEvent( EventLevel.Debug, "ssh-keygen", args.Data );
		}
	}
}
