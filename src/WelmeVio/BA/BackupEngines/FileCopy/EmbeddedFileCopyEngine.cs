/*
 * Runs a file-copy backup as one step inside another job, with its destination, selections and
 * scheme kept as persisted settings. SetupEngine must come first: it adds a child activity under
 * the job's root under functionKey and builds and initializes the executor. Execute or Skip then
 * finds that same activity by key. Execute runs the executor and closes the activity with a status
 * taken from the report sections; Skip closes it as skipped. A settings upgrade moves the legacy
 * selections collection into the current one. GetMainJobFileSelections hands the host job a
 * selection covering the volume that holds the destination.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Activities;
using WelmeVio.BA.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.FileCopy;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Executor;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Components;
using EmbeddedExecutor = WelmeVio.BA.Executor.EmbeddedExecutor;

namespace WelmeVio.BA.BackupEngines.FileCopy
{
	/// <summary>
	/// An engine for running File backups.
	/// </summary>
	[Serializable]
	[ClassSettingAttribute( ClassSectionType.FileProtectionActivity )]
	[SettingContext("Activity description, displayed as a step in the Monitor when a file replication job is executed as part of an imaging job","" )]
	public class EmbeddedFileCopyEngine : FileCopyEngine, IEmbeddedEngine
	{
		/// <summary>
		/// Default text for the activity step; the static constructor loads any localized value
		/// before instances copy it into activityDescription.
		/// </summary>
		[LocalizedSetting]
		public static string lsActivityDescription = "File replication backup";

		/// <summary>
		/// Not persisted; created only by SetupEngine, so Execute before SetupEngine has no
		/// executor to run.
		/// </summary>
		[NonSetting]
		private EmbeddedExecutor executor;

		[Setting]
		protected LocalDirectoryForDirectory destination;
		/// <summary>
		/// Legacy collection, read only so HandleSettingsUpgrade can copy it into newSelections and
		/// then drop it.
		/// </summary>
		[ObsoleteSetting]
		protected FileCopySelectionsCollection selections;
		[Setting]
		protected FileProtectionSelectionsCollection newSelections;

		[Setting]
		protected EmbeddedFileCopy scheme;

		/// <summary>
		/// Shared by SetupEngine, Skip and Execute so all three address the same child activity of
		/// the root.
		/// </summary>
		const string functionKey = "StepExecuteFileCopyEmbedded";

		public BackupDestination Destination
		{
			get
			{
				return this.destination;
			}
		}

		public SelectionsCollection Selections
		{
			get
			{
				return this.newSelections;
			}
		}

		public EmbeddedScheme Scheme
		{
			get
			{
				return this.scheme;
			}
		}

		string activityDescription = EmbeddedFileCopyEngine.lsActivityDescription;

		/// <summary>
		/// Initializes a new instance of the EmbeddedFileCopyEngine class.
		/// </summary>
		public EmbeddedFileCopyEngine()
		{
			// A new engine has no legacy selections, so ConvertOldSelectionsToNew finds nothing to
			// convert.
			this.selections = null;
			this.newSelections = new FileProtectionSelectionsCollection();
			this.scheme = new EmbeddedFileCopy();
			this.destination = new LocalDirectoryForDirectory( EngineCapabilities, this );
			this.destination.BackupScheme = new BackupSchemes.Fixed.LocalDirectoryForDirectory.LocalDirMirrorForDirectory( EngineCapabilities );
		}

		/// <summary>
		/// Initializes a new instance of the EmbeddedFileCopyEngine class.
		/// </summary>
		public EmbeddedFileCopyEngine( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		static EmbeddedFileCopyEngine()
		{
			LocalizedSettings.Load( typeof( EmbeddedFileCopyEngine ) );
		}

		#region Overridden FileCopyEngine/BackupEngine methods

		protected override bool HandleSettingsUpgrade()
		{
			base.HandleSettingsUpgrade();

			// Settings saved with a version below 1 are migrated; the base result is ignored and
			// true is returned in every case.
			if ( this.settingsVersion < 1 )
			{
				ConvertOldSelectionsToNew();
			}

			return true;
		}

		private void ConvertOldSelectionsToNew()
		{
			try
			{
				// Each selection group is copied by reference into a fresh collection, then the
				// old one is nulled so a repeated upgrade does nothing; any exception is logged
				// instead of thrown so the upgrade still completes.
				if ( null != this.selections )
				{
					this.newSelections = new FileProtectionSelectionsCollection();
					this.newSelections.VssSelections = this.selections.VssSelections;
					this.newSelections.SQLSelections = this.selections.SQLSelections;
					this.newSelections.FileExclusionSelections = this.selections.FileExclusionSelections;
					this.newSelections.SystemSelections = this.selections.SystemSelections;
					this.newSelections.ExchangeSelections = this.selections.ExchangeSelections;
					this.newSelections.FileSelections = this.selections.FileSelections;
					this.selections = null;
				}
			}
			catch ( Exception e )
			{
				EventLog.AlternateLog( "EmbeddedFileCopyEngine", "Unable to convert FileCopySelectionsCollection to FileProtectionSelectionsCollection. Old selections are lost.\n" + e.Message );
			}
		}


		public override EngineOperationMode OperationMode
		{
			get
			{
				return EngineOperationMode.Embedded;
			}
		}
		#endregion

		#region IEmbeddedEngine Members

		string IEmbeddedEngine.JobKey
		{
			get { return base.JobKey; }
			set
			{
				base.JobKey = value;
			}
		}

		public SettingContainer[] GetEmbeddedControls()
		{
			// This engine offers no extra setting controls to the host job.
			return new SettingContainer[] { };
		}

		public string ActivityDescription
		{
			get
			{
				return this.activityDescription;
			}
			set
			{
				this.activityDescription = value;
			}
		}

		public bool RequiresExecution
		{
			get
			{
				// An empty destination path means there is nothing to run; a destination without a
				// path property skips this check. For example, with a path set, active selections
				// but no active VSS selections, the result is still false.
				IBackupDestinationWithDestinationPath withPath = this.Destination as IBackupDestinationWithDestinationPath;
				if ( withPath != null && String.IsNullOrEmpty( withPath.DestinationPath ) )
				{
					return false;
				}
				return this.Selections.HasActiveSelections() && this.newSelections.VssSelections.HasActiveSelections;
			}
		}

		public void SetupEngine( ActivityCollection root, IInstructionsForEmbeddedEngine instructions )
		{
			this.LogMethodStart();
			// The step's child activities are hidden in the display by default.
			ActivityCollection functionRoot = root.AddActivityCollection( EmbeddedFileCopyEngine.functionKey, this.ActivityDescription );
			functionRoot.DisplayChildrenByDefault = false;

			// The runtime instance is resolved from the host's instructions first, because the
			// medium is looked up from that instance.
			RuntimeInstance runtimeInstance = this.scheme.GetRuntimeInstance( instructions.RuntimeInstance );
			GenericMedium medium = this.scheme.GetGenericMediumForRuntimeInstance( runtimeInstance );
			this.executor = new EmbeddedExecutor( this, runtimeInstance, medium, instructions.OpenFileSettings, instructions.Key, instructions.JobName, instructions.SequenceNumber, functionRoot );
			this.executor.Initialize();

			this.LogMethodEnd( true );
		}

		public void Skip( ActivityCollection root )
		{
			this.LogMethodStart();
			Activity skippedRoot = root[EmbeddedFileCopyEngine.functionKey];
			// Starting then ending the activity records it as skipped rather than leaving it never
			// started.
			skippedRoot.Start();
			skippedRoot.End( ActivityStatus.Skipped, DateTime.MinValue );
			this.LogMethodEnd( true );
		}

		public BackupReportSection[] Execute( ActivityCollection root, out bool cancelled )
		{
			this.LogMethodStart();
			Activity functionRoot = root[EmbeddedFileCopyEngine.functionKey];
			// Cancellation is never reported from here; the step's final status comes only from
			// the executor's report sections.
			cancelled = false;
			functionRoot.Start();
			this.executor.Run();
			BackupReportSection[] reportSections = this.executor.ReportSections;
			functionRoot.End( BackupEngine.GetActivityStatusForReport( reportSections ), DateTime.MinValue );
			this.LogMethodEnd( cancelled );
			return reportSections;
		}

		public void CleanupEmbedded()
		{
		}

		public FileSelections GetMainJobFileSelections()
		{
			FileSelections fileSelections = new FileSelections();
			// Only an engine that will run adds anything; otherwise the returned selections stay
			// empty, though they are still tested below.
			if ( this.RequiresExecution )
			{
				if ( String.IsNullOrEmpty( this.destination.DestinationPath ) )
				{
					this.LogEvent( EventLevel.Warning, "Destination path for embedded file copy backup is not defined" );
				}
				else
				{
					Path destinationPath = Path.FromString( this.destination.DestinationPath );
					// Without a drive letter the selection is the volume root's logical path; with
					// one, it is that drive's root, the drive string plus a backslash.
					if ( destinationPath.DriveLetter.IsEmpty )
					{
						fileSelections.AddSelection( new FileSelection( new PathInfo( destinationPath.VolumeRoot.LogicalPath, String.Empty ), true, true ) );
					}
					else
					{
						foreach ( char letter in destinationPath.DriveLetter )
						{
							fileSelections.AddSelection( new FileSelection( new PathInfo( new WelmeVio.IO.DriveLetter( letter ).Drive + "\\", String.Empty ), true, true ) );
						}
					}
				}
			}
			BackupCondition[] backupConditions;
			// The backup conditions this test produces are discarded.
			fileSelections.TestRuntimeSelections( out backupConditions, false );
			return fileSelections;
		}
		#endregion
	}
}
