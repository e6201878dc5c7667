using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using System.Web;
using System.Reflection;
using System.Security;
using System.ServiceProcess;
using System.Runtime.CompilerServices;

using System.Runtime.Serialization;

using IDesign.Helpers;
using WelmeVio.Collections;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.SupportedApplications.SBS2003;
using WelmeVio.SupportedApplications.SBS2008;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.UserId;
using WelmeVio.VSSInterop;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Helpers;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;

namespace WelmeVio.BA.BackupJobs
{
	[
	  Serializable
	, ClassSetting(ClassSectionType.Meta, StoreType.StoreManual_HKEY_LOCAL_MACHINE_Software, "jobs")
	, SettingContext("Variables for basic Job settings, like the computer the job was run on and the job name and description", "JS_scripts_var.jpg")
	]
	public class BackupJob : SettingsBase, IExecutionDictionaryProvider
	{
		#region lstrings

		[StaticSetting()]
		public static string nComputerName = "COMPUTER_NAME";

		[StaticSetting()]
		public static string nJobName = "JOB_NAME";

		[StaticSetting()]
		public static string nJobDescription = "JOB_DESC";

		[
		  LocalizedSetting()
		]
		internal static string dComputerName = "Computer Name (in short NETBIOS format, without the domain name)";

		[
		  LocalizedSetting()
		]
		internal static string dJobName = "Job Name";

		[
		  LocalizedSetting()
		]
		internal static string dJobDescription = "Job Description";

		[
		  LocalizedSetting()
		]
		internal static string sJobName	= "My Job Name";

		[
		  LocalizedSetting()
		]
		internal static string sJobDescription = "My Job Description";

		[
		  LocalizedSetting()
		, LocalizedSettingVerification(LocalizedSettingVerificationType.AllowBlank)
		]
		private static string lsSendingReportForJobFormat = "Sending report for job '{0}'";

		[
		  LocalizedSetting()
		, LocalizedSettingVerification(LocalizedSettingVerificationType.AllowBlank)
		]
		private static string lsNotSendingReportForJobFormat = "Not sending report for job '{0}' as there are no recipients";

		[
		  LocalizedSetting()
		, LocalizedSettingVerification(LocalizedSettingVerificationType.AllowBlank)
		]
		private static string lsBackupItems = "See report for '{0}' job in PrineRex";
		#endregion
		[NonSetting()]
		private bool isExecutionDictionaryInstance;

		[field: NonSerialized]
		public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;

		[NonSerialized()]
		private BackupJobRuntimeState runtimeState;
		
#region Defined Settings Keys
		#region Key: Scripts
		[NonSetting()]
		public static string UNASSIGNED_JOB_KEY = "unassigned";

		[NonSetting()]
		public static readonly int NextRunFutureDaysSearch = 100;

		// do not add [Setting()] on this Key
		[KeySetting()]
		private string key;

		public string Key
		{
			get { return this.key; }
			set
			{
				this.key = value;
				if (this.backupEngine != null)
				{
					this.backupEngine.JobKey = value;
				}
				// Clearing the runtime state makes it rebuild under the new key on the next
				// access.
				this.runtimeState = null;
			}
		}
		#endregion
		#region Key: Name
		[Setting()]
		public string Name;
		#endregion
		#region Key: SpaceDotValidationDisabled
		[Setting()]
		private bool spaceDotValidationDisabled;
		#endregion
		#region Key: Description
		[Setting()]
		public string Description;
		#endregion
		#region Key: Selections
		[Setting()]
		private SelectionsCollection selections;
		#endregion
		#region Key: Destination
		[Setting()]
		public BackupDestination Destination;
		#endregion
		#region Key: ScriptPreBackup
		[Setting()]
		public ScriptPreBackup ScriptPreBackup;
		#endregion
		#region Key: ScriptPostBackup
		[Setting()]
		public ScriptPostBackup ScriptPostBackup;
		#endregion
		#region Key: Notifications
		[Setting()]
		public NotificationCollection Notifications;
		#endregion
		#region Key: BackupEngine
		[Setting()]
		private BackupEngine backupEngine;
		#endregion
		#region Key: OpenFileOptions
		[Setting()]
		public OpenFileSettings OpenFileOptions;
		#endregion
		#region Key: LateExecutionsMustRun
		[Setting()]
		public bool LateExecutionsMustRun;
		#endregion
		#region Key: MaxLateTime
		[Setting()]
		public TimeSpan MaxLateTime = new TimeSpan(0, 1, 0);
		#endregion
		#region Key: IsNTBackupExecuteHidden
		[Setting()]
		public bool IsNtBackupExecuteHidden = true;
		#endregion
		#region Key: Suspended
		[Setting()]
		public bool Suspended;
		#endregion
		#region Key: HyperVGuestLogon
		[
		ObsoleteSetting()
		]
		private LogonUPD hyperVGuestLogon;
		#endregion
		#region Key: HyperVExchangeDirectoryServers
		[
		ObsoleteSetting()
		]
		private string[] hyperVExchangeDirectoryServers;
		#endregion


		#region Key: NextRunDateTime
		// this was made into a setting to make it easier
		// to identify in a setup dump when the next
		// backup for a job was going to run
		[Setting()]
		private DateTime nextRunDateTime = DateTime.MinValue.ToLocalTime();
		#endregion

		//For "Image of selected applications"
		#region Key: AutoBackupVolumesForSelectedApplications
		[Setting()]
		private bool autoBackupVolumesForSelectedApplications = true;
		#endregion

		#region Key: UserSaveDate
		// when the job was last saved on a user's request (UTC), so the consoles can tell
		// that it changed
		[Setting()]
		private DateTime userSaveDate = DateTime.MinValue;
		#endregion
		
		#endregion

		public bool EnableParallelExecution
		{
			get { return BackupEngine.EnableParallelExecution; }
			set { BackupEngine.EnableParallelExecution = value; }
		}

		public bool AutoBackupVolumesForSelectedApplications
		{ 
            get { return autoBackupVolumesForSelectedApplications; } 
            set { autoBackupVolumesForSelectedApplications = value; }
        } 
		
		public bool IsRelevant_AutoBackupVolumesForSelectedApplications
		{ 
            get { return OnlyVolumeBasedSelectionsAllowed; } 
        } 
		
        public bool OnlyVolumeBasedSelectionsAllowed
		{ 
            get { return BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.Image_Volume) &&
                    (Destination == null || (Destination is IBackupDestinationForImaging &&
                        //Destination doesn't support file and folder selections
                        (!BackupEngine.EngineCapabilities.SupportsSelection(SelectionTypeEnum.Files_Local) || ((IBackupDestinationForImaging)Destination).SupportsFilesAndFoldersSelections == false)
                    )); 
            } 
        } 

        public override int CurrentSettingsVersion { get { return 10; } }

        /// <summary>
        /// Each block runs only for jobs saved below that version, so all the steps apply in order
        /// to a job at version 0. New steps must check settingsVersion below the new
        /// CurrentSettingsVersion.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
		{
			// NB: must always call the base method to correctly indicate
			//     the instance being setting up is of the correct version.
			base.HandleSettingsUpgrade();

			// Can migrate very simply by copying all the file selections into volume selections
			// in a NAS imaging job, on Windows 8
			// Selections is FileAndVolumeSelectionsCollection
			if ((settingsVersion < 1) && (this.Destination is BackupDestinations.Fixed.NASForImaging) && (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows8))
			{
				IFileAndVolumeSelectionsCollection fileAndVolumeSelectionsCollection = this.Selections as IFileAndVolumeSelectionsCollection;
				if (fileAndVolumeSelectionsCollection != null)
				{
					fileAndVolumeSelectionsCollection.SynchFileSelectionsToVolumeSelections();
				}
			}

			if (settingsVersion < 2 && this.Selections is ISystemSelectionsCollection)
			{
				((ISystemSelectionsCollection)Selections).SystemSelections.ValueWasEverSelectedAutomatically =
					true;
			}

			// At or after this point, Selections may already be replaced by a
			// FileProtectionSelectionsCollection that holds the same sub-selections.
			if (settingsVersion < 5 &&
				Selections != null &&
				Selections is IFileSelectionsCollection &&
				Selections is IExchangeSelectionsCollection &&
				Selections is ISystemSelectionsCollection &&
				Selections is IFileExclusionsSelectionsCollection &&
				Selections is ISQLSelectionsCollection &&
				Selections is IVssSelectionsCollection)
			{
				// The old sub-selections are moved across by reference into the new collection
				// type. They are not copied.
				FileProtectionSelectionsCollection overriddenSelections = new BackupSelections.FileProtectionSelectionsCollection();

				overriddenSelections.VssSelections = ((IVssSelectionsCollection)this.Selections).VssSelections;
				overriddenSelections.SQLSelections = ((ISQLSelectionsCollection)this.Selections).SQLSelections;
				overriddenSelections.FileExclusionSelections = ((IFileExclusionsSelectionsCollection)this.Selections).FileExclusionSelections;
				overriddenSelections.SystemSelections = ((ISystemSelectionsCollection)this.Selections).SystemSelections;
				overriddenSelections.ExchangeSelections = ((IExchangeSelectionsCollection)this.Selections).ExchangeSelections;
				overriddenSelections.FileSelections = ((IFileSelectionsCollection)this.Selections).FileSelections;

				selections = overriddenSelections;
			}

			if (settingsVersion < 7)
			{
				if (Destination is PortableDestination)
				{
					PortableDestination portableDestination = Destination as PortableDestination;
					if (portableDestination != null)
					{
						portableDestination.MediaCheckOptions.UnrecognizedMediaAction = MediaCheckAction.DoNotBackup;
					}
				}
			}

			// BackupEngine is checked for null here, as in the version 9 step below.
			if (settingsVersion < 8 && this.BackupEngine != null && (this.BackupEngine.BackupEngineType == BackupEngineType.CloudCityEngine) && this.Selections is ISystemSelectionsCollection)
			{
				((ISystemSelectionsCollection)Selections).SystemSelections.ValueWasEverSelectedAutomatically =
					true;
			}

			if(settingsVersion < 9 && BackupEngine != null && Destination != null)
			{
				BackupEngine.InitializeReliabilityDefaults(Destination);
			}

			// Jobs saved before version 10 keep the older behaviour with space and dot validation
			// switched off. New jobs keep the field's default value.
			if(settingsVersion < 10)
			{
				spaceDotValidationDisabled = true;
			}

			return true;
		}

		public bool SpaceDotValidationDisabled { get { return spaceDotValidationDisabled; } }

		public BackupEngine BackupEngine
		{
			get { return this.backupEngine; }
			// A null value throws when JobKey is set, and CreateSelections is called here only to
			// compare types.
			set
			{
				this.backupEngine = value;
				this.backupEngine.JobKey = this.key; 

				// in case a selections collection already exists, but it is of
				// wrong type, reset the selections collection.
				// This can happen when upgrading from BA5 to BA6 and also allows
				// us to do hybride backup engines
				if (this.selections != null && 
					this.selections.GetType() != backupEngine.CreateSelections().GetType())
				{
					selections = null;
				}
			}
		}

		public SelectionsCollection Selections
		{ 
            // When there is no engine, a new empty collection is returned and not cached, so any
            // changes made to it are lost.
            get { if (this.selections == null) {
                    if (this.BackupEngine == null) {
                        return new SelectionsCollection(); 
                    } else {
                        selections = BackupEngine.CreateSelections();
                    }
                }
                return this.selections; 
            } 
        }

		public bool IsExecuteHidden
		{ 
            get { return BackupEngine.IsExecuteHidden; } 
        }

		public BackupJobRuntimeState RuntimeState
		{
			get
			{
				// The state is null while the key is null, which happens partway through
				// construction.
				if(runtimeState == null && Key != null)
				{
					runtimeState = new BackupJobRuntimeState(this);
				}

				return runtimeState;
			}
		}

		public DateTime NextRunDateTime { get { return nextRunDateTime; } }

		public DateTime UserSaveDate
		{
			get { return userSaveDate; }
			set { userSaveDate = value; }
		}
		#region Constructors
		static BackupJob()
		{
			StaticSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
		}

		// must be public to be more easily deserialized as array element
		// in an array owned by another class, when there is no need for
		// extra parameters
		public BackupJob() : this(null)
		{
		}

		// this one is for new backup jobs
		public BackupJob(string key)
		{
			this.Key = key;

			// Simplified code to only rely on Load default settings
			// for default values.
			if (!LoadSettings())
			{
				LoadDefaultSettings();
			}

			Init();
		}

		public BackupJob(string key, Hashtable preloadedSectionData)
		{
			// Settings come from the preloaded section data rather than a fresh store read.
			this.Key = key;

			// Doing the following line is more optimized for finding out
			// the key when the RuntimeState is materialized.
			SettingsBase.LoadSettings(this, FieldSetType.Settings, null, true, preloadedSectionData);

			Init();
		}

		public static BackupJob CreateExecutionDictionaryInstance()
		{
			return new BackupJob(true);
		}

		/// <summary>
		/// The flag makes GetReplaceableVariables return the placeholder job name instead of Name.
		/// </summary>
		private BackupJob(bool dummy)
		: this(null)
		{
			isExecutionDictionaryInstance = true;
		}

		private void Init()
		{
			if (this.Notifications == null)
			{
				this.Notifications = new NotificationCollection();
			}
			
			//if it isn't a brand new job
			if (!string.IsNullOrEmpty(Key) && Key != UNASSIGNED_JOB_KEY)
			{

				if (this.ScriptPreBackup == null)
				{
					this.ScriptPreBackup = new ScriptPreBackup(this.Key);
				}

				if (this.ScriptPostBackup == null)
				{
					this.ScriptPostBackup = new ScriptPostBackup(this.Key);
				}
			}

			// The field is written directly here to avoid the Key setter, which would reset the
			// runtime state.
			if (key == null)
			{
				key = UNASSIGNED_JOB_KEY;
			}

			// trigger possible Setting Upgrade to occur immediately
			// upon setting up - the only thing that can trigger HandleSettingsUpgrade
			// which is where you can access all values loaded and then compare/fix/override
			// any settings requiring attention to a newer version.
			this.CheckSettingsUpgrade();

			if (BackupEngine != null)
			{
				BackupEngine.JobKey = this.key;
			}
		}



		#endregion
		#region Implementation

		///<summary>
		/// Check child-settings (those defined directly on this settings class,
		/// when they are settings classes just like this one, for inherited classes,
		/// settings upgrade.
		///</summary>
		///<returns>
		/// True, if any of the child-settings are found out of date and should
		/// be immediately saved after the upgrade has been finished/done.
		///</returns>
		protected override bool HandleChildSettingsUpgrades()
		{
			// Both children are always checked, so every child upgrade runs even when an earlier
			// one already asked for a save.
			bool retValue = false;
			
			if (backupEngine != null &&
				backupEngine.CheckSettingsUpgrade()
			)
			{
				retValue = true;
			}

			if (Destination != null &&
				Destination.CheckSettingsUpgrade()
			)
			{
				retValue = true;
			}

			return retValue;
		}

		protected override bool SaveOnSettingsUpgrade
		{
			get { return true; }	// if default values was set, it will not be saved until here!
		}

		protected void UpdateNextRunDateTime()
		{
			if (this.JobNotSetup || this.Suspended)
			{
				// DateTime.MinValue in local time is the stored value for "no next run", and it is
				// also the field's initial value.
				nextRunDateTime = DateTime.MinValue.ToLocalTime();
			}
			else
			{
				// NextRunFutureDaysSearch limits the search to 100 days, so a schedule whose next
				// run is further off than that is stored as whatever the scheme returns when
				// nothing is found.
				nextRunDateTime = this.GetNextBackupTime(NextRunFutureDaysSearch);
			}
		}
		#endregion

		public void SaveSettings()
		{
			// The next run time is a persisted setting, so it has to be recomputed before the base
			// save writes the values out.
			UpdateNextRunDateTime();
			base.SaveSettings();
		}

		public void ResetSettings()
		{
			this.LoadSettings();
		}

		///<summary>
		/// Fire the notifications
		///</summary>
		public void SendReportNotifications(BackupJobExecution execution)
		{
			try
			{
				// When no notifications are configured, only the log line is written.
				// Notifications that are not report notifications are skipped without a message.
				if (this.Notifications.MyNotifications.Length > 0)
				{
					EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format(lsSendingReportForJobFormat, this.Name));
					foreach (NotificationSettings notification in this.Notifications.MyNotifications)
					{
						if (notification is ReportNotificationSettings)
						{
							((ReportNotificationSettings)notification).Send(execution);
						}
					}
				}
				else
				{
					EventLog.LogEvent(EventLevel.Info, "Job Server", string.Format(lsNotSendingReportForJobFormat, this.Name));
				}
			}
			catch (Exception exception)
			{
				// Errors are logged and not rethrown, so a sending failure never aborts the rest
				// of SendReport.
				EventLog.LogError(ErrorLevel.Error, "SendReport", "SR01", "Failed sending report notifications", exception);
			}
		}

		/// <summary>
		/// Logs the fact that a job has been completed
		/// </summary>
		/// <param name="backupFailed">True if the job failed; </param>
		/// <param name="execution">The execution of the completed job</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void SBSLogJobCompletedEvent(bool backupFailed, BackupJobExecution execution)
		{
			SBS08ConsoleIntegration sbsIntegration = new SBS08ConsoleIntegration();
			
			//if the appropriate SBS details exist, and the preferences are set to log these events
			if (sbsIntegration.Enabled)
			{
				BackupReport backupReport = execution.BackupReport;

				//initialize parameters
				DateTime backupStart = backupReport.StartDateTime;
				DateTime backupEnd = backupReport.EndDateTime;
				//if the backup failed, 1, else 0
				uint backupResult = backupFailed ? (uint) 1 : (uint) 0;
				BackupDestination destination = execution.BackupDestination;
				string destinationDescription = destination.UI_DescriptionShort;
				string eventDescription = string.Format(lsBackupItems, backupReport.JobName);
				ulong bytesBackedUp = backupReport.Bytes;

				//if the backup succeeded, log a success event (as well as a completion event)
				if (!backupFailed)
				{
					byte eventTemplateVersion = sbsIntegration.FigureOutTemplateVersionForEvent(WelmeVio.SupportedApplications.SBS2008.WindowsBackupEventsLogger.eventidBACKUP_SUCCESS_EVENT);
					sbsIntegration.LogBackupSucceededEvent(eventTemplateVersion, backupStart, backupEnd, backupResult, destinationDescription, eventDescription, bytesBackedUp);
				}

				byte eventTemplateVersionComplete = sbsIntegration.FigureOutTemplateVersionForEvent(WelmeVio.SupportedApplications.SBS2008.WindowsBackupEventsLogger.eventidBACKUP_STOPPED_EVENT);
				sbsIntegration.LogBackupCompletedEvent(eventTemplateVersionComplete, backupStart, backupEnd, backupResult, destinationDescription, eventDescription, bytesBackedUp);
			}
		}

		public void SendReport(BackupJobExecution execution)
		{
			// The report can be missing when a run never started, and in that case no channel is
			// notified.
			if ( execution.BackupReport == null )
				return; // can happen if a costraint was not fullfilled before the job started

			// Support mode stops every channel, including SBS, the event log and remote
			// monitoring.
			if (WelmeVio.Preferences.BasicPreferences.SupportMode)
				return;		// be silent if in support mode

			SendReportNotifications(execution);

			// Cancelled and Unknown are reported as failures along with Errors. Warnings are
			// counted as success for SBS and only appear as warnings in the Windows event log.
			bool isError = 
				execution.BackupReport.Status == BackupReportStatus.Errors ||
				execution.BackupReport.Status == BackupReportStatus.Cancelled ||
				execution.BackupReport.Status == BackupReportStatus.Unknown;
		
			#region report to sbs2003 or sbs2008 about success or failure of the backup
			// Each channel has its own try block, so a failure in one does not stop the others
			// from being sent.
			try 
			{ 
				if (SBS2003.IsSBS2003)
				{
					SBSBackup sbsbackup = new SBSBackup();
					sbsbackup.Install();

					if (isError) 
					{
						sbsbackup.ReportFailure(execution.BackupReport.ToSmallSummary(), false);
					} 
					else 
					{
						sbsbackup.ReportSuccess(execution.BackupReport.ToSmallSummary(), false);
					}
				}

				// The SBS 2008 and 2011 console events are written only when the engine has opted
				// in through LogSBS08BackupEvents.
				if (BackupEngine.LogSBS08BackupEvents && (SBS08ConsoleIntegration.IsSBS2008 || SBS08ConsoleIntegration.IsSBS2011))
				{
					SBSLogJobCompletedEvent(isError, execution);

				}
			} 
			catch (Exception exception) 
			{ 
				EventLog.LogError(ErrorLevel.Error, "SendReport", "SR02", "Failed writing sbs report", exception); 
			}
			#endregion

			#region report to win event
			try
			{
				WelmeVio.BA.Notifications.WinEventLog winEventReporter = new WelmeVio.BA.Notifications.WinEventLog();

				string eventText = execution.BackupReport.ToSmallSummary();
				eventText += Environment.NewLine + execution.FormatKey();

				//If erorrs
				if (isError)
				{
					winEventReporter.ReportFailure(eventText);
				}
					//if warnings
				else if (execution.BackupReport.Status == BackupReportStatus.MajorWarnings ||
				         execution.BackupReport.Status == BackupReportStatus.MinorWarnings)
				{
					winEventReporter.ReportWarning(eventText);
				}
					//finally, success
				else
				{
					winEventReporter.ReportSuccess(eventText);
				}
			}
			catch (Exception exception)
			{
				EventLog.LogError(ErrorLevel.Error, "SendReport", "SR03", "Failed writing event report", exception);
			}
			#endregion
			#region report to MOP
			if (Software.Software.Instance.IsKamino || MSPHelper.GetIsMBC())
			{
				try
				{
					MopManager.RemotableInstance.JobComplete(this, execution);
				}
				catch (Exception exception)
				{
					EventLog.LogError(ErrorLevel.Error, "SendReport", "SR04", "Failed submitting report to MOP", exception);
				}
			}
			#endregion

			try
			{
				if (Notifications.IsCentralizedMonitoringEnabled)
				{
					CMServices cmServices	= new CMServices();
					// The report is handed off asynchronously, so the catch below covers only
					// starting the call and not its result.
					cmServices.JobCompleteAsync(this, execution);
				}
			}
			catch(Exception exception)
			{
				EventLog.LogError(ErrorLevel.Error, "SendReport", "SR04", "Failed submitting report to  CMC", exception);
			}

		}

		/// <summary>
		/// A job is completelly setup when it has a Destination with a schedule and backup engine. 
		/// </summary>
		public bool JobNotSetup
		{
			get { return Destination == null || Destination.BackupScheme == null; }
		}

		/// <summary>
		/// A HiddenEngineJob has an engine but no destination.
		/// </summary>
		public bool IsHiddenEngineJob
		{
			get { return BackupEngine != null && BackupEngine.IsHiddenEngine; }
		}

		public bool IsEditHidden
		{
			get { return IsHiddenEngineJob || JobNotSetup; }
		}

		/// <summary>
		/// Return the Parallel Execution Option as defined for the engine.
		/// </summary>
		public ParallelExecutionOption SelfParallelExecutionOption
		{
			get { return this.BackupEngine.JobParallelExecutionOption; }
		}

		/// <summary>
		/// Return true if this job is using the deprecated Exchange Mailbox Engine.
		/// </summary>
		public bool IsExchangeMailboxDeprecated
		{
			get
			{
				if (this.BackupEngine.BackupEngineType == BackupEngineType.ExmergeEngine)
				{
					return true;
				}

				if (this.BackupEngine.EmbeddedEngines.Count() > 0)
				{
					foreach (IEmbeddedEngine embedEngine in this.BackupEngine.EmbeddedEngines)
					{
						// The type is matched by name, so renaming EmbeddedExmergeEngine silently
						// turns this check off.
						if (embedEngine.GetType().Name == "EmbeddedExmergeEngine")
						{
							try
							{
								// Only the first matching embedded engine is checked. A null
								// reference inside its selections counts as "not deprecated".
								return embedEngine.Selections.HasActiveSelections();
							}
							catch(NullReferenceException)
							{
								return false;
							}
						}
					}
				}

				return false;
			}
		}

		#region Public Methods

		public DateTime GetNextBackupTimeFrom(DateTime fromThisPoint)
		{
			// The search window is 366 days, so a schedule that first fires in more than a year
			// comes back as whatever the scheme returns when nothing is found.
			return Destination.BackupScheme.GetNextRunDateTime(fromThisPoint, 366);
		}

		public DateTime GetNextBackupTimeToNowFrom(DateTime earliestNext)
		{
			return Destination.BackupScheme.GetNextBackupTimeToNowFrom(earliestNext, Suspended);
		}

		public bool Overdue(DateTime lastRunStartDateTime)
		{
			// A run counts as overdue only when the next scheduled time, found from one day and
			// five seconds after the last start, has already passed. For example, a start at 10:00
			// on day 1 searches from 10:00:05 on day 2. DateTime.MinValue means no run was found,
			// and that is never overdue.
			DateTime nextDateTime = GetNextBackupTimeFrom(lastRunStartDateTime.AddDays(1).AddSeconds(5));
			
			return 
				nextDateTime != DateTime.MinValue && 
				AbsoluteDateTimeComparer.Instance.Compare(DateTimeEx.Now, nextDateTime) > 0;
		}

		public DateTime GetNextBackupTime(int numDaysInFuture)
		{
			BackupDestination destination = Destination;
			BA.BackupSchemes.BackupScheme backupScheme = destination != null ? destination.BackupScheme : null;
			bool isSuspended = Suspended;
			// The suspended flag is read here but not passed on, so this overload does not take
			// Suspended into account.
			return backupScheme != null ? backupScheme.GetNextRunDateTime(DateTimeEx.Now, numDaysInFuture) : DateTime.MinValue;
		}

		public DateTime GetNextBackupTime()
		{
			BackupDestination destination = Destination;
			BA.BackupSchemes.BackupScheme backupScheme = destination != null ? destination.BackupScheme : null;
			bool isSuspended = Suspended;
			return backupScheme != null ? backupScheme.GetNextBackupTime(isSuspended) : DateTime.MinValue;
		}

		public DateTime GetNextBackupTimeForJobListView()
		{
			if (Destination == null || Destination.BackupScheme == null)
				return DateTime.MinValue;

			// The window reaches 370 days ahead of now, which is wider than the 366 used by
			// GetNextBackupTimeFrom and the 100 days used when saving.
			return Destination.BackupScheme.GetNextBackupTimeFromNowTo(DateTimeEx.Now.AddDays(370), Suspended);
		}


		public BackupJobExecution CreateExecution(DateTime scheduleTime)
		{
			// The sequence number is taken before any checks, so an early return below still uses
			// up a number.
			int jobSequenceNumber = RuntimeState.GetNextJobSequence();

			if (Destination == null)
			{
				LogDebug("Destination is null for CreateExecution");
				LogError(ErrorLevel.Error, "3442", "Unable to setup job to start. Please submit a bug for this issue.");
				return null;
			}

			// A Destination without a BackupScheme throws here, because only Destination itself is
			// checked above.
			var runtimeInstance = Destination.BackupScheme.GetRuntimeInstanceForDateTime(scheduleTime, Suspended);
			if (runtimeInstance == null)
			{
				LogDebug(string.Format("Unable to fetch runtimeInstance for CreateExecution for time '{0}'", scheduleTime));
				LogError(ErrorLevel.Error, "3443", "Unable to setup job to start. Please submit a bug for this issue.");
				return null;
			}

			BackupEngine backupEngine;
			BackupJobDependency[] backupJobDependencies;
			BackupDestination destination;
			BackupDestinations.GenericMedium genericMedium;
			SelectionsCollection selectionsCollection;
			OpenFileSettings openFileSettings;
			ScriptPreBackup scriptPreBackup;
			ScriptPostBackup scriptPostBackup;

			// Embedded engine runs use the embedded engine's own destination, medium and
			// selections. They get no open file handling and no pre or post scripts.
			if (runtimeInstance.BackupExecutionType != BackupExecutionType.EmbeddedEngineBackup)
			{
				// from the main engine...
				backupEngine = this.BackupEngine;
				if (backupEngine == null)
				{
					LogDebug("BackupEngine is null for CreateExecution");
					LogError(ErrorLevel.Error, "3444", "Unable to setup job to start. Please submit a bug for this issue.");
					return null;
				}

				backupJobDependencies = backupEngine.GetDependencies(this);
				destination = this.Destination;
				// The medium comes from the job's own scheme, while the embedded branch takes the
				// medium linked to the runtime instance.
				genericMedium = Destination.BackupScheme.GetGenericMediumForRuntimeInstance(runtimeInstance);
				selectionsCollection = this.Selections;
				openFileSettings = this.OpenFileOptions;
				scriptPreBackup = this.ScriptPreBackup;
				scriptPostBackup = this.ScriptPostBackup;
			}
			else
			{
				backupEngine = this.BackupEngine.GetEmbeddedEngine(runtimeInstance.EmbeddedEngineType);

				var embeddedEngine = backupEngine as IEmbeddedEngine;
				if (embeddedEngine == null)
				{
					LogDebug(string.Format("Unable to fetch embedded engine of type '{0}' for runtime '{1}'", runtimeInstance.EmbeddedEngineType, scheduleTime));
					LogError(ErrorLevel.Error, "3445", "Unable to setup job to start. Please submit a bug for this issue.");
					return null;
				}

				backupJobDependencies = backupEngine.GetDependencies(this);
				destination = embeddedEngine.Destination;
				genericMedium = runtimeInstance.LinkedGenericMedium;
				selectionsCollection = embeddedEngine.Selections;
				openFileSettings = new OpenFileSettings()
				{
					OFM = OpenFileManagerType.None,
					FileCopy = false
				};
				scriptPreBackup = null;
				scriptPostBackup = null;				
			}

			return new BackupJobExecution(Key, jobSequenceNumber, Name, Description, backupJobDependencies, runtimeInstance, backupEngine, destination, genericMedium, selectionsCollection, openFileSettings, scriptPreBackup, scriptPostBackup);
		}

		public bool IsLicensed(bool allowTrial)
		{
			return BackupEngine.IsLicensed(allowTrial, Destination);
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion

		#region Implementation
		
		/// <summary>
		/// Wraps the SelectionsCollection into a new BackupJobSelectionsCollection  
		/// </summary>
		public void UseBackupJobSelectionsCollection()
		{
			BackupJobSelectionsCollection backupJobSelectionsCollection = selections as BackupJobSelectionsCollection;
			
			//If there is no existing BackupJobSelectionsCollection, wrap the old selections collection into a new BackupJobSelectionsCollection.
			if (backupJobSelectionsCollection == null)
				backupJobSelectionsCollection = new BackupJobSelectionsCollection(Selections.GetSelections());
			
			//Every BackupJobSelectionsCollection needs at least one BackupJobSelection. Add it here if necessary.
			if (backupJobSelectionsCollection.BackupJobSelections.NumSelections == 0)
				backupJobSelectionsCollection.BackupJobSelections.AddSelection(new BackupJobSelection());
			
			selections = backupJobSelectionsCollection;
		}

		#endregion

		#region serialization
		public BackupJob(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Deserialization bypasses the constructors, so Init fills in the defaults and runs the
		/// upgrades here.
		/// </summary>
		public override void OnDeserialization(object sender) 
		{
			base.OnDeserialization(sender);
			this.Init();
		}
		#endregion
		#region execution dictionary
		protected ReplaceableVariable OnExecutionDictionaryChanged(ReplaceableVariable dictionaryEntry)
		{
			ExecutionDictionaryChangedEventArgs eventArgs = new ExecutionDictionaryChangedEventArgs(dictionaryEntry);

			EventsHelper.UnsafeFire(ExecutionDictionaryChanged, this, eventArgs);
			return dictionaryEntry;
		}

		public ReplaceableVariable[] GetReplaceableVariables()
		{
			string jobNameValue = isExecutionDictionaryInstance ? sJobName : this.Name;
			return BackupJob.GetReplaceableVariables(this, jobNameValue);
		}

		public static ReplaceableVariable[] GetReplaceableVariables(BackupJob jobInstanceIfAvailable, string jobNameValue)
		{
			string computerNameValue = MachineNameHelper.GetDefaultComputerName();
			// The description variable takes the job name value, and it is not added to the array
			// below.
			string jobDescriptionValue = jobNameValue;

			ReplaceableVariable[] replaceableVariables = new ReplaceableVariable[]{
					new ReplaceableVariable(BackupJob.nComputerName , BackupJob.dComputerName , computerNameValue ),
					new ReplaceableVariable(BackupJob.nJobName , BackupJob.dJobName , jobNameValue )
			};

			// if the jobInstanceIfAvailable object is not null, try to call the OnExecution chained event for it passing
			// the ReplaceableVariable[] objects so listeners can add more stuff to the array.
			if (jobInstanceIfAvailable != null)
			{
				// Listeners get each variable through the event, but this array stays at two
				// entries whatever they do.
				foreach (ReplaceableVariable replaceableVariable in replaceableVariables)
				{
					jobInstanceIfAvailable.OnExecutionDictionaryChanged(
						replaceableVariable);
				}
			}

			return replaceableVariables;
		}

		#endregion

		public bool ForceVolumesSelection
		{
			get
			{
				// A missing destination is logged and then passed through, so
				// SupportsFilesAndFoldersForDestination receives null.
				if (this.Destination == null && Key != UNASSIGNED_JOB_KEY)
				{
					LogEvent(EventLevel.Warning, string.Format("Destination in BackupJob.ForceVolumesSelection is null. (JobId: {0})", this.Key));
				}

				if (this.BackupEngine == null)
				{
					LogEvent(EventLevel.Warning, string.Format("BackupEngine in BackupJob.ForceVolumesSelection is null. (JobId: {0})", this.Key));
					return false;
				}

				return !BackupEngine.SupportsFilesAndFoldersForDestination(this.Destination);
			}
		}

		#region Volumes for selections
		/// <summary>
		/// Return all source volumes that need to be snap-shotted in order to backup the volume, as
		/// defined by the Volume Shadow Services interface.
		/// </summary>
		public string[] GetRequiredVolumesForSelections()
		{
			// Volumes stays empty when VSS has no writer metadata, so the caller then gets an
			// empty array rather than null.
			WriterMetadataCollection writerMetadataCollection = null;
			writerMetadataCollection = VssFactory.VssApplicationSupport.MetadataCollection;

			List<string> volumes = new List<string>();

			if (writerMetadataCollection != null)
			{
				// The cast here yields null when Selections does not implement
				// IVssSelectionsCollection, and in that case VssSelections is read from a null
				// reference.
				IVssExpandedSelections vssRootSelections = writerMetadataCollection.ExpandSelections(
					(this.Selections as IVssSelectionsCollection).VssSelections);

				volumes.AddRange(writerMetadataCollection.LookupRequiredVolumes(vssRootSelections));

				if (Replicator.ClusterSharedVolume.ClusterSharedVolume.SupportsCSV)
				{
					//Map CSV volume mount path to logical path
					for (int index = 0; index < volumes.Count; index++)
					{
						// Each cluster shared volume mount path is swapped for its logical path,
						// so the duplicate pass below compares paths in a single form.
						Path path = Path.FromString(volumes[index]);

						bool isCSV = Replicator.ClusterSharedVolume.ClusterSharedVolume.IsVolumeGuidCSV(path);

						string logicalPath = "";

						if (isCSV)
						{
							// ElementAt(0) throws when no cluster shared volume contains this
							// path, so this relies on IsVolumeGuidCSV and
							// GetAllCSVsFromSystemVolume agreeing about which volumes are CSVs.
							logicalPath = (from i in Replicator.ClusterSharedVolume.ClusterSharedVolume.GetAllCSVsFromSystemVolume()
										   where path.Contains(i.VolumeNameForMountPoint)
							               select i.CSVPath.LogicalPath).ElementAt(0);

							if (!string.IsNullOrEmpty(logicalPath))
							{
								volumes[index] = logicalPath;
							}
						}
					}

					//Remove duplicate paths
					//For each volume, ex: Volume2: C:\ClusterStorage\Volume1\temp\temp2
					//Compare to all other volumes, ex: Path: C:\ClusterStorage\Volume1
					//  If volume contains another volume (Volume2 contains Volume1)
					//     Remove volume
					int index1 = 0;

					// Drops nested volume paths so each covered area is listed once. For example,
					// with "C:\ClusterStorage\Volume1" and "C:\ClusterStorage\Volume1\temp" in the
					// list, only "C:\ClusterStorage\Volume1" is kept. Later entries contained in
					// volumes[index1] are removed in place, so index2 is not advanced after a
					// removal.
					while (index1 < volumes.Count - 1)
					{
						Path mainPath = Path.FromString(volumes[index1]);
						bool isDuplicate = false;

						int index2 = index1 + 1;

						while (index2 < volumes.Count)
						{
							Path secondPath = Path.FromString(volumes[index2]);

							if (mainPath.Contains(secondPath))
							{
								volumes.RemoveAt(index2);
								continue;
							}

							// If volumes[index1] lies inside a later path, volumes[index1] is the
							// one removed and index1 stays put, so the next entry slides into its
							// slot and gets checked.
							if (secondPath.Contains(mainPath))
							{
								isDuplicate = true;
								break;
							}

							index2++;
						}

						if (isDuplicate)
							volumes.RemoveAt(index1);
						else
							index1++;
					}
				}
			}

			return volumes.ToArray();
		}

		#region Job Dependencies

		public bool IsDependent
		{
			get { return StringHelper.IsNullOrWhiteSpace(ParentJobKey) == false; }
		}

		public string ParentJobKey
		{
			get
			{
				string parentJobKey = string.Empty;
				// An empty string means there is no parent. Only the first job selection counts.
				if (this.Selections.HasSelection<BackupJobSelections>())
				{
					BackupJobSelections backupJobSels = this.Selections.GetSelection<BackupJobSelections>();
					IBackupJobSelection backupJobSel = backupJobSels.Selections.Cast<IBackupJobSelection>().FirstOrDefault();
					parentJobKey = backupJobSel == null ? null : backupJobSel.BackupJobKey;
				}
				return parentJobKey ?? string.Empty;
			}
			set
			{
				if (this.Selections.HasSelection<BackupJobSelections>())
				{
					BackupJobSelections backupJobSels = this.Selections.GetSelection<BackupJobSelections>();
					IBackupJobSelection backupJobSel = backupJobSels.Selections.Cast<IBackupJobSelection>().FirstOrDefault();
					// The setter does nothing when the job has no job selection yet.
					if (backupJobSel != null)
					{
						backupJobSel.BackupJobKey = value ?? string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Gets the job from which the current job is dependent.
		/// Will return a BackupJob if this job is dependent on another jobs success.
		/// Will return null if this job is not dependent on any other job.
		/// </summary>
		public BackupJob ParentJob
		{
			get
			{
				BackupJob parentJob = null;

				if (this.Selections.HasSelection<BackupJobSelections>())
				{
					// Runtime selections are tested before the parent job object is read.
					this.Selections.TestRuntimeSelections();
					BackupJobSelections backupJobSels = this.Selections.GetSelection<BackupJobSelections>();
					IBackupJobSelection backupJobSel = backupJobSels.Selections.Cast<IBackupJobSelection>().FirstOrDefault();
					parentJob = backupJobSel == null ? null : backupJobSel.BackupJob;
				}
				return parentJob;
			}
		}
		#endregion
		#endregion
	}
}
