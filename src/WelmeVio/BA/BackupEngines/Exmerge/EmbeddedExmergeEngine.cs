namespace WelmeVio.BA.BackupEngines.Exmerge
{
	using System;
	using System.Linq;
	using WelmeVio.BA.Help;
	using WelmeVio.BA.IO.DirectoryPicker;
	using WelmeVio.Activities;
	using WelmeVio.Globalization;
	using WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange;
	using WelmeVio.BA.BackupEngines.Exmerge.Controls;
	using WelmeVio.BA.BackupJobs;
	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.BA.BackupSelections;
	using WelmeVio.BA.BackupReporting;
	using WelmeVio.BA.BackupSelections.MailboxRestore;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.Executor;
	using WelmeVio.Settings;
	using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
	using EmbeddedExecutor = WelmeVio.BA.Executor.EmbeddedExecutor;

	/// <summary>
	/// Embedded Exmerge engine
	/// This engine exports the selected Exchange mailboxes as a step of a backup job.
	/// </summary>
	[Serializable]
	[IgnoreLocalizedSettings]
	[ClassSetting(ClassSectionType.SameSection)]
	[SettingContext("Activity description, displayed as a step in the Monitor when a mailbox backup is performed as part of an ntbackup job", "")] 
	public class EmbeddedExmergeEngine : ExmergeEngine, IEmbeddedEngine
	{
		/// <summary>
		/// Activity description
		/// </summary>
		[LocalizedSetting]
		public static string lsActivityDescription = "Export Exchange mailboxes";

		#region Fields
		#region Settings Related

		#region NonSettings
		/// <summary>
		/// The EmbeddedExecutor for this engine
		/// </summary>
		[NonSetting]
		private EmbeddedExecutor executor;

		/// <summary>
		/// The key of the activity created for this engine
		/// </summary>
		private const string functionKey = "StepExecuteExmergeEmbedded";
		#endregion

		#region Settings
		/// <summary>
		/// The ExchangeMailboxDirectory destination
		/// </summary>
		[Setting]
		protected ExchangeMailboxDirectory destination;

		/// <summary>
		/// The exmerge engine mailbox selections collection 
		/// </summary>
		[Setting]
		protected ExmergeEngineSelectionsCollection selections;

		/// <summary>
		/// The scheme. Fixed at EmbeddedExmerge
		/// </summary>
		[Setting]
		protected WelmeVio.BA.BackupSchemes.Fixed.Exmerge.EmbeddedExmerge scheme;
		#endregion

		#endregion
		#endregion

		#region Properties

		#region Implementation of IEmbeddedEngine

		/// <summary>
		/// Gets the Embedded Destination for this engine
		/// </summary>
		public BackupDestination Destination
		{
			get
			{ 
				return this.destination;
			}
		}

			
		/// <summary>
		/// Gets the Embedded Selections for this engine
		/// </summary>
		public SelectionsCollection Selections
		{
			get 
			{ 
				return selections;
			}
		}
			
		/// <summary>
		/// Gets the Embedded Scheme for this engine
		/// </summary>
		public EmbeddedScheme Scheme
		{
			get 
			{ 
				return scheme;
			}
		}

		/// <summary>
		/// The activity description. If not specified it defaults to 'Export Exchange mailboxes'
		/// </summary>
		private string activityDescription = lsActivityDescription;
		#endregion
		#endregion

		#region Constructors

		#region Public

		#region default

		/// <summary>
		/// Create a EmbeddedExmergeEngine object
		/// </summary>
		public EmbeddedExmergeEngine()
			:
			base()
		{
			this.selections = new ExmergeEngineSelectionsCollection();
			this.scheme = new WelmeVio.BA.BackupSchemes.Fixed.Exmerge.EmbeddedExmerge();
			this.destination = new ExchangeMailboxDirectory(this.EngineCapabilities);
			// Keeps scheme.GroupingMethod in step with the destination; the handler is attached
			// again in OnDeserialization.
			this.destination.GroupingMethodUpdated += new ExchangeMailboxDirectory.GroupingMethodUpdatedHandler(destination_GroupingMethodUpdated);
		}

		/// <summary>
		/// update the scheme to reflect the updated grouping method
		/// </summary>
		/// <param name="newMethod">NEW GroupingMethod</param>
		private void destination_GroupingMethodUpdated(GroupingMethod newMethod)
		{
			this.scheme.GroupingMethod = newMethod;
		}
		#endregion

		#endregion

		#region Protected
		/// <summary> 
		/// Constructor for serializing 
		/// </summary> 
		/// <param name="info">A SerializationInfo object containing the serialised data</param> 
		/// <param name="context">A StreamingContext object</param> 
		public EmbeddedExmergeEngine(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region Static
		/// <summary>
		/// Loads the localized settings for this type
		/// </summary>
		static EmbeddedExmergeEngine()
		{
			LocalizedSettings.Load(typeof(EmbeddedExmergeEngine));
		}
		#endregion

		#endregion

		#region Overrides
		/// <summary>
		/// Re-attaches the grouping method handler after deserialization
		/// </summary>
		public override void OnDeserialization(Object sender)
		{
			// The serialization constructor attaches nothing, so without this a reloaded engine
			// would stop copying grouping method changes from the destination into the scheme.
			destination.GroupingMethodUpdated += new ExchangeMailboxDirectory.GroupingMethodUpdatedHandler(destination_GroupingMethodUpdated);
			base.OnDeserialization(sender);
		}
		/// <summary>
		/// The Mode that this engine supports. Fixed at Embedded
		/// </summary>
		public override EngineOperationMode OperationMode
		{
			get
			{
				return EngineOperationMode.Embedded;
			}
		}
		#endregion

		#region Implementation of IEmbeddedEngine
		#region Embedded Control

		#region GetEmbeddedControls
		/// <summary>
		/// Retrieves an array of SETTING CONTAINERS that are to be exposed as part of the main job definition
		/// </summary>
		/// <remarks>
		/// Children of the destination object must be listed here, or they will not be correctly updated when job settings are saved.
		/// </remarks>
		/// <returns>The Exmergen controls SETTINGCONTAINER</returns>
		public WelmeVio.Windows.Forms.Components.SettingContainer[] GetEmbeddedControls()
		{
			// The control edits this engine's own ExchangeMailboxSelections, so changes made in it
			// are held by the engine.
			var serverSelectionsControl = new ExchangeServerSelectionControl(this, this.selections.ExchangeMailboxSelections, this.WrapperImplementation);
			return new WelmeVio.Windows.Forms.Components.SettingContainer[]
			{
				GetEmbeddedControlsContainer(serverSelectionsControl),
			};
		}

		/// <summary>
		/// Retrieves the SETTING CONTAINERS using the given server selections
		/// </summary>
		/// <param name="serverSelections">The Exchange server selections</param>
		/// <returns>The Exmerge controls SETTINGCONTAINER</returns>
		public WelmeVio.Windows.Forms.Components.SettingContainer[] GetEmbeddedControls(ExchangeServerSelections serverSelections)
		{
			// Same as the parameterless overload, but the control also receives the given server
			// selections.
			var serverSelectionsControl = new ExchangeServerSelectionControl(serverSelections, this, this.selections.ExchangeMailboxSelections, this.WrapperImplementation);
			return new WelmeVio.Windows.Forms.Components.SettingContainer[]
			{
				GetEmbeddedControlsContainer(serverSelectionsControl),
			};
		}

		/// <summary>
		/// Gets the Embedded Controls Container
		/// </summary>
		/// <param name="selectionsControl">The Account selections control</param>
		/// <returns>The Controls Container</returns>
		private EmbeddedControlsContainer GetEmbeddedControlsContainer(ExchangeServerSelectionControl selectionsControl)
		{
			// The destination container is built from this engine's destination, so its children
			// are saved with the job settings.
			return new EmbeddedControlsContainer(
				selectionsControl,
				GetExpandableDestinationContainer(destination, null),
				new ExportStatusControl(this));
		}
		#endregion

		#endregion

		#region RequiresExecution
		/// <summary>
		/// True if there are attempts to perform exmerges
		/// Set to false if the engine is to be excluded from the current execution, true otherwise.
		/// </summary>
		public bool RequiresExecution
		{
			get 
			{ 
				// Both the collection and its Exchange mailbox selections must be active; either
				// one inactive excludes the engine from the run.
				return this.selections.HasActiveSelections() && this.selections.ExchangeMailboxSelections.IsActive;
			}
		}
		#endregion

		#region SetupEngine
		/// <summary>
		/// Called by the job engine to ask the engine to create its inital
		/// activity markers, to return the activities it uses and to
		/// setup the executor. 
		/// </summary>
		/// <param name="root">The root activities object.</param>
		/// <param name="instructions">Several properties required by the Engine to create the Embedded Executor</param>
		public void SetupEngine(ActivityCollection root, IInstructionsForEmbeddedEngine instructions)
		{
			this.LogMethodStart();

			// The activity is created under functionKey and given the current ActivityDescription;
			// later changes to the description do not rename it.
			var activity = root.AddActivityCollection(functionKey, this.ActivityDescription);
			activity.DisplayChildrenByDefault = false;

			this.executor = EmbeddedExecutor.SetupEmbedded(
				this,
				instructions.RuntimeInstance,
				this.scheme,
				instructions.Key,
				instructions.JobName,
				instructions.SequenceNumber,
				activity);

			// no callback method needed

			this.LogMethodEnd(true);
		}
		#endregion

		#region Skip
		/// <summary>
		/// Called when the engine is skipped; marks its activity as completed
		/// </summary>
		/// <param name="root">The Root activities</param>
		public void Skip(ActivityCollection root)
		{
			this.LogMethodStart();
			// Relies on SetupEngine having added the activity under functionKey.
			var activity = root[functionKey];
			// Starting and then ending the activity as Successful shows a skipped step as
			// completed.
			activity.Start();
			activity.End(ActivityStatus.Success);
			this.LogMethodEnd(true);
		}
		#endregion

		#region Execute
		/// <summary>
		/// Executes the exmerge engine
		/// </summary>
		/// <param name="root">The activities root that the exmerge activity will be added to</param>
		/// <param name="cancelled">True if The export operation was cancelled at any point</param>
		/// <returns>The Reporting Section containing the required information for the main job report</returns>
		public BackupReportSection[] Execute(ActivityCollection root, out bool cancelled)
		{
			this.LogMethodStart();
			// The activity is looked up by the key SetupEngine added it under, so both methods
			// must use functionKey.
			var activity = root[functionKey];
			// Only MailboxExportSection reports can set cancelled; a Cancelled status on any other
			// section type leaves it false.
			cancelled = false;
			activity.Start();
			// executor is assigned only in SetupEngine, so SetupEngine must run before Execute.
			executor.Run();
			var reports = executor.ReportSections;
			foreach (var report in reports)
			{
				if (report is MailboxExportSection)
				{
					if (report.Status == BackupReportStatus.Cancelled)
					{
						cancelled = true;
					}
				}
			}

			// The activity's final status comes from all report sections, not only the mailbox
			// export ones.
			activity.End(GetActivityStatusForReport(reports));
			// Logs the cancelled flag as the method result, where the other methods log true.
			this.LogMethodEnd(cancelled);
			return reports;
		}
		#endregion

		#region CleanupEmbedded
		/// <summary>
		/// Called After the job has been executed
		/// </summary>
		public void CleanupEmbedded()
		{
		}
		#endregion

		#region GetMainJobFileSelections
		/// <summary>
		/// Retrieves the SELECTIONS that the main BackupJob should use for its selections
		/// </summary>
		/// <returns>The Main job File selections</returns>
		public FileSelections GetMainJobFileSelections()
		{
			FileSelections fileSelections = new FileSelections();
			// The export folder is added to the main job's file selections only when the export
			// step will run; otherwise the returned selections are empty.
			if (this.RequiresExecution)
			{
				// The export folder is given as a PathInfo with an empty second argument; the two
				// true flags are passed to FileSelection as they stand.
				fileSelections.AddSelection(new FileSelection(new WelmeVio.BA.IO.DirectoryPicker.DPTreeView.PathInfo(this.destination.DestinationPath, string.Empty), true, true));
			}

			BackupCondition[] conditions;
			// The conditions found by the test are discarded; only the selections are returned.
			fileSelections.TestRuntimeSelections(out conditions, false);
			return fileSelections;
		}
		#endregion

		#region ActivityDescription
		/// <summary>
		/// Gets or sets the activity description
		/// </summary>
		public string ActivityDescription
		{
			get
			{
				return activityDescription;
			}
			set
			{
				activityDescription = value;
			}
		}
		#endregion

		#region JobKey
		/// <summary>
		/// Sets the key of the job this engine belongs to
		/// </summary>
		string IEmbeddedEngine.JobKey
		{
			get { return base.JobKey; }
			set
			{
				// The interface exposes only a setter; the value is stored through the base class
				// JobKey.
				base.JobKey = value;
			}
		}
		#endregion
		#endregion
	}
}
