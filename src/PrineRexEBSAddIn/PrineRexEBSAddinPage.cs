/*
 * Builds a management console page that lists backup jobs (EBSBackupJob) grouped by host computer,
 * with icon columns, a details pane and task buttons. The constructor sets up remoting client
 * channels and the logging and settings proxies before the console asks for content. CreateContent
 * then gathers the columns, the grouping, the tasks and the GetDetails callback and passes them,
 * with a list provider, to PageContent.Create. Error entries (EBSBackupJobError) get their own
 * path: an error icon in the name column, no icon in the other columns, and an exception detail
 * group in place of a report. Each job-bound task takes its enabled state from a condition the job
 * supplies.
 */
using System;
using System.Windows.Forms;
using Microsoft.EssentialBusinessServer.Console.ObjectModel;
using WelmeVio.BA.EBS;
using System.Drawing;
using System.IO;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms;


namespace PrineRexEBSAddIn
{
	/// <summary>
	/// Console page that lists the PrineRex jobs.
	/// </summary>
	public class PrineRexEBSAddinPage : Page
	{
		/// <summary>
		/// Each LocalizedSetting field holds default English text. The static constructor passes
		/// this type to LocalizedSettings.Load before any instance reads these fields.
		/// </summary>
		[LocalizedSetting] private static string lsHostComputer = "Host Computer";
		[LocalizedSetting] private static string lsEditAddinConfiguration = "Edit addin configuration";
		[LocalizedSetting] private static string lsHideOrShowRegisteredPrineRexInstancesAndOpti = "Hide or show registered PrineRex instances, and optionally enable/disable further remote registrations.";
		[LocalizedSetting] private static string lsLaunchConsole = "Launch console";
		[LocalizedSetting] private static string lsLaunchTheMainPrineRexConsoleToAddOrEditJobsV = "Launch the main PrineRex console to add or edit jobs, view a job's report history or the PrineRex event logs, or make other configuration changes.";
		[LocalizedSetting] private static string lsRunJobNow = "Run job now";
		[LocalizedSetting] private static string lsRunTheSpecifiedJobRightNowAfterChoosingTheDetail = "Run the specified job right now, after choosing the details for the run.";
		[LocalizedSetting] private static string lsViewHTMLReport = "View HTML report";
		[LocalizedSetting] private static string lsViewTheLatestHTMLReportForThisJob = "View the latest HTML report for this job.";
		[LocalizedSetting] private static string lsMonitorRunningJob = "Monitor running job";
		[LocalizedSetting] private static string lsReviewTheProgressOfTheCurrentlyExecutingJob = "Review the progress of the currently executing job.";
		[LocalizedSetting] private static string lsLastResult = "Last Result";
		[LocalizedSetting] private static string lsRunStatus = "Run Status";
		[LocalizedSetting] private static string lsMethod = "Method";
		[LocalizedSetting] private static string lsDestination = "Destination";
		[LocalizedSetting] private static string lsScheme = "Scheme";
		[LocalizedSetting] private static string lsJobName = "Job Name";

		[LocalizedSetting] private static string lsPrineRexEBSAddInTabName = "PrineRex";
		[LocalizedSetting] private static string lsPrineRexEBSAddInTabDescription = "PrineRex job list";
		[LocalizedSetting] private static string lsFailedToMonitorExceptionMessageFormat = "Failed to monitor this activity. The job may not have started yet, or it may have just finished.";
        [LocalizedSetting] private static string lsExceptionDetailsGroupName = "Exception details";
		[LocalizedSetting] private static string lsLatestReportGroupName = "Latest Report";
		[LocalizedSetting] private static string lsHTMLReportNote = "An HTML version of this report can be accessed through the link on the right.";
        /// <summary>
        /// {0} is filled with the job's ComputerDescription in GetObjectListGroup. For example,
        /// "Office PC" gives the group name "Office PC Jobs" and the description "Jobs running on
        /// Office PC".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(WelmeVio.Globalization.Operator.Contains, new string[] { })]
        private static string lsServerGroupNameFormat = "{0} Jobs";
		[LocalizedSetting]
        [LocalizedSettingVerification(WelmeVio.Globalization.Operator.Contains, new string[] { })]
        private static string lsServerGroupDescriptionFormat = "Jobs running on {0}";
		[LocalizedSetting] private static string lsNoReportAvailable = "<No report available>";

		/// <summary>
		/// Only Dispose reads this field, and it calls Kill when the field is non-null.
		/// </summary>
		private WelmeVio.Daemons.Settings.SettingsCommandDaemon settingsDaemon;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static PrineRexEBSAddinPage()
		{
			// Loading runs here because a static constructor runs before the instance
			// constructor's base(...) call reads lsPrineRexEBSAddInTabName and
			// lsPrineRexEBSAddInTabDescription, so the tab name and description come from the
			// loaded settings.
			LocalizedSettings.Load(typeof(PrineRexEBSAddinPage));
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public PrineRexEBSAddinPage() : base(new Guid("F3AC8BA7-6757-4927-AFA1-5D15151BC02C"), lsPrineRexEBSAddInTabName, lsPrineRexEBSAddInTabDescription)
		{
			// The client channels are set up first, and the proxies are configured after them.
			// Logging is routed to a no-op invoker, while settings go through the preferred
			// invoker from EBSRemoteTcpRemotingConfiguration, passed true as a second argument.
			WelmeVio.BA.Daemons.BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
			WelmeVio.Daemons.StandardLogging.StandardLoggingDaemonProxy.SetInstance(new WelmeVio.Commands.Remoting.NoOpCommandInvoker());
            WelmeVio.Daemons.Settings.SettingsDaemonProxy.SetInstance(WelmeVio.BA.EBS.EBSRemoteTcpRemotingConfiguration.Instance.GetPreferredCommandInvoker(""), true);
            WelmeVio.Daemons.StandardLogging.StandardLoggingDaemonProxy.UseServer = true;
		}

		/// <summary>
		/// Called when the console is closing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Each step is wrapped in its own empty catch, so an exception from Kill is swallowed
			// and base.Dispose still runs.
			if (this.settingsDaemon != null)
			{
				try { this.settingsDaemon.Kill(); }
				catch { }
			}

			try { base.Dispose(disposing); }
			catch { }
		}

		/// <summary>
		/// Returns the data and plan for this addin to the console.
		/// </summary>
		protected override PageContent CreateContent()
		{
			// The same column collection goes both to the list provider and to PageContent, so
			// both see one set of columns.
			ListColumnCollection<EBSBackupJob> columns = this.CreateColumns();
			return PageContent.Create<EBSBackupJob>(new PrineRexEBSAddinListProvider(this, columns), columns, this.CreateGroupings(), this.CreateTasks(), this.GetDetails);
		}

        protected override HelpTopicInfo CreateHelpTopicInfo()
        {
            // Pairs the main "home" entry of the help dictionary with the relative page path of
            // the home index.
            return new HelpTopicInfo(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.HelpDictionary.Main.home), @"/content/html/home/home_index.html");
        }

		/// <summary>
		/// Creates a list of columns.
		/// </summary>
		protected virtual ListColumnCollection<EBSBackupJob> CreateColumns()
		{
			ListColumnCollection<EBSBackupJob> columns = null;
			columns = new ListColumnCollection<EBSBackupJob>();
			ListColumn<EBSBackupJob> column = null;
			// Columns bind to EBSBackupJob properties by name string, so renaming a property such
			// as DisplayName breaks the binding without a compile error. Job name, method,
			// destination and scheme are marked required, while last result and run status are
			// not.
			column = columns.Add(lsJobName, "DisplayName");
			column.IsRequired = true;
			column.IconProvider = this.ConvertToJobIcon;

			column = columns.Add(lsLastResult, "LastResultStatus");
			column.IsRequired = false;
			column.IconProvider = this.ConvertToLastResultIcon;

			column = columns.Add(lsRunStatus, "OverallStatus");
			column.IsRequired = false;
			column.IconProvider = this.ConvertToOverallStatusIcon;

			// method
			column = columns.Add(lsMethod, "MethodDescription");
			column.IsRequired = true;
			column.IconProvider = this.ConvertToEngineIcon;

			// destination
			column = columns.Add(lsDestination, "DestinationDescription");
			column.IsRequired = true;
			column.IconProvider = this.ConvertToDestinationIcon;

			// scheme
			column = columns.Add(lsScheme, "SchemeDescription");
			column.IsRequired = true;
			column.IconProvider = this.ConvertToSchemeIcon;

			return columns;
		}

		protected virtual Icon ConvertToJobIcon(EBSBackupJob job)
		{
			Icon icon;
			// Errors are checked first and get the Errors result image, summaries get the
			// Scheduling menu image, and other jobs use their own EnabledIcon. Every branch passes
			// its result through GetNewIconOrDefault with a null default.
			if (job is EBSBackupJobError)
			{
                icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.ResultImages.GetImage(WelmeVio.BA.BackupReporting.BackupReportStatus.Errors));
			}
			else if (job is EBSBackupJobSummary)
            {
                icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType16.Scheduling));
			}
			else
			{
                icon = job.EnabledIcon;
			}
            return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(icon, null);
		}

		protected virtual Icon ConvertToEngineIcon(EBSBackupJob job)
		{
			// All five column icon converters follow this pattern: a null job or an error entry
			// gets no icon, and otherwise the job's own icon goes through GetNewIconOrDefault.
			if (job == null || job is EBSBackupJobError)
			{
				return null;
			}
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(job.EngineIcon, null);
		}

		protected virtual Icon ConvertToDestinationIcon(EBSBackupJob job)
		{
			if (job == null || job is EBSBackupJobError)
			{
				return null;
			}
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(job.DestinationIcon, null);
		}

		protected virtual Icon ConvertToSchemeIcon(EBSBackupJob job)
		{
			if (job == null || job is EBSBackupJobError)
			{
				return null;
			}
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(job.SchemeIcon, null);
		}

		protected virtual Icon ConvertToOverallStatusIcon(EBSBackupJob job)
		{
			if (job == null || job is EBSBackupJobError)
			{
				return null;
			}
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(job.OverallStatusIcon, null);
		}

		protected virtual Icon ConvertToLastResultIcon(EBSBackupJob job)
		{
			if (job == null || job is EBSBackupJobError)
			{
				return null;
			}
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(job.LastResultIcon, null);
		}


		/// <summary>
		/// Creates the fishbowl that groups the data.
		/// </summary>
		protected virtual ListGroupingCollection<EBSBackupJob> CreateGroupings()
		{
			// There is a single grouping, by host computer, and it is also the default, so jobs
			// always start grouped per computer.
			ListGrouping<EBSBackupJob> grouping = new ListGrouping<EBSBackupJob>(lsHostComputer, this.GetObjectListGroup);
			ListGroupingCollection<EBSBackupJob> groupings = new ListGroupingCollection<EBSBackupJob>();
			groupings.Add(grouping);
			groupings.DefaultGrouping = grouping;
			return groupings;
		}

		protected virtual ListGroup<EBSBackupJob> GetObjectListGroup(EBSBackupJob job)
		{
			// Grouping has a side effect: it sets IsGroupedDisplay on each job it places into a
			// group.
			job.IsGroupedDisplay = true;
			return new ListGroup<EBSBackupJob>(String.Format(lsServerGroupNameFormat, job.ComputerDescription), String.Format(lsServerGroupDescriptionFormat, job.ComputerDescription))
			{
				IconProvider = this.ConvertToBigGroupIcon,
			};
		}

		protected virtual Icon ConvertToBigGroupIcon(System.Collections.ObjectModel.ReadOnlyCollection<EBSBackupJob> jobs)
		{
			// The jobs argument is ignored, so every computer group shows the same product icon.
			return WelmeVio.BA.EBS.IconEx.GetNewIconOrDefault(WelmeVio.BA.Images.ProductIcons.GetIcon(WelmeVio.BA.Images.ProductIconsType.PrineRex), null);
		}

		/// <summary>
		/// Creates the list of tasks command buttons.
		/// </summary>
		protected virtual TaskCollection CreateTasks()
		{
			TaskCollection tasks = new TaskCollection();

			// This task is not bound to a job. EditConfigurationUI gets only an object argument.
			AsyncUiTask adjustConfig = new AsyncUiTask(
														lsEditAddinConfiguration 
													, new AsyncAction(this.EditConfigurationUI));
			adjustConfig.Icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType16.EditJob));
            adjustConfig.Description = lsHideOrShowRegisteredPrineRexInstancesAndOpti;
			tasks.Add(adjustConfig);


			// The launcher path is built from the installation path, e.g.
			// "<InstallationPath>\prinerex.exe".
			string launcherfilename = Path.Combine(WelmeVio.Preferences.BasicPreferences.GetInstance().InstallationPath, "prinerex.exe");
			ProcessTask<EBSBackupJob> launchConsole = new ProcessTask<EBSBackupJob>(
                                                                                    lsLaunchConsole, 
                                                                                    launcherfilename);

			launchConsole.ConditionProvider = this.ConvertToLaunchConsoleTaskCondition;

			// Icon.ExtractAssociatedIcon throws FileNotFoundException when the file is missing, so
			// building the tasks, and with it CreateContent, fails if prinerex.exe is absent from
			// the installation path.
			launchConsole.Icon = Icon.ExtractAssociatedIcon(launcherfilename);
			launchConsole.Description = lsLaunchTheMainPrineRexConsoleToAddOrEditJobsV;
			tasks.Add(launchConsole);

			
			// Run now, view report and monitor are modal tasks bound to the selected job. Each has
			// its own condition provider and its own argument equality: Key,
			// LastCompletedExecutionKey and MonitorExecutionKey.
			AsyncUiTask<EBSBackupJob> runJobNow = new AsyncUiTask<EBSBackupJob>(
                                                                                lsRunJobNow, 
													    this.RunNowUI);
			runJobNow.ConditionProvider = this.ConvertToRunJobNowTaskCondition;
			runJobNow.Icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType16.RunNow));
			runJobNow.UiActivation = UiActivation.Modal;
            runJobNow.Description = lsRunTheSpecifiedJobRightNowAfterChoosingTheDetail;
			runJobNow.ArgumentEquality = this.JobsRunNowEqualityChecker;
			tasks.Add(runJobNow);


            AsyncUiTask<EBSBackupJob> viewJobReport = new AsyncUiTask<EBSBackupJob>(
                                                                                    lsViewHTMLReport,
																					this.ViewHtmlReport);
			viewJobReport.ConditionProvider = this.ConvertToViewHtmlReportCondition;
			viewJobReport.Icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType16.Report));
			viewJobReport.UiActivation = UiActivation.Modal;
			// Report equality uses LastCompletedExecutionKey, so the same job counts as a
			// different argument once a newer run completes.
			viewJobReport.ArgumentEquality = this.JobsViewReportEqualityChecker;
            viewJobReport.Description = lsViewTheLatestHTMLReportForThisJob;
			tasks.Add(viewJobReport);


			AsyncUiTask<EBSBackupJob> monitor = new AsyncUiTask<EBSBackupJob>(
                                                                                lsMonitorRunningJob,
													    this.MonitorJobNow);
			monitor.ConditionProvider = this.ConvertToMonitorNowTaskCondition;
			monitor.Icon = WelmeVio.BA.EBS.IconEx.GetIconFromImage(WelmeVio.BA.Images.MenuImages.GetImage(WelmeVio.BA.Images.MenuImagesType16.Monitor));
			monitor.UiActivation = UiActivation.Modal;
			monitor.ArgumentEquality = this.JobsMonitorEqualityChecker;
            monitor.Description = lsReviewTheProgressOfTheCurrentlyExecutingJob;
			tasks.Add(monitor);

			return tasks;
		}

		protected virtual object EditConfigurationUI(object huh)
		{
			using (EditConfigurationForm ecf = new EditConfigurationForm())
			{
				// On OK, a new FlexibleEBSAddInProxy over an IPC command invoker sends the enabled
				// state of the registered instances and the whitelist lock-down flag to the
				// server. Both values come from the PrineRexEBSAddInServer and
				// EBSRemotingAuthorizer singletons. On any other result, both singletons reload
				// their settings.
				if (ecf.ShowDialog() == DialogResult.OK)
				{
					WelmeVio.BA.EBS.FlexibleEBSAddInProxy fp = new WelmeVio.BA.EBS.FlexibleEBSAddInProxy(new WelmeVio.BA.Daemons.Core.BADaemonCommandInvoker(
																																															new WelmeVio.Commands.Remoting.IpcConnectionSpecification()
																																															), false);
					
                    fp.Server.UpdateIsEnabledOnRegisteredInstances( WelmeVio.BA.EBS.PrineRexEBSAddInServer.Instance.RegisteredInstances );
					fp.Server.SetLockDownTo(WelmeVio.BA.EBS.EBSRemotingAuthorizer.Instance.RestrictToWhiteListedAddresses);
				}
				else
				{
					// changes not saved, reload the stored settings
					WelmeVio.BA.EBS.PrineRexEBSAddInServer.Instance.ReloadSettings();
					// Both singletons are reloaded, so neither keeps values that were not sent to
					// the server.
					WelmeVio.BA.EBS.EBSRemotingAuthorizer.Instance.ReloadSettings();
				}
			}
			return null;
		}

		protected virtual TaskCondition ConvertToLaunchConsoleTaskCondition(EBSBackupJob job)
		{
            // The condition is taken from the job as it stands. This method only forwards the
            // call.
            return job.GetLaunchConsoleTaskCondition();
		}

		protected virtual object RunNowUI(EBSBackupJob job, object huh)
		{
			string consolecommandresult;
			// The console command output from RunNow is received but not used, and the task result
			// is null.
			job.RunNow(out consolecommandresult);
			return null;
		}

		protected virtual bool JobsRunNowEqualityChecker(EBSBackupJob one, EBSBackupJob two)
		{
			// Two nulls are equal, a single null is unequal, and otherwise Key decides. For
			// example, two snapshots of one job with the same Key compare equal even if their
			// status differs.
			return (one == null && two == null) || (one != null && two != null && one.Key == two.Key);
		}

		protected virtual bool JobsMonitorEqualityChecker(EBSBackupJob one, EBSBackupJob two)
		{
			// Same null handling as JobsRunNowEqualityChecker, but the match is on the monitored
			// execution key.
			return (one == null && two == null) || (one != null && two != null && one.MonitorExecutionKey == two.MonitorExecutionKey);
		}

		protected virtual bool JobsViewReportEqualityChecker(EBSBackupJob one, EBSBackupJob two)
		{
			// Same null handling, matched on the key of the last completed execution.
			return (one == null && two == null) || (one != null && two != null && one.LastCompletedExecutionKey == two.LastCompletedExecutionKey);
		}

		protected virtual object ViewHtmlReport(EBSBackupJob job, object huh)
		{
			// The form receives the job's LastReport object and is disposed when the dialog
			// closes.
			using (WelmeVio.BA.BackupReporting.HTMLReportForm f = new WelmeVio.BA.BackupReporting.HTMLReportForm(job.LastReport, true, true))
			{
				f.ShowDialog();
			}
			return null;
		}

		protected virtual TaskCondition ConvertToViewHtmlReportCondition(EBSBackupJob job)
		{
			return job.GetViewHtmlReportTaskCondition();
		}

		/// <summary>
		/// Any exception from creating the form, SetActivity, ShowDialog or Reset is caught and
		/// shown in a message box rather than leaving the task.
		/// </summary>
		protected virtual object MonitorJobNow(EBSBackupJob job, object huh)
		{
			try
			{
				MonitorForm f = new MonitorForm();
				// The activity is identified by computer name, computer description, job name and
				// the execution Guid being monitored. Reset runs only after the dialog closes.
				f.SetActivity(job.ComputerName, job.ComputerDescription, job.JobName, job.MonitorExecutionGuid);
				f.ShowDialog();
				f.Reset();
			}
			catch (Exception ex)
			{
                MessageBox.Show(string.Format(lsFailedToMonitorExceptionMessageFormat, ex.Message, ex));
			}
			return null;
		}

		protected virtual TaskCondition ConvertToMonitorNowTaskCondition(EBSBackupJob job)
		{
            return job.GetMonitorNowTaskCondition();
		}

		protected virtual TaskCondition ConvertToRunJobNowTaskCondition(EBSBackupJob job)
		{
            return job.GetRunJobNowTaskCondition();
		}

		protected virtual string ConvertToManualLauncherArgument(EBSBackupJob job)
		{
            // Returns the job's manual launcher argument without change.
            return job.GetManualLauncherArgument();
		}

		/// <summary>
		/// The details of the backup job.
		/// </summary>
		/// <param name="job"></param>
		protected virtual DetailColumnCollection GetDetails(EBSBackupJob job)
		{
			// There is one detail column. The two checks below use opposite conditions, so exactly
			// one group is added: an exception group for an error entry, and a latest report group
			// for any other job.
			DetailColumnCollection details = new DetailColumnCollection();
			DetailColumn column = new DetailColumn();

			if (job is EBSBackupJobError)
			{
				EBSBackupJobError jobError = job as EBSBackupJobError;
                DetailGroup group = new DetailGroup(lsExceptionDetailsGroupName);
				// The top-level exception contributes only its Message, while an inner exception,
				// when present, contributes its full ToString text.
				group.Add(jobError.Exception.Message);
				if (jobError.Exception.InnerException != null)
				{
					group.Add(jobError.Exception.InnerException.ToString());
				}
				column.Add(group);
			}

			if (!(job is EBSBackupJobError))
			{
                DetailGroup reportGroup = new DetailGroup(lsLatestReportGroupName);
				// When a report is available, the note and then the plain-text report are added.
				// Otherwise the group holds only the no-report placeholder.
				if (job.IsLastReportAvailable)
				{
                    reportGroup.Add(lsHTMLReportNote);
					reportGroup.Add(job.LastPlainTextReport);
				}
				else
				{
                    reportGroup.Add(lsNoReportAvailable);
				}
				column.Add(reportGroup);
			}

			// The single column is wrapped in the collection the console expects.
			details.Add(column);
			return details;
		}
	}
}
