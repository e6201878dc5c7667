/*
 * Builds and sends a daily HTML email about backup status, either for all sites (wan scope) or for
 * a single site, and holds the persisted settings that control it. CheckAndSendNotifications runs
 * under a lock and compares the clock with TimeOfDay and lastSent to decide whether today's mail
 * is due. It then calls SendNotification, which pings the machines or sites in scope and builds a
 * subject that counts sites or machines by their worst status. The body comes from GenerateWanBody
 * or GenerateSiteBody, and the mail goes out through the given MailServer. The body builders
 * request backup jobs from reachable machines as REST tasks, wait for all of them, keep only
 * successful OK responses, and render the jobs into tables with the Html helpers. Callers cannot
 * change settings in place: Update returns a new instance built from an EmailNotifications
 * message.
 */
#region Using Directives

using System;
using System.Net;
using WelmeVio.Text;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using WelmeVio.Functional;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Settings;
using WelmeVio.Preferences;
using WelmeVio.Web.Mail;
using MailServer = WelmeVio.Web.Mail.MailServer;
using BackupCondition = WelmeVio.BA.WebServices.Api.BackupCondition;
using WelmeVio.WebServices;
using ServiceStack.Common.Web;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Functional.Async;

#endregion

namespace WelmeVio.BA.WebServices
{
	[Serializable, ClassSetting(ClassSectionType.MashMonitorService)]
	public class EmailNotificationSettings : SettingsBase
	{
		#region Shared singletons

		/// <summary>
		/// The lsSite/lsSites and lsMachine/lsMachines pairs are passed to generateEmailTitle as
		/// the singular and plural grouping words. appendTitleStat picks the singular form only
		/// when the count is exactly 1.
		/// </summary>
		[LocalizedSetting]
		public static string lsSite = "Site";
		[LocalizedSetting]
		public static string lsSites = "Sites";
		[LocalizedSetting]
		public static string lsMachine = "Machine";
		[LocalizedSetting]
		public static string lsMachines = "Machines";

		/// <summary>
		/// Message of the ApplicationException that SendNotification throws when server.SendMail
		/// returns false. CheckAndSendNotifications catches that exception and logs it.
		/// </summary>
		[LocalizedSetting]
		public static string lsSendFailureText = "Failed to send email.";
		
		/// <summary>
		/// Default for the persisted subject field. Subject is shown as the heading inside the
		/// report body, while the mail's own subject line is always generated from the status
		/// counts.
		/// </summary>
		[LocalizedSetting]
		static string lsDefaultSubject = "PrineRex MultiSite Manager Daily Report";
		[LocalizedSetting]
		static string lsEmailSubjectPrefix = "MultiSite Manager:";
		/// <summary>
		/// Each string marked LocalizedSettingVerification(n) has exactly n format placeholders,
		/// and the code below passes that many arguments to String.Format. The subject fragments
		/// keep a leading space because they are appended straight after lsEmailSubjectPrefix or
		/// after a comma, with no separator added.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsSiteSubjectInfix = " Site {0} -"; // keep leading space
		[LocalizedSetting]
		static string lsEmailSubjectNoSitesRegistered = " No sites registered"; // keep leading space
		[LocalizedSetting]
		static string lsEmailSubjectNoMachinesRegistered = " No machines registered"; // keep leading space
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsEmailSubjectNotContactable = " {0} {1} not contactable"; // keep leading space
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsEmailSubjectErrors = " {0} {1} with errors"; // keep leading space
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsEmailSubjectWarnings = " {0} {1} with warnings"; // keep leading space
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsEmailSubjectOK = " {0} {1} OK"; // keep leading space
		[LocalizedSetting]
		static string lsSummaryOfAllSites = "Summary of All Sites";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsAlertsHeading = "Alerts for site {0}";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsComputersHeading = "Computers on site {0}";
		[LocalizedSetting]
		static string lsNoAlerts = "No alerts at this time.";
		[LocalizedSetting]
		static string lsNoMachines = "No machines";
		[LocalizedSetting]
		static string lsTestSubject = "Test";
		
		[LocalizedSetting]
		static string lsMultisiteReports = "MultiSite Reports";
		[LocalizedSetting]
		static string lsMultisiteAlerts = "Alerts From All Sites";
		[LocalizedSetting]
		static string lsLastStatusOfAllJobs = "Last Status Of All Jobs";

		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsBAMMVersion = "MultiSite Manager version {0}";
	    /// <summary>
	    /// Persisted fields. Enabled gates CheckAndSendNotifications, and timeOfDay is the daily
	    /// send time measured from local midnight.
	    /// </summary>
	    [Setting] private bool enabled;
	    [Setting] private TimeSpan timeOfDay;
	    /// <summary>
	    /// wan scope reports on all sites through GenerateWanBody and generateWanTitle. Any other
	    /// value reports on the single site in siteId.
	    /// </summary>
	    [Setting] private NotificationScope scope;
	    /// <summary>
	    /// Bit flags read by GenerateMultiSiteReports. Bit 1 adds the alerts and non-contactable
	    /// sections, and bit 4 adds the last-status-of-all-jobs section. A value of 0 means no
	    /// multisite section at all.
	    /// </summary>
	    [Setting] private uint multisiteContent;

		/// <summary>
		/// The static constructor runs before any static field is read or any instance is created,
		/// so LocalizedSettings.Load for this type has already run before the subject and report
		/// text read the ls fields.
		/// </summary>
		static EmailNotificationSettings()
		{
			LocalizedSettings.Load(typeof(EmailNotificationSettings));
		}
        #endregion

        #region Settings

	    /// <summary>
	    /// Initialised from lsDefaultSubject after the static constructor has run. UpdateDetails
	    /// replaces it with the request's subject, or with an empty string when that is null.
	    /// </summary>
	    [Setting] private string subject = lsDefaultSubject;
		
		public string Subject { get { return subject; } private set { subject = value; } }

		/// <summary>
		/// True if daily email notifications are enabled. 
		/// </summary>
		public bool Enabled { get { return enabled; } private set { enabled = value; } }

		/// <summary>
		/// Stored as an array. The ToAddresses getter returns a new List on every call, so changes
		/// a caller makes to that list do not reach the stored addresses. SendNotification builds
		/// the recipient list straight from this array.
		/// </summary>
		[Setting] private MailAddress[] toAddresses = new MailAddress[0];

		/// <summary>
		/// List of email addresses to whom daily notification emails are sent.
		/// </summary>
		public ICollection<MailAddress> ToAddresses { get { return toAddresses.ToList(); } private set { toAddresses = value.ToArray(); } }

		/// <summary>
		/// Offset from local midnight. For example, 08:30 means the mail becomes due once
		/// DateTimeEx.Now passes 08:30 on a given day.
		/// </summary>
		public TimeSpan TimeOfDay { get { return timeOfDay; } private set { timeOfDay = value; } }


		/// <summary>
		/// Time at which settings were last changed.
		/// </summary>
		[Setting] private DateTime lastModified = DateTimeEx.UtcNow;
		/// <summary>
		/// Set to the current UTC time both when the instance is created and in UpdateDetails.
		/// </summary>
		public DateTime LastModified { get { return lastModified; } }

        public uint MultisiteContent { get { return multisiteContent; } private set { multisiteContent = value; } }

        /// <summary>
        /// Persisted as a string and parsed again with SiteId.UnsafeFromString on every read of the
        /// SiteId property. The setter stores value.ToString().
        /// </summary>
        [Setting]
	    private string siteId = String.Empty;

        public SiteId SiteId { get { return SiteId.UnsafeFromString(siteId); } private set { siteId = value.ToString(); } }

        #endregion


        #region Other data

        /// <summary>
        /// DateTime.MinValue until the first send attempt, so a new instance counts as never sent
        /// and becomes due on its first check.
        /// </summary>
        [Setting] DateTime lastSent = DateTime.MinValue;

		/// <summary>
		/// Lock object for CheckAndSendNotifications. It is excluded from serialization and is
		/// created by the field initializer.
		/// </summary>
		[NonSetting, NonSerialized] object sync = new Object();

		#endregion

		#region Constructors
		/// <summary>
		/// Sets only scope, multisite flags and site. Enabled stays false and toAddresses stays
		/// empty until UpdateDetails runs.
		/// </summary>
		public EmailNotificationSettings(NotificationScope scope, uint multisiteContent, SiteId  siteId)
		{
            this.scope = scope;
            this.multisiteContent = multisiteContent;
			this.SiteId = siteId;
		}

        /// <summary>
        /// Chains to the first constructor and then lets UpdateDetails overwrite the remaining
        /// settings. UpdateDetails assigns multisiteContent and the raw siteId string again from
        /// the same message.
        /// </summary>
        public EmailNotificationSettings(EmailNotifications notif)
            : this(notif.Scope, notif.MultiSiteInclusions, SiteId.UnsafeFromString(notif.SiteId))
		{
			UpdateDetails(notif);
		}
	
		#endregion

		#region Updates

		/// <summary>
		/// Copies a request into this instance and stamps lastModified. Empty or null address and
		/// subject input becomes an empty list or an empty string.
		/// </summary>
		private void UpdateDetails(EmailNotifications notif)
		{
			Enabled = notif.Enabled;
            if (notif.ToAddresses != null)
            {
                // Each address is trimmed, blank entries are dropped, and each remaining one
                // becomes a MailAddress. For example, [" a@x ", "", "  "] yields one address.
                ToAddresses = notif.ToAddresses.Select(s => s.Trim()).Where(s => !String.IsNullOrEmpty(s)).Select(s => new MailAddress(s)).ToList();
            }
            else
            {
                ToAddresses = new List<MailAddress>();
            }

			Subject = notif.Subject ?? String.Empty;
			// The request carries the time of day in seconds. For example, 30600 becomes 08:30:00.
			TimeOfDay = TimeSpan.FromSeconds(notif.TimeOfDay);
			lastModified = DateTimeEx.UtcNow;
            multisiteContent = notif.MultiSiteInclusions;
            siteId = notif.SiteId;
		}

		/// <summary>
		/// Builds a new instance from the message rather than changing this one. The result starts
		/// with lastSent at MinValue and with a new lock object.
		/// </summary>
		public EmailNotificationSettings Update(EmailNotifications notif)
		{
			return new EmailNotificationSettings(notif);
		}

		#endregion

		#region Email Rendering

        /// <summary>
        /// Picks one icon and text for a status histogram, with the worst status winning: errors,
        /// then major warnings, then minor warnings. Only the winning count is shown; for example,
        /// {Errors:0, MajorWarnings:2, MinorWarnings:5} renders the warning icon and the
        /// major-warnings text followed by " x 2". Keys missing from the dictionary count as 0.
        /// </summary>
        private IHtml FormatStatusSummary(IDictionary<BackupReportStatus, int> dict, ReportRowType reportRowType)
        {
            var success = dict.Lookup(BackupReportStatus.None)   .FromMaybe(0);
            var err     = dict.Lookup(BackupReportStatus.Errors) .FromMaybe(0);
            var major   = dict.Lookup(BackupReportStatus.MajorWarnings).FromMaybe(0);
            var minor   = dict.Lookup(BackupReportStatus.MinorWarnings).FromMaybe(0);

            if (err <= 0)
            {
                if (major <= 0)
                {
                    if (minor <= 0)
	            	{
		            	// This branch is reached only when the error and warning counts are all
		            	// zero. With a None count of 0 as well, the success icon and text are
		            	// returned.
		            	if (success <= 0)
		            	{
		            		return Html.group
		            		(
		            			ImageSuccess()
		            			, Html.text(LocalizedEnums.ToString(LangEnum.StatusText_Success))
		            		);
		            	}

		            	// With a positive None count, the no-scheduled-job text is shown, and only
		            	// site rows append the count. For example, a None count of 3 gives the
		            	// text plus " x 3" for ReportRowType.Site and the text alone for Machine.
		            	return Html.group
		            	(
		            		ImageMinorWarning()
		            		, Html.text(LocalizedEnums.ToString(LangEnum.StatusText_No_Scheduled_Job)
		            		            + (reportRowType == ReportRowType.Site ? " x " + success : String.Empty)
		            			)
		            	);
	            	}

	            	return Html.group
	            	(
	            		ImageMinorWarning()
	            		, Html.text(LocalizedEnums.ToString(LangEnum.StatusText_Minor_Warnings) + " x " + minor)
	            	);
                }

                return Html.group
                (
                    ImageWarning()
                    , Html.text(LocalizedEnums.ToString(LangEnum.StatusText_Major_Warnings) + " x " + major)
                );
            }

            return Html.group
            (
                ImageError()
                , Html.text(LocalizedEnums.ToString(LangEnum.StatusText_Errors) + " x " + err)
            );
        }

		/// <summary>
		/// One summary row per site: name, host, machine status, last contact, count, and the worst
		/// status across the site's machines from FormatStatusSummary.
		/// </summary>
		private IElement<TableRow> GenerateSiteRow(SiteInfo siteInfo)
		{
			// A null LastContacted shows as the localized "Never". Otherwise the value is
			// converted to local time before formatting.
			var lastContactedMaybe = (DateTime?)siteInfo.LastContacted;
			var lastContactedString = !lastContactedMaybe.HasValue ? LocalizedEnums.ToString(LangEnum.Never) : lastContactedMaybe.Value.ToLocalTime().ToString();
			
			return Html.tr(Html.group(
				Html.td(Html.text((string)siteInfo.SiteName)).Class("box")
				, Html.td(Html.text((string)siteInfo.Hostname)).Class("box")
				, Html.td(Html.text(siteInfo.MachineStatus.ToString())).Class("box")
				, Html.td(Html.text(lastContactedString)).Class("box")
				, Html.td(Html.text(siteInfo.Count.ToString())).Class("box")
				, Html.td(FormatStatusSummary(siteInfo.MachinesStatusSummary, ReportRowType.Site)).Class("box")
			)).Class("box");
		}

		private IElement<TableRow> SiteTableHeadings()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Site))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Host))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.ShowJobMOnitor_Status))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Last_Contacted))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_NumberOfComputers))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_ComputersStatus))).Class("box")
			)).Class("reportHeader");
		}

		/// <summary>
		/// Returns on the first value that SiteId.TryFromString yields. When it yields none, the
		/// input string itself is returned.
		/// </summary>
		private string SiteIdToSiteName(WebService webservice, string siteIdString)
		{
			foreach (var siteId in SiteId.TryFromString(siteIdString))
			{
				return SiteIdToSiteName(webservice, siteId);
			}
			return siteIdString;
		}

		/// <summary>
		/// Uses the site's name when webservice.LookupSite finds the site, and falls back to the id
		/// text when it does not. The job ordering and the per-site subject rely on this to always
		/// have a string.
		/// </summary>
		private string SiteIdToSiteName(WebService webservice, SiteId siteId)
		{
			foreach (var siteInfo in webservice.LookupSite(siteId))
			{
				return (string)siteInfo.SiteName;
			}
			return siteId.ToString();
		}

		/// <summary>
		/// Builds the optional multisite sections of the wan email. It returns null when no content
		/// flags are set, and GenerateWanBody then appends nothing.
		/// </summary>
		private IHtml GenerateMultiSiteReports(WebService service)
		{
			if (multisiteContent == 0u)
				return null;

			// Ping the machines and sites. Best effort is OK, we don't want to fail the whole thing if we don't get a ping answer. If the machines don't reply in time their status remains as it currently is..
			try
			{
				// Wait rethrows any ping failure, and the empty catch discards it so the report
				// goes on with the current statuses.
				service.PingMachinesAndSites().Wait();
			}
			catch { }

            // Only machines flagged IsBackupCareTrialOrBeta are kept. ids is a lazy query, so the
            // contactable and non-contactable selections each enumerate it again when they are
            // read.
            var ids = service.ListSites(includeLocal: true).Flatten().Where(mi => mi.IsBackupCareTrialOrBeta);
            // Machines are split by status: only those with MachineStatus.Ok are asked for jobs,
            // and every other status goes to the non-contactable table.
            var contactableIDs = ids.Where(mi => mi.MachineStatus.Get == MachineStatus.Ok).Select(mi => mi.MachineId.Get); // Extract ids from machines that were contactable
            var nonContactableIDs = ids.Where(mi => mi.MachineStatus.Get != MachineStatus.Ok).Select(mi => mi.MachineId.Get); // Extract ids from machines that were not contactable

			// Get a list of the BackupJobResponse tasks from all the machine ids that were contactable
			var taskResponses = GetMultiSiteReportBackupJobTasks(service, contactableIDs);
			
			// Find the successful tasks
			try
			{
				// WaitAll throws if any task faulted. The exception is discarded, and the later
				// query skips tasks whose Exception is set or whose status code is not OK.
				Task.WaitAll(taskResponses); // Tasks are expected to fail if the machines are unavailable
			}
			catch { }

			// Extract all the successful backup jobs from the site connections
			var backupJobs =

				from task
				in taskResponses
				where task.Exception == null
				where task.Result.StatusCode == HttpStatusCode.OK
				from response
				in task.Result.Response
				from backupJob
				in response.BackupJobs
				select
					BackupJobService.PatchMissingLastFinishedRun(backupJob);

			// Get a complete list of site backup jobs
			var jobs = from job in BackupJobsService.GetBackupJobs().Select(job => BackupJobService.PatchMissingLastFinishedRun(job)).Concat(backupJobs)
					   orderby SiteIdToSiteName(service, job.SiteId), job.MachineName
					   select job;

			// jobs joins the local BackupJobsService jobs with the remote ones, ordered by site
			// name and then machine name. Because the query is deferred, each section that reads
			// it runs the concat, the SiteIdToSiteName lookups and the ordering again.
			IHtml multisiteReports = GenerateH2Title(lsMultisiteReports);

			// Alerts from all sites
			if ((multisiteContent & 1u) == 1u)
			{
				// Only unsuspended jobs whose last finished run ended in errors or major warnings
				// are listed. Jobs whose machine LookupMachineForAnywhere cannot find drop out;
				// Item1 of the tuple is used as the machine and Item2 as its site.
				IHtml<TableRow> alertRows = Html.group<TableRow>(

					from job in jobs
					where (!job.Suspended) && ((job.LastFinishedRunStatus == BackupReportStatus.Errors) || (job.LastFinishedRunStatus == BackupReportStatus.MajorWarnings))
					from tuple in service.LookupMachineForAnywhere(MachineId.UnsafeFromString(job.MachineId))
					select GenerateAlertRowWithSite(job, tuple.Item2));

				// When no row was produced, an italic "No alerts" note takes the place of the
				// table, and its headings are left out as well.
				IElement<Any> alertsContent =
					((IHtml)alertRows).IsEmpty
					? Html.em(Html.text(lsNoAlerts))
					: Html.Class
					(
						Html.table(Html.group(
							AlertTableHeadingsWithSite()
							, alertRows
							))
						.Attr("width", "100%")
						.Attr("cellpadding", "5")
						.Attr("cellspacing", "0")
						, "box"
					);
				
				IHtml alerts = GenerateH3Title(lsMultisiteAlerts);
				alerts = Html.group(new[] { alerts, alertsContent, EmptyLine() });

				// Non-contactable machines		
				IHtml<TableRow> nonContactableRows = Html.group<TableRow>(

					from id in nonContactableIDs
					from tuple in service.LookupMachineForAnywhere(id)
					orderby SiteIdToSiteName(service, tuple.Item2.SiteId), tuple.Item1.MachineName
					select GenerateNonContactableMachineRow(tuple.Item1, tuple.Item2));

				// As with alerts, an empty set of rows shows the no-machines note instead of a
				// table.
				IElement<Any> nonContactableContent =
					((IHtml) nonContactableRows).IsEmpty
					? Html.em(Html.text(lsNoMachines))
					: Html.Class
					(
						Html.table(Html.group(
							NonContactableComputersTableHeadings()
							, nonContactableRows
							))
						.Attr("width", "100%")
						.Attr("cellpadding", "5")
						.Attr("cellspacing", "0")
						, "box"
					);


				IHtml nonContactable = GenerateH3Title(LocalizedEnums.ToString(LangEnum.Non_Contactable_Machines));
				nonContactable = Html.group(new[] { nonContactable, nonContactableContent, EmptyLine() });

				// The alerts and non-contactable sections are added after the H2 title, in that
				// order.
				multisiteReports = Html.group(new[] { multisiteReports, alerts, nonContactable });
			}

			if ((multisiteContent & 2u) == 2u)
			{
				BackupJobsService.FilterJobs(BackupJobResponseFormat.Last24Hours, jobs);
			}

			// Last status of all jobs
			if ((multisiteContent & 4u) == 4u)
			{
				// Only jobs that FilterJobs keeps for BackupJobResponseFormat.Enabled are listed,
				// and they are ordered again here by site name and machine name taken from the
				// lookup tuple.
				IHtml<TableRow> jobRows = Html.group<TableRow>(

					from job in BackupJobsService.FilterJobs(BackupJobResponseFormat.Enabled, jobs)
					from tuple in service.LookupMachineForAnywhere(MachineId.UnsafeFromString(job.MachineId))
					orderby tuple.Item2.SiteName.ToString(), tuple.Item1.MachineName.ToString()
					select GenerateJobRowWithSite(job, tuple.Item1, tuple.Item2));

				IElement<Any> jobsContent =
					((IHtml)jobRows).IsEmpty
					? Html.em(Html.text(lsNoMachines))
					: Html.Class
					(
						Html.table(Html.group(
							   JobsTableHeadingsWithSite()
							   , jobRows
							))
						.Attr("width", "100%")
						.Attr("cellpadding", "5")
						.Attr("cellspacing", "0")
						, "box"
					);


				IHtml lastStatus = GenerateH3Title(lsLastStatusOfAllJobs);
				lastStatus = Html.group(new[] { lastStatus, jobsContent, EmptyLine() });

				multisiteReports = Html.group(new[] { multisiteReports, lastStatus });
			}

			// Contains at least the H2 title whenever any flag is set, even if no section flag
			// matched.
			return multisiteReports;
		}

		/// <summary>
		/// Starts one REST GET for the full backup job list of each contactable machine and returns
		/// the tasks without waiting for them. Machines for which LookupRestClient yields no client
		/// are skipped.
		/// </summary>
		private Task<HttpResponse<BackupJobsResponse>>[] GetMultiSiteReportBackupJobTasks(WebService service, IEnumerable<MachineId> contactableIDs)
		{
			EventLog.LogEvent(EventLevel.DebugVerbose, "GetMultiSiteReportBackupJobTasks", "Invoking Method", "Entering method call");
			try 
			{
				// The normal path. If it throws, the catch repeats the same work one step at a
				// time so that the log records which step and which machine failed.
				return
					(from id in contactableIDs
					 from client in service.LookupRestClient(id)
					 select client.Get<BackupJobsResponse>(BackupJobsService.Link(id, BackupJobResponseFormat.Full).Uri)).ToArray();
			}
			catch(Exception linqExc)
			{
				// In the fallback, each failing step is logged at Minor level and rethrown.
				// GenerateMultiSiteReports does not catch it, so the exception reaches
				// SendNotification, and CheckAndSendNotifications logs it there.
				var js = new JavaScriptSerializer();
				MachineId[] contactableIDArray = null;
				string contactableStr = null;
				try
				{
					contactableIDArray = contactableIDs.ToArray();
				}
				catch(Exception e)
				{
					EventLog.LogError(this, ErrorLevel.Minor, "GetMultiSiteReportBackupJobTasks", "Unable to convert ContactableIDs to array", e);
				}
				try
				{
					contactableStr = js.Serialize(contactableIDArray);
				}
				catch
				{
					contactableStr = "<Error serializing contactableIDs enumeration>";
				}

				EventLog.LogError(this,ErrorLevel.Minor,"GetMultiSiteReportBackupJobTasks",String.Format("Linq Query Failure for ContactableIDs {0}",contactableStr),linqExc);

				// A client is added only when the Maybe has a value, which matches the filtering
				// done by the query above.
				var clientList = new List<AsyncRestClient>();
				foreach(MachineId machineId in contactableIDArray)
				{
					try
					{
						Maybe<AsyncRestClient> clientMaybe = service.LookupRestClient(machineId);
						if( clientMaybe.HasValue )
						{
							clientList.Add(clientMaybe.OrDefault());
						}
					}
					catch(Exception e)
					{
						EventLog.LogError(this, ErrorLevel.Minor, "GetMultiSiteReportBackupJobTasks", String.Format("Error getting clients for MachineId {0} from amongst MachineIds {1}",machineId,contactableStr), e);
						throw;
					}
				}
				AsyncRestClient[] clientArray;
				try
				{
					clientArray = clientList.ToArray();
				}
				catch(Exception e)
				{
					EventLog.LogError(this, ErrorLevel.Minor, "GetMultiSiteReportBackupJobTasks", String.Format("Error converting client AsyncRestClient List to array for ClientList {0}",js.Serialize(clientList)), e);
					throw;
				}
				// Builds each request from client.MachineId, not from the id list, so the tasks
				// follow the order of the clients that were found.
				var taskList = new List<Task<HttpResponse<BackupJobsResponse>>>();

				foreach( AsyncRestClient client in clientArray )
				{
					try
					{
						taskList.Add(client.Get<BackupJobsResponse>(BackupJobsService.Link(client.MachineId, BackupJobResponseFormat.Full).Uri));
					}
					catch(Exception e)
					{
						EventLog.LogError(this, ErrorLevel.Minor, "GetMultiSiteReportBackupJobTasks", String.Format("Error getting BackupJobsResponse for AsyncRestClient {0} in AsyncRestClient[] {1}",js.Serialize(client),js.Serialize(clientArray)), e);
						throw;
					}
				}
				try
				{
					return taskList.ToArray();
				}
				catch(Exception e)
				{
					EventLog.LogError(this, ErrorLevel.Minor, "GetMultiSiteReportBackupJobTasks", String.Format("Error in tasks.ToArray() for AsyncRestClient[] {0} and Tasks {1}",js.Serialize(clientArray),js.Serialize(taskList)), e);
					throw;
				}
			}
		}

		#region Style for text

		private IHtml EmptyLine()
		{
			// The "&nbsp;" text relies on Html.text passing the entity through. The same text is
			// used as spacing after titles and images.
			return Html.div(Html.text("&nbsp;"));
		}

		#endregion

		#region Images for the email

		/// <summary>
		/// InstallationPath is followed directly by "imgs" with nothing inserted between them.
		/// SendNotification also passes this path as the mail's InlineImageBasePath.
		/// </summary>
		private string ImagePath { get { return String.Format(@"{0}imgs", BasicPreferences.GetInstance().InstallationPath); } }

		/// <summary>
		/// Joins ImagePath and the file name with "/" and then turns every backslash into a forward
		/// slash. For example, C:\App\imgs plus error.png gives C:/App/imgs/error.png.
		/// </summary>
		IElement<Any> Image(string filename)
		{
			return Html.img(String.Format(@"{0}/{1}", ImagePath, filename).Replace("\\", "/"));
		}

		/// <summary>
		/// Icons are fixed at 16x16 and followed by a non-breaking space so the status text that
		/// comes next does not touch the icon.
		/// </summary>
		IHtml Image16x16WithSpace(string filename)
		{
			return Html.group(
				Image(filename).Attr("width", "16").Attr("height", "16"), Html.text("&nbsp;")
			);
		}

		IHtml ImageError()
		{
			return Image16x16WithSpace("error.png");
		}
		IHtml ImageWarning()
		{
			return Image16x16WithSpace("warning.png");
		}
		IHtml ImageMinorWarning()
		{
			return Image16x16WithSpace("minorWarning.png");
		}
		IHtml ImageSuccess()
		{
			return Image16x16WithSpace("success.png");
		}
		IHtml ImageCancel()
		{
			return Image16x16WithSpace("cancel.png");
		}
		IHtml ImageInfo()
		{
			return Image16x16WithSpace("info.png");
		}
		IHtml ImageMoreInfo()
		{
			return Image16x16WithSpace("magnify.png");
		}
		/// <summary>
		/// Critical and UltraCritical share the error icon. Severities not listed return an empty
		/// span, so callers always get an element.
		/// </summary>
		IHtml Image(BackupConditionSeverity severity)
		{
			switch (severity)
			{
				case BackupConditionSeverity.Critical:
					return ImageError();

				case BackupConditionSeverity.Information:
					return ImageInfo();

				case BackupConditionSeverity.MajorWarning:
					return ImageWarning();

				case BackupConditionSeverity.MinorWarning:
					return ImageMinorWarning();

				case BackupConditionSeverity.UltraCritical:
					return ImageError();
			}
			return Html.span(Html.text(""));
		}
		/// <summary>
		/// Statuses not listed, such as None, return an empty span instead of an icon.
		/// </summary>
		IHtml Image(BackupReportStatus status)
		{
			switch (status)
			{
				case BackupReportStatus.Cancelled:
					return ImageCancel();

				case BackupReportStatus.Errors:
					return ImageError();

				case BackupReportStatus.MajorWarnings:
					return ImageWarning();

				case BackupReportStatus.MinorWarnings:
					return ImageMinorWarning();

				case BackupReportStatus.Success:
					return ImageSuccess();
			}
			return Html.span(Html.text(""));
		}
		/// <summary>
		/// Ok maps to success, CentralAdminNotLicensed to a warning, and every connection or
		/// authorisation failure to the error icon.
		/// </summary>
		IHtml Image(MachineStatus status)
		{
			switch (status)
			{
				case MachineStatus.Ok:
					return ImageSuccess();

				case MachineStatus.CentralAdminNotLicensed:
					return ImageWarning();

				case MachineStatus.Unauthorized:
				case MachineStatus.Unreachable:
				case MachineStatus.NameResolutionFailure:
				case MachineStatus.ConnectFailure:
				case MachineStatus.ReceiveFailure:
				case MachineStatus.SendFailure:
				case MachineStatus.TrustFailure:
				case MachineStatus.SecureChannelFailure:
				case MachineStatus.UnknownMachineId:
				case MachineStatus.OtherWebException:
				case MachineStatus.OtherServiceException:
				case MachineStatus.OtherError:
				case MachineStatus.TunnelNotConnected:
					return ImageError();

				case MachineStatus.Unknown: // sites are initialized to this state so that in the email notifications they don't look broken
					break;
			}
			return Html.span(Html.text(""));
		}

		#endregion


		/// <summary>
		/// Acts as a horizontal rule: a full-width table whose single cell is one pixel high with a
		/// light grey background.
		/// </summary>
		private IHtml<Any> GenerateHR()
		{
			// outer table with border/bgcolor wrapping inner table with width 100% and no styling
			return
				Html.table(
					Html.tr(
						Html.td(Html.text("")))
						.Attr("height", "1")
						.Attr("bgcolor", "lightgrey"))
					.Attr("width", "100%")
					.Attr("cellpadding", "0")
					.Attr("cellspacing", "0");
						
		}

		/// <summary>
		/// A section heading made as a full-width one-cell table using the sectionHeading CSS class
		/// from the css string.
		/// </summary>
		private IHtml GenerateH3Title(string title)
		{
			return
				Html.table(
					Html.tr(
						Html.td(
							Html.span(Html.text(title)).Class("sectionHeading")
						)
					)
				).Attr("width", "100%")
				.Attr("cellpadding", "5")
				.Attr("cellspacing", "0");
		}

		/// <summary>
		/// A larger heading in the statusHeaderBold class, followed by the rule and a
		/// non-breaking-space spacer.
		/// </summary>
		private IHtml GenerateH2Title(string title)
		{
			IHtml top =
				Html.table(
					Html.tr(
						Html.td(
							Html.span(Html.text(title)).Class("statusHeaderBold")
						)
					)
				).Attr("width", "100%")
				.Attr("cellpadding", "5")
				.Attr("cellspacing", "0");

			return Html.group(top, GenerateHR(), Html.text("&nbsp;"));
		}

		/// <summary>
		/// Top banner of each email: a title row spanning both columns, then a row with the current
		/// local time in the "f" (full date, short time) format on the left and the version text on
		/// the right.
		/// </summary>
		private IHtml GenerateReportTitle(string title)
		{
			IElement<TableRow> cell = Html.tr(Html.td(Html.text(title)).Class("reportHeading").Attr("colspan", "2")).Class("reportHeader");

			IElement<TableRow> noJobs = Html.tr(Html.group(
				Html.td(Html.text(DateTimeEx.Now.ToString("f"))).Class("sectionHeading")
				, Html.td(Html.text(String.Format(lsBAMMVersion, BasicPreferences.GetInstance().VersionNumber))).Class("sectionHeading").Attr("align", "right")
				)
			);

			IElement<Any> top =
				Html.table(Html.group(
					cell
					, noJobs
				)).Attr("width", "100%")
				.Attr("cellpadding", "10")
				.Attr("cellspacing", "0");

			return Html.group(top, GenerateHR(), Html.text("&nbsp;"));
		}

		/// <summary>
		/// Wan email body: a summary table of all sites sorted by name, then the multisite sections
		/// when GenerateMultiSiteReports returns any. The summary table is rendered even when there
		/// are no sites, leaving only its headings.
		/// </summary>
		private IElement<Body> GenerateWanBody()
		{
			var service = WebService.Instance;

			IHtml<TableRow> siteRows = Html.group<TableRow>(
				from siteInfo in service.ListSites(true).ToList()
				orderby siteInfo.SiteName.ToString()
				select GenerateSiteRow(siteInfo));

			IHtml result = Html.group(
				GenerateReportTitle(Subject)
				, GenerateH3Title(lsSummaryOfAllSites)
				, Html.Class(
					Html.table(Html.group(
						SiteTableHeadings()
						, siteRows
						))
					.Attr("width", "100%")
					.Attr("cellpadding", "5")
					.Attr("cellspacing", "0")
					, "box")
				, EmptyLine());

			// This pings machines and sites again and waits for remote job lists, so building a
			// wan body takes as long as the slowest reply.
			IHtml multisiteReports = GenerateMultiSiteReports(service);
			if (multisiteReports != null)
			{
				result = Html.group(result, multisiteReports);
			}

			return Html.body(result);
		}

		/// <summary>
		/// The heading holds the severity icon and its localized name. Below it comes a link whose
		/// text is "BA" plus the condition code (for example, code 1234 gives "BA1234") and whose
		/// target is condition.Url, followed by the description.
		/// </summary>
		private IHtml GenerateBackupConditionHtml(BackupCondition condition)
		{
			return Html.group(
				Html.h3(Html.group(
					Image(condition.Severity),
					Html.text(LocalizedEnums.ToString(condition.Severity))
					)).Attr("color", "red")
					,
					Html.p(
						Html.group(
							Html.href(Html.a(Html.text(String.Format("BA{0}", condition.Code))), condition.Url),
							Html.text(" "),
							Html.text(condition.Description)
					))
			);

		}

		/// <summary>
		/// Alert row for the multisite table. Its site column shows the localized local-site label
		/// when the site name is empty.
		/// </summary>
		private IElement<TableRow> GenerateAlertRowWithSite(BackupJob backupJob, SiteInfo si)
		{
			// Null conditions are skipped, and only those at or above MajorWarning in the enum's
			// numeric order are kept, listed with the highest value first.
			IHtml conditions =
				Html.ul(Html.group
				(
					from backupCondition
					in backupJob.LastFinishedRunConditions
					where backupCondition != null && backupCondition.Severity >= BackupConditionSeverity.MajorWarning
					orderby backupCondition.Severity descending
					select
						Html.li(
							GenerateBackupConditionHtml(backupCondition)
						)
				));

			// A missing LastSuccessfulStartDateTime becomes the localized "Never".
			var lastSuccessMaybe = backupJob.LastSuccessfulStartDateTime.ToMaybe();
			var lastSuccessStr = lastSuccessMaybe.Select(dt => dt.ToString()).FromMaybe(LocalizedEnums.ToString(LangEnum.Never));

			return Html.tr(Html.group(
				Html.td(Html.text((string)si.SiteName == String.Empty ? LocalizedEnums.ToString(LangEnum.Local_Site) : (string)si.SiteName)).Class("box")
				, Html.td(Html.text(backupJob.MachineName)).Class("box")
				, Html.td(Html.text(backupJob.Name)).Class("box")
				, Html.td(Html.text(backupJob.PrineRexVersion)).Class("box")
				, Html.td(conditions).Class("box")
				, Html.td(Html.text(lastSuccessStr)).Class("box")
				)).Class("box");
		}

		/// <summary>
		/// For a stalled job, a TaskInProgressSignificantly condition is appended to the job's own
		/// condition list, so the list is changed in place. The condition has UltraCritical severity,
		/// so it passes the &gt;= MajorWarning filter below.
		/// </summary>
		private IElement<TableRow> GenerateAlertRow(BackupJob backupJob)
		{
            if (backupJob.Stalled)
            {
                backupJob.LastFinishedRunConditions.Add(new BackupCondition { Code = (int)WelmeVio.BA.BackupReporting.BackupConditionEnum.TaskInProgressSignificantly, Description = WelmeVio.BA.BackupReporting.BackupConditionData.ToErrorTitle(WelmeVio.BA.BackupReporting.BackupConditionEnum.TaskInProgressSignificantly),Severity=BackupReporting.BackupConditionSeverity.UltraCritical });
            }

			IHtml conditions = 
				Html.ul(Html.group
				(
					from backupCondition 
					in backupJob.LastFinishedRunConditions 
					where backupCondition.Severity >= BackupConditionSeverity.MajorWarning
					orderby backupCondition.Severity descending
					select 
						Html.li(
							GenerateBackupConditionHtml(backupCondition)
						)
				));

			var lastSuccessMaybe = backupJob.LastSuccessfulStartDateTime.ToMaybe();
			var lastSuccessStr = lastSuccessMaybe.Select(dt=>dt.ToString()).FromMaybe(LocalizedEnums.ToString(LangEnum.Never));

            return Html.tr( Html.group(
                Html.td(Html.text(backupJob.MachineName)).Class("box")
                , Html.td(Html.text(backupJob.Name)).Class("box")
                , Html.td(Html.text(backupJob.PrineRexVersion)).Class("box")
                , Html.td(conditions).Class("box")
                , Html.td(Html.text(lastSuccessStr)).Class("box")
                )).Class("box");
		}

		private IElement<TableRow> AlertTableHeadingsWithSite()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Site))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Computer))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Job))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.PrineRex_Version))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Alerts_Col_Alert_Errors))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Alerts_Col_Last_Successful))).Class("box")
				)).Class("reportHeader");
		}

		/// <summary>
		/// The heading sets must keep the same column order as the row builders that go with them:
		/// AlertTableHeadings with GenerateAlertRow, ComputersTableHeadings with
		/// GenerateMachineRow, NonContactableComputersTableHeadings with
		/// GenerateNonContactableMachineRow, and JobsTableHeadingsWithSite with
		/// GenerateJobRowWithSite.
		/// </summary>
		private IElement<TableRow> AlertTableHeadings()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Computer))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Job))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.PrineRex_Version))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Alerts_Col_Alert_Errors))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Alerts_Col_Last_Successful))).Class("box")
				)).Class("reportHeader");
		}

		private IElement<TableRow> ComputersTableHeadings()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Computer))).Class("box")

			   , Html.th(Html.text(LocalizedEnums.ToString(LangEnum.PrineRex_Version))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.ShowJobMOnitor_Status))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Last_Contacted))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Enabled_Jobs))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Job_Status))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Comment))).Class("box")
				)).Class("reportHeader");
		}

		private IElement<TableRow> NonContactableComputersTableHeadings()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Site))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Computer))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.ShowJobMOnitor_Status))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Grid_Col_Last_Contacted))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.PrineRex_Version))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Host))).Class("box")
				)).Class("reportHeader");
		}


		private IElement<TableRow> JobsTableHeadingsWithSite()
		{
			return Html.tr(Html.group(
				Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Site))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.Machines_Col_Computer))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.All_Jobs))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Last_Backup))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Started))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Duration))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Next_Backup))).Class("box")
				, Html.th(Html.text(LocalizedEnums.ToString(LangEnum.BackupJobs_Col_Current_Status))).Class("box")
			)).Class("reportHeader");
		}

		/// <summary>
		/// One row per enabled job in the last-status section, with the last run's icon and status,
		/// start time, duration, next run time, and the current activity.
		/// </summary>
		private IElement<TableRow> GenerateJobRowWithSite(BackupJob job, MachineInfo mi, SiteInfo si)
		{
			string lastRunTime;
			var lastRunTimeMaybe = job.LastRunStartDateTime.ToMaybe();
			lastRunTime = lastRunTimeMaybe.Select(dt => dt.ToString()).FromMaybe(LocalizedEnums.ToString(LangEnum.Never));

			string nextRunTime = job.NextBackupTime.ToString();

			string currentlyRunning = "";
			// OverallStatus is compared as plain strings. CancelPending, Running and Queued get
			// their own localized text, and any other value, null included, shows the not-run
			// text.
			if (job.OverallStatus == "CancelPending")
			{
				currentlyRunning = LocalizedEnums.ToString(LangEnum.ShowJobMOnitor_Cancellation_Pending);
			}
			else if (job.OverallStatus == "Running")
			{
				currentlyRunning = LocalizedEnums.ToString(LangEnum.Running);
			}
			else if (job.OverallStatus == "Queued")
			{
				currentlyRunning = LocalizedEnums.ToString(LangEnum.Queued);
			}
			else
			{
				currentlyRunning = LocalizedEnums.ToString(LangEnum.BackupJobs_Not_Run);
			}
			return Html.tr(Html.group(
				Html.td(Html.text((string)si.SiteName == String.Empty ? LocalizedEnums.ToString(LangEnum.Local_Site) : (string)si.SiteName)).Class("box")
				, Html.td(Html.text(job.MachineName)).Class("box")
				, Html.td(Html.text(job.Name)).Class("box")
				, Html.td(
					Html.group(
						Image(job.LastRunStatus),
						Html.text(LocalizedEnums.ToString(job.LastRunStatus)))
				).Class("box")
				, Html.td(Html.text(job.LastRunStatus == BackupReportStatus.None ? "" : lastRunTime)).Class("box")
				, Html.td(Html.text(job.LastRunDuration.ToString())).Class("box")
				, Html.td(Html.text(nextRunTime)).Class("box")
				, Html.td(Html.text(currentlyRunning)).Class("box")
			)).Class("box");
		}

		/// <summary>
		/// Last contact shows "Never" for both null and DateTime.MinValue. Otherwise the value is
		/// converted to local time.
		/// </summary>
		private IElement<TableRow> GenerateNonContactableMachineRow(MachineInfo mi, SiteInfo si)
		{
			var lastContacted = (DateTime?)mi.LastContacted;
			var lastContactedStr = lastContacted != null && lastContacted != DateTime.MinValue ? ((DateTime)lastContacted).ToLocalTime().ToString() : LocalizedEnums.ToString(LangEnum.Never);

			return Html.tr(Html.group(
				Html.td(Html.text((string)si.SiteName == String.Empty ? LocalizedEnums.ToString(LangEnum.Local_Site) : (string)si.SiteName)).Class("box"),
				Html.td(Html.text((string)mi.MachineName)).Class("box")
				, Html.td(Html.text(LocalizedEnums.ToString((MachineStatus)mi.MachineStatus))).Class("box")
				, Html.td(Html.text(lastContactedStr)).Class("box")
				, Html.td(Html.text((string)mi.PrineRexVersion)).Class("box")
				, Html.td(Html.text((string)mi.Hostname)).Class("box")
				)).Class("box");
		}


		/// <summary>
		/// Machine row in the single-site computers table. NumEnabledJobs and JobsStatusSummary are
		/// read through .Get, and the summary is formatted as ReportRowType.Machine, so the
		/// no-scheduled-job text carries no count.
		/// </summary>
		private IElement<TableRow> GenerateMachineRow(MachineInfo mi)
		{
			var lastContacted = (DateTime?)mi.LastContacted;
			var lastContactedStr = lastContacted != null && lastContacted != DateTime.MinValue ? ((DateTime)lastContacted).ToLocalTime().ToString() : LocalizedEnums.ToString(LangEnum.Never);

			return Html.tr(Html.group(
				Html.td(Html.text((string)mi.MachineName)).Class("box")

				, Html.td(Html.text((string)mi.PrineRexVersion)).Class("box")
				, Html.td(
					Html.group(
						Image((MachineStatus)mi.MachineStatus),
						Html.text(LocalizedEnums.ToString((MachineStatus)mi.MachineStatus)))
				).Class("box")
				, Html.td(Html.text(lastContactedStr)).Class("box")
				, Html.td(Html.text(mi.NumEnabledJobs.Get.ToString())).Class("box")
				, Html.td(FormatStatusSummary(mi.JobsStatusSummary.Get, ReportRowType.Machine)).Class("box")
				, Html.td(Html.text((string)mi.Comment)).Class("box")
				)).Class("box");
		}

		/// <summary>
		/// For another site, LookupSite yields that site's info, which is enumerated for its
		/// machines. An unknown site gives an empty sequence.
		/// </summary>
		private IEnumerable<MachineInfo> MachineList(bool includeLocal)
		{
			// Machine info is only available for local ws plus current or network ws. The jobs that belong to sub machines are not!
			// So if we're in bammgm we can list all machines here, but if in bamm then we should return an empty list when asked for
			// anything other than the local ws
			if (SiteId.IsThisSite())
			{
				return WebService.Instance.ListMachines(includeLocal).Where(m => m.IsBackupCareTrialOrBeta);
			}
			else
			{
				return 
					from si in WebService.Instance.LookupSite(SiteId)
					from mi in si
					where mi.IsBackupCareTrialOrBeta
					select mi;
			}
		}
		/// <summary>
		/// Single-site email body: an alerts table built from the jobs fetched from each machine,
		/// then a table of all machines. Both sections are headed with service.SiteName.
		/// </summary>
		private IElement<Body> GenerateSiteBody()
		{
			var service = WebService.Instance;

			// The request list excludes the local machine. When the report is for this site, the
			// local jobs are added below from BackupJobsService.GetBackupJobs instead.
			var taskResponses = GetSiteReportBackupJobTasks(service);
			try
			{
				Task.WaitAll(taskResponses); // Tasks are expected to fail if the machines are unavailable
			}
			catch { }

			// Only completed tasks with no exception and an HTTP OK status give jobs. Each job
			// goes through PatchMissingLastFinishedRun before alerts are filtered on
			// LastFinishedRunStatus and LastFinishedRunConditions.
			var jobsHere =
				from task
				in taskResponses
				where task.Exception == null
				where task.Result.StatusCode == HttpStatusCode.OK
				from response
				in task.Result.Response
				from backupJob
				in response.BackupJobs
				select
					BackupJobService.PatchMissingLastFinishedRun(backupJob);

			// Alerts (BackupJobs who have either failed or have a worse condition.
			IHtml<TableRow> alertRows = Html.group<TableRow>(
				from job
				in (
					SiteId.IsThisSite()
					? jobsHere.Concat(BackupJobsService.GetBackupJobs())
					: jobsHere
				)
				where (!job.Suspended) && 
				(
					(job.LastFinishedRunStatus == BackupReportStatus.Errors) || 
					(job.LastFinishedRunStatus == BackupReportStatus.MajorWarnings) ||
					job.LastFinishedRunConditions.Any(c => c.Severity >= BackupConditionSeverity.MajorWarning || job.Stalled)
				)
				orderby job.MachineName
				select GenerateAlertRow(job));

			// As in the wan report, an empty alert set shows the "No alerts" note instead of a
			// table.
			IElement<Any> alerts =
				((IHtml)alertRows).IsEmpty
				? Html.em(Html.text(lsNoAlerts))
				: Html.Class(
					Html.table(Html.group(
						AlertTableHeadings()
						, alertRows
						))
					.Attr("width", "100%")
					.Attr("cellpadding", "5")
					.Attr("cellspacing", "0")
					, "box");

			// Using LINQ over the machine info might throw an exception: "An exception occurred while enumerating the result of a query. InnerException: ObjectDisposedException". So convert to an explicit list:
			var machineList = MachineList(includeLocal: true).ToList();

			// The computers table is always rendered, with headings only when the site has no
			// machines.
			IElement<Any> computers =
				Html.Class(
					Html.table(Html.group(
						   ComputersTableHeadings()
						   , Html.group<TableRow>(
							 from machine in machineList
							 orderby machine.MachineName
							 select GenerateMachineRow(machine)
							)
						))
						.Attr("width", "100%")
						.Attr("cellpadding", "5")
						.Attr("cellspacing", "0")
						, "box"
						);

			// Sections are combined in this order: banner, alerts heading, alerts, spacer,
			// computers heading, computers table.
			IHtml result = Html.group(
				GenerateReportTitle(Subject)
				, GenerateH2Title(string.Format(lsAlertsHeading, service.SiteName))
				, alerts
				, EmptyLine()
				, GenerateH2Title(string.Format(lsComputersHeading, service.SiteName))
				, computers);

			return Html.body(result);
		}

		/// <summary>
		/// Same pattern as GetMultiSiteReportBackupJobTasks, but the clients come from each
		/// MachineInfo through GetRestClient and remote machines only are queried. On failure it
		/// logs each step and rethrows.
		/// </summary>
		private Task<HttpResponse<BackupJobsResponse>>[] GetSiteReportBackupJobTasks(WebService service)
		{
			EventLog.LogEvent(EventLevel.DebugVerbose, "GetSiteReportBackupJobTasks", "Invoking Method", "Entering method call");
			try {
				return
					(from machineInfo
						in MachineList(includeLocal: false)
					 let machineClient = machineInfo.GetRestClient()
					 select machineClient.Get<BackupJobsResponse>(BackupJobsService.Link(machineInfo.MachineId.Get, BackupJobResponseFormat.Full).Uri)).ToArray();
			}
			catch(Exception linqExc)
			{
				// MachineList is called again here, so the fallback works on a fresh enumeration,
				// not on the one whose query failed.
				IEnumerable<MachineInfo> machineList = MachineList(includeLocal: false);
				MachineInfo[] machineArray;
				var js = new JavaScriptSerializer();
				string machineListString = null;
				try
				{
					machineListString = js.Serialize(machineList);
				}
				catch
				{
					machineListString = "<Error serializing Machine List>";
				}

				EventLog.LogError(this, ErrorLevel.Minor, "GetSiteReportBackupJobTasks", String.Format("Linq Query Failure for MachineList {0}",machineListString), linqExc);

				try
				{
					machineArray = machineList.ToArray();
				}
				catch(Exception e)
				{
					EventLog.LogError(this, ErrorLevel.Minor, "GetSiteReportBackupJobTasks", "Error converting machineList to array", e);
					throw;
				}

				
				var taskList = new List<Task<HttpResponse<BackupJobsResponse>>>();
				foreach(MachineInfo machineInfo in machineArray)
				{
					try
					{
						taskList.Add(machineInfo.GetRestClient().Get<BackupJobsResponse>(BackupJobsService.Link(machineInfo.MachineId.Get,BackupJobResponseFormat.Full).Uri));
					}
					catch(Exception e)
					{
						EventLog.LogError(this,ErrorLevel.Minor, "GetSiteReportBackupJobTasks", String.Format("Error getting BackupJobsResponse collection for MachineInfo {0} in MachineInfo[] {1}, and Tasks {2}", js.Serialize(machineInfo), js.Serialize(machineArray), js.Serialize(taskList)), e);
						throw;
					}
				}
				try
				{
					return taskList.ToArray();
				}
				catch(Exception e)
				{
					EventLog.LogError(this,ErrorLevel.Minor,"GetSiteReportBackupJobTasks", String.Format("Error converting Tasks to Array for MachineInfo[] {0}, and Tasks {1}", js.Serialize(machineArray), js.Serialize(taskList)), e);
					throw;
				}
			}


		}


		/// <summary>
		/// Builds the wan subject. Sites whose status is TunnelNotConnected count only as not
		/// contactable, and every other site is placed in one bucket by its machines' status
		/// summary.
		/// </summary>
		private string generateWanTitle(List<SiteInfo> sitesList)
		{
			int notContactable = 0;
			int withErrors = 0;
			int withWarnings = 0;
			int ok = 0;

			string title = lsEmailSubjectPrefix;

			// With no sites at all, the subject is just the prefix followed by the no-sites text,
			// and no counts are added.
			if (sitesList.Count == 0)
			{
				title += lsEmailSubjectNoSitesRegistered;
				return title;
			}

			foreach (SiteInfo curSiteInfo in sitesList)
			{
				if ((MachineStatus)curSiteInfo.MachineStatus == MachineStatus.TunnelNotConnected)
				{
					notContactable++;
				}
				else
				{
					var statusDict = curSiteInfo.MachinesStatusSummary;
					updateEmailTitleStats(statusDict, ref withErrors, ref withWarnings, ref ok);
				}
			}
			return generateEmailTitle(title, notContactable, withErrors, withWarnings, ok, lsSite, lsSites);
		}

		/// <summary>
		/// Builds the single-site subject in the same way, counting machines by their job status
		/// summary. For example, a site named A with three healthy machines gives "MultiSite
		/// Manager: Site A - 3 Machines OK".
		/// </summary>
		private string generateSiteTitle(List<MachineInfo> machineList, string siteName)
		{
			int notContactable = 0;
			int withErrors = 0;
			int withWarnings = 0;
			int ok = 0;

			string title = lsEmailSubjectPrefix + string.Format(lsSiteSubjectInfix, siteName);

			if (machineList.Count == 0)
			{
				title += lsEmailSubjectNoMachinesRegistered;
				return title;
			}

			foreach (MachineInfo curMachineInfo in machineList)
			{
				if ((MachineStatus)curMachineInfo.MachineStatus == MachineStatus.TunnelNotConnected)
				{
					notContactable++;
				}
				else
				{
					var statusDict = curMachineInfo.JobsStatusSummary.Get;
					updateEmailTitleStats(statusDict, ref withErrors, ref withWarnings, ref ok);
				}
			}
			return generateEmailTitle(title, notContactable, withErrors, withWarnings, ok, lsMachine, lsMachines);
		}

		/// <summary>
		/// Puts one site or machine into exactly one bucket. Any error count above 0 means errors;
		/// otherwise a major or minor warning count above 0 means warnings; otherwise ok. For
		/// example, {Errors:0, MinorWarnings:3} counts as a warning.
		/// </summary>
		private void updateEmailTitleStats(IDictionary<BackupReportStatus, int> statusDict
			, ref int withErrors, ref int withWarnings, ref int ok)
		{

			int err;
			if (statusDict.TryGetValue(BackupReportStatus.Errors, out err) && err > 0)
			{
				withErrors = withErrors + 1;
				return;
			}

			int count;
			if (statusDict.TryGetValue(BackupReportStatus.MajorWarnings, out count) && count > 0)
			{
				withWarnings = withWarnings + 1;
			}
			else if (statusDict.TryGetValue(BackupReportStatus.MinorWarnings, out count) && count > 0)
			{
				withWarnings = withWarnings + 1;
			}
			else
			{
				ok = ok + 1;
			}
		}

		/// <summary>
		/// Adds the four counts in a fixed order: not contactable, errors, warnings, OK. Zero
		/// counts are left out.
		/// </summary>
		private string generateEmailTitle(string title, int notContactable, int withErrors, int withWarnings, int ok,
		string groupingSingle, string groupingPlural)
		{
			bool appendSeperator = false;
			title += appendTitleStat(lsEmailSubjectNotContactable, notContactable, ref appendSeperator, groupingSingle, groupingPlural);
			title += appendTitleStat(lsEmailSubjectErrors, withErrors, ref appendSeperator, groupingSingle, groupingPlural);
			title += appendTitleStat(lsEmailSubjectWarnings, withWarnings, ref appendSeperator, groupingSingle, groupingPlural);
			title += appendTitleStat(lsEmailSubjectOK, ok, ref appendSeperator, groupingSingle, groupingPlural);
			return title;
		}

		/// <summary>
		/// Returns an empty string for a count of 0. The ref flag makes every part after the first
		/// start with a comma.
		/// </summary>
		private string appendTitleStat(string statStr, int stat, ref bool appendSeperator,
			string groupingSingle, string groupingPlural)
		{
			string result = String.Empty;
			if (stat > 0)
			{
				if (appendSeperator)
					result += ",";
				else
					appendSeperator = true;

				// Example: for 2 sites with errors and 1 with warnings, the text "MultiSite
				// Manager:" becomes "MultiSite Manager: 2 Sites with errors, 1 Site with
				// warnings".
				result += String.Format(statStr, stat, stat == 1 ? groupingSingle : groupingPlural);
			}

			return result;
		}


		/// <summary>
		/// Places the css string inside a text/css style element, which SendNotification puts in
		/// the document head.
		/// </summary>
		private IHtml<HeadElement> GenerateStyle()
		{
			return Html.style(Html.text(css)).Attr(
				"type", "text/css");
		}

		/// <summary>
		/// Class names used by the rendering methods (box, reportHeader, reportHeading,
		/// sectionHeading, statusHeaderBold) must match rules in this stylesheet for the mail to
		/// look as intended.
		/// </summary>
		private readonly string css =
@".reportHeader { background-color: #505d6c; }
.reportHeading { color: white; font: 14pt Arial; font-weight: bold; }
.reportDest { color: white; font: 12pt Arial; }
.reportDestHeader { color: white; font: 12pt Arial; font-weight: bold; }

.sectionHeading { padding: 4px; }
td td.sectionHeading, span.sectionHeading { color: black; font: 12pt Tahoma; font-weight: normal; padding: 0 0 4px; }

.statusHeader { color: black; font: 10pt Arial; }
.statusHeaderBold { color: black; font: 20pt Arial; font-weight: normal; }
.statusHeaderHighlight { color: red; font: 10pt Arial; font-weight: bold; }

.popupLink { border-bottom: 4px solid; text-decoration:none; }

table { border-collapse: collapse; }
th { color: white; font: 8pt Arial; text-align: left; }
td { color: #333; font: 8pt Arial; }
.header { color: black; font: 8pt Arial; font-weight: bold; }
.selectionHeader { background-color: lightgrey }
.conditionLogHighlight { color: red; font-weight: bold; }
.box { border:1px black solid; }

.THESEareFORalexsPRETTYmediaREPORT {}

.text {
font-family: Arial;
font-size: 12px;
}

.redText {color: #FF0000}

.SmallText {font-size: 2px}

.graph {background-color: #E5E5E5;}

.graph td {
    font-family: arial, sans serif;
    font-size: 9pt;
}

.graph thead th {
    border-bottom: double 3px black;
    font-family: verdana, arial, sans serif;
    padding: 1em;
}

.graph tfoot td {
    border-top: solid 1px #999999;
    font-size: x-small;
    text-align: center;
    padding: 0.5em;
    color: #666666;
}

.bar {
    background-color: white;
    text-align: left;
    padding-right: 0.5em;
    width: 400px;
}

.bar div { 
    background-color: #339900;
    text-align: left;
    color: white;
    float: left;
    padding-top: 0;
    height: 1.5em;
}

body {
    background-color: white;
}
     
.linespacing {
                line-height: 16px;
                font-family: Arial, Helvetica, sans-serif;
                font-size: 10px;
                width: 455px;
}
.footerText {
                font-family: Arial, Helvetica, sans-serif;
                font-size: 8pt;
        }";

		#endregion


		/// <summary>
		/// Builds and sends one email. A test send skips the ping and adds the test marker to the
		/// subject. If SendMail returns false, an ApplicationException is thrown after the server
		/// has been disconnected.
		/// </summary>
		public void SendNotification(MailServer server, bool isTest)
		{
			if (!isTest)
			{
				var webservice = WebService.Instance;
				Task ping;
				// The ping follows the scope: all sites for wan, all machines when the site is
				// this one, otherwise only the configured site.
				if (scope == NotificationScope.wan)
				{
					EventLog.LogDebug(this,"SendNotification", "Pinging all sites");
					ping = webservice.PingAllSites();
				}
				else if (SiteId.IsThisSite())
				{
					EventLog.LogDebug(this, "SendNotification", "Pinging this site");
					ping = webservice.PingAllMachines();
				}
				else
				{
					EventLog.LogDebug(this, "SendNotification", string.Format("Pinging site {0}", SiteId));
					ping = webservice.PingSite(SiteId);
				}
				// Ping failures are ignored. The wait only makes sure statuses are as fresh as
				// possible before the subject counts are taken.
				ping.IgnoreExceptions().Wait();
				EventLog.LogDebug(this, "SendNotification", "Ping completed");
			}

			// The outer finally logs the server's communication log even when Connect itself
			// fails.
			try
			{
				EventLog.LogDebug(this, "SendNotification", "Connecting to server");
				server.Connect();
				EventLog.LogDebug(this, "SendNotification", "Connected to server");
				try
				{
					var mail = new MailContent();
					// The subject is computed before the body and from separate lookups, so counts
					// in the subject and tables in the body can differ if statuses change in
					// between.
					string subject =
						scope == NotificationScope.wan ? generateWanTitle(WebService.Instance.ListSites(true).ToList()) :
						generateSiteTitle(MachineList(includeLocal: true).ToList(), SiteIdToSiteName(WebService.Instance, SiteId));
					if (isTest)
						subject += " [" + lsTestSubject + "]";
					
					mail.Subject = subject;
					
					IElement<Body> body = scope == NotificationScope.wan ? GenerateWanBody() : GenerateSiteBody();
					IElement html = Html.html(Html.head(
						Html.group<HeadElement>(Html.title(Html.text(subject)), GenerateStyle())
					), body);
					// The HTML document is built with the subject as its title, and the mail body
					// is that document pretty-printed to a string.
					mail.HTMLBody = html.PrettyPrint().ToString();
					mail.InlineImageBasePath = ImagePath;

					var recipients = new MailRecipients(toAddresses);
					EventLog.LogDebug(this, "SendNotification", "Sending mail");
					// A false return counts as failure and becomes an exception. The inner finally
					// still disconnects first.
					if (!server.SendMail(mail, recipients))
					{
						EventLog.LogDebug(this, "SendNotification", "Sending mail failed");
						throw new ApplicationException(lsSendFailureText);
					}
					EventLog.LogDebug(this, "SendNotification", "Sending mail succeeded. Addresses=" + String.Join(", ", recipients.ToList.Cast<MailAddress>().Select(a=>a.EmailAddress)));
				}
				finally
				{
					EventLog.LogDebug(this, "SendNotification", "Disconnecting");
					server.Disconnect();
				}
			}
			finally
			{
				EventLog.LogDebug(this, "SendNotification", server.CommunicationLog);
			}
		}

		/// <summary>
		/// Text naming the report's scope, used only in log messages.
		/// </summary>
		private string notificationType { get { return scope == NotificationScope.wan ? "all sites" : SiteId.IsThisSite() ? "this site" : "site "+SiteId; } }

		/// <summary>
		/// Returns true when a send was attempted, whether or not it succeeded. It returns false
		/// when disabled, not yet due, or when the lock could not be taken within one minute.
		/// </summary>
		public bool CheckAndSendNotifications()
		{
			if (Monitor.TryEnter(sync, TimeSpan.FromMinutes(1)))
			{
				try
				{
					// The Enabled check is made while holding the lock, so turning notifications
					// off stops any later check from sending.
					if (!Enabled)
					{
						return false;
					}

					DateTime rightNow = DateTimeEx.Now;
					DateTime today = rightNow.Date;
					var todayTimeOfDay = rightNow.TimeOfDay;
					// Already sent for today's slot. For example, with TimeOfDay 08:00 and
					// lastSent today at 08:05, every check until tomorrow's 08:00 returns false
					// here.
					if (lastSent >= today + TimeOfDay)
					{
						EventLog.LogDebugVerbose("CheckAndSendNotifications", string.Format("Already sent at {0} for {1}", lastSent, notificationType));
						return false;
					}

					// Before today's send time, a mail is still held back if the last one was
					// under a day ago. With lastSent yesterday at 08:05 and the time now 07:00,
					// the gap is 22:55 and nothing is sent; if lastSent was two days ago, the mail
					// goes out at once.
					if (todayTimeOfDay < TimeOfDay && DateTimeEx.SafeSubtract(rightNow, lastSent) < TimeSpan.FromDays(1))
					{
						EventLog.LogDebug(this, "CheckAndSendNotifications", string.Format("Not yet {0} for {1}", TimeOfDay, notificationType));
						// We have sent them today and now it is still not time again yet server
						return false;
					}
					try
					{
						// Any exception from SendNotification is logged and not rethrown, so one
						// failed send does not stop later checks.
						SendNotification(MailServer.CreateInstanceUsingSavedSettings(), false);
					}
					catch (Exception ex)
					{
						EventLog.LogError(this, ErrorLevel.Minor, "CheckAndSendNotifications", string.Format("Web service email notifications error for {0}", notificationType), ex);
					}
					// lastSent is set even when sending threw, so a failed mail is not tried again
					// until the next day's slot.
					lastSent = DateTimeEx.Now;
					return true;
				}
				finally
				{
					Monitor.Exit(sync);
				}
			}
			else
			{
				EventLog.LogError(this, ErrorLevel.Major, "CheckAndSendNotifications", string.Format("Could not obtain lock for {0}", notificationType));
				return false;
			}
		}

		// Serialization constructor
		public EmailNotificationSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

        /// <summary>
        /// Tells FormatStatusSummary whether it is formatting a site row or a machine row. Only
        /// Site appends the " x N" count in the no-scheduled-job case.
        /// </summary>
        enum ReportRowType
        {
            Site,
            Machine,
        }
	}
}
