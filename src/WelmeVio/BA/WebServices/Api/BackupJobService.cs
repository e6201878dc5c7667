/*
 * Serves one backup job on a machine as a REST resource. GET reads the job from the jobs cache.
 * PUT or POST copies the stored job, applies the suspended flag and an optional new name, saves it
 * and refreshes the cache. Both paths build the reply through MkBackupJob, which merges the job's
 * current execution status with history summaries or fetched execution reports into "last run" and
 * "last finished run" fields, plus navigation links. FilterRoutedResponse then copies last-run
 * values into empty last-finished fields, and the nested Helper turns on short-lived response
 * caching keyed on machine and job key.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using WelmeVio;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.Text;
using WelmeVio.Preferences;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Poller;
using WelmeVio.Settings;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.Api.Swagger;
using BA=WelmeVio.BA;
using ServiceStack.Common.Web;
#endregion

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Serves as both the request body and the response payload for a single job. The implemented
    /// interfaces are what let InjectSelfLink, InjectMachineName, InjectSiteId and InjectSiteName
    /// fill in the link and site fields after MkBackupJob builds the object.
    /// </summary>
    [Authenticate]
    [RequiredSitePermission]
    [MachineNotFoundApiResponse]
    [JobNotFoundApiResponse]
    [ApiResponse(HttpStatusCode.BadRequest, "Could not update job")]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}", "GET", Summary = "Get a backup job", Notes = "Return the backup job corresponding to the specified job key.")]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}", "PUT", Summary = "Update a backup job", Notes = "Update the backup job with the specified job key.")]
    public class BackupJob : IHasSelfLink, IHasMachineId, IHasMachineName, IHasSiteId, IHasSiteName, IHasRemoteConsoleStatus, IReturn<BackupJobResponse>
    {
        #region Lifting this from LicensedMachine for the moment

        [MachineIdApiMember]
        public string MachineId { get; set; }

        [Description("Site ID")]
        public string SiteId { get; set; }

        [Description("Site name")]
        public string SiteName { get; set; }

        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        #endregion
        [JobKeyApiMember]
        public string JobKey { get; set; }

        [Description("Machine name")]
        public string MachineName { get; set; }

        [Description("Job name")]
        [ApiMember(Description = "Job name", IsRequired = false, ParameterType = "body", DataType = "string", Verb = "PUT")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the name of a BackupJobOverallStatus value, produced with ToString in MkBackupJob.
        /// </summary>
        [Description("Overall job status")]
        [ApiAllowableValues("BackupJobOverallStatus", typeof(WelmeVio.BA.BackupJobs.BackupJobOverallStatus))]
        public string OverallStatus { get; set; }

        /// <summary>
        /// Filled from j.Overdue applied to the start time shown in the LastRun fields; stays false
        /// if that lookup fails.
        /// </summary>
        [Description("Is the job running and stalled?")]
        public bool Stalled { get; set; }

        [Description("Is the job blocked by CryptoSafeGuard")]
        public bool IsBlocked { get; set; }

        [Description("Is there a pending cancel request for this job?")]
        public bool CancelPending { get; set; }

        [Description("The next time the job is scheduled to run")]
        public DateTime? NextBackupTime { get; set; }

        /// <summary>
        /// ProcessPut copies this onto the job on every update, so a PUT body that leaves it out
        /// sets the job's flag to false.
        /// </summary>
        [Description("Is the job disabled?")]
        [ApiMember(Description = "Is the job disabled?", IsRequired = false, ParameterType = "body", DataType = "boolean", Verb = "PUT")]
        public bool Suspended { get; set; }

        [Description("Job engine type")]
        public string EngineType { get; set; }

        [Description("Job destination type")]
        public string DestinationType { get; set; }

        [Description("Job destination description")]
        public string DestinationDescription { get; set; }

        [Description("Backup scheme")]
        public string BackupScheme { get; set; }

        /// <summary>
        /// Also empty while a run is in progress, because MkBackupJob sets the duration to null for
        /// a found current execution.
        /// </summary>
        [Description("Duration of the last job run in hh:mm:ss format.  Empty if job has never run.")]
        public string LastRunDuration { get; set; }

        /// <summary>
        /// Describes the running execution when one is found; otherwise it repeats the last
        /// finished run.
        /// </summary>
        [Description("Start time of the last job run, if any")]
        public DateTime? LastRunStartDateTime { get; set; }

        [Description("Status of the last job run, if any")]
        [ApiAllowableValues("BackupReportStatus", typeof(WelmeVio.BA.BackupReporting.BackupReportStatus))]
        public BackupReporting.BackupReportStatus LastRunStatus { get; set; }

        [Description("Backup report conditions for the last job run, if any")]
        public List<BackupCondition> LastRunConditions { get; set; }

        [Description("Duration of the last finished job run in hh:mm:ss format.  Empty if job has never finished.")]
        public string LastFinishedRunDuration { get; set; }

        [Description("Start time of the last finished job run, if any")]
        public DateTime? LastFinishedRunStartDateTime { get; set; }

        [Description("Status of the last finished job run, if any")]
        [ApiAllowableValues("BackupReportStatus", typeof(WelmeVio.BA.BackupReporting.BackupReportStatus))]
        public BackupReporting.BackupReportStatus LastFinishedRunStatus { get; set; }

        [Description("Backup report conditions for the last finished job run, if any")]
        public List<BackupCondition> LastFinishedRunConditions { get; set; }

        [Description("Start time of the last successful job run, if any")]
        public DateTime? LastSuccessfulStartDateTime { get; set; }

        /// <summary>
        /// MkBackupJob always sets this to true, so a client can tell a null
        /// LastSuccessfulStartDateTime apart from a payload that lacks the field.
        /// </summary>
        [Description("API provides LastSuccessfulStartDateTime.  Older versions (pre v8) didn't")]
        public bool ApiProvidesLastSuccessfulStartDateTime { get; set; }

        [Description("Destination setting details")]
        public List<DestinationDetail> DestinationDetails { get; set; }

        [Description("Summary of items selected to be backed up")]
        public string BackupSelections { get; set; }

        [Description("Is the remote console enabled for this job?")]
        public bool RemoteConsoleEnabled { get; set; }

        [Description("Version of PrineRex installed")]
        public string PrineRexVersion { get; set; }

        [Description("Internal version of PrineRex installed")]
        public string PrineRexInternalVersion { get; set; }

        [Description("Link to the job resource")]
        public Link Link { get; set; }

        [Description("Link to the job summaries list")]
        public Link JobSummariesLink { get; set; }

        [Description("Link to the job executions list")]
        public Link JobExecutionsLink { get; set; }

        [Description("Link to the latest job execution, if any")]
        public Link LatestExecutionLink { get; set; }

        [Description("Link to the latest job summary, if any")]
        public Link LatestSummaryLink { get; set; }

        [Description("Link to the latest job report, if any")]
        public Link LatestReportLink { get; set; }

        [Description("Link to run the job now")]
        public Link RunNowLink { get; set; }
    }

    /// <summary>
    /// One name/value pair taken from the destination's DisplayDestinationDetails.
    /// </summary>
    public class DestinationDetail
    {
        public string DetailName {get; set;}
        public string DetailValue {get; set;}
    }

    /// <summary>
    /// Wraps a single job together with the ServiceStack response status.
    /// </summary>
    public class BackupJobResponse : IHasResponseStatus
    {
        [Description("The backup job that was requested or modified")]
        public BackupJob BackupJob { get; set; }

        [ResponseStatusDescription]
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
    }

    public class BackupJobService : RoutableRestServiceBase<BackupJob, BackupJobResponse>
    {
        #region Serializer

        /// <summary>
        /// Builds the API view of a job. It first reads the last completed execution key from the
        /// jobs cache and gets its summary from HistoryCache, or fetches the execution from the
        /// history service if there is no summary. If the job is not idle, it then overlays the
        /// running execution taken from the job's runtime state. The result has two sets of fields:
        /// "last finished" always comes from history, while "last run" is the current execution
        /// when one is found.
        /// </summary>
        public static BackupJob MkBackupJob(BA.BackupJobs.BackupJob j, MachineId machineId)
        {
            // These defaults reach the response whenever there is no history or the try block
            // below throws before assigning them; for example, OverallStatus then reads
            // NotRunning.
            var currentExecutionKey = (String)null;
            BackupJobOverallStatus overallStatus = BackupJobOverallStatus.NotRunning;
            DateTime? startDateTime = default(DateTime?);
            TimeSpan? duration = default(TimeSpan?);
            List<BackupCondition> conditions = new List<BackupCondition>();
            BackupReporting.BackupReportStatus status = default(BackupReporting.BackupReportStatus);
            DateTime? startDateTimeAsLastFinished = default(DateTime?);
            TimeSpan? durationAsLastFinished = default(TimeSpan?);
            List<BackupCondition> conditionsAsLastFinished = new List<BackupCondition>();
            BackupReporting.BackupReportStatus statusAsLastFinished = default(BackupReporting.BackupReportStatus);
            var cancelIsPending = false;
            var overdue = false;

            var jobIsBlocked = Config.ProductConfig.CryptoSafeGuardJobStatus == CryptoSafeGuardJobStatus.Blocked;

            // The cache is obtained outside the try block, so an exception here reaches the caller
            // instead of being swallowed by the empty catch.
            var cache = WebService.Instance.JobsCache.IfValid();

            try
            {
                var currentExecutionStatus = cache.GetCurrentExecutionStatusByJobKey(j.Key);
                // The key starts as the last completed execution, for the history lookup. It is
                // replaced by the current execution key when the job is not idle, so the Latest
                // links point at the running execution.
                currentExecutionKey = currentExecutionStatus.LastCompletedExecutionKey;

                // A history summary is preferred. The service fetch below runs only when there is
                // no summary and there is a key; with neither, the last-finished fields keep their
                // defaults.
                var summary = HistoryCache.Instance.GetSummaryByKey(currentExecutionKey);
                if (summary != null)
                {
                    durationAsLastFinished = summary.Duration;
                    startDateTimeAsLastFinished = summary.StartDateTime;
                    statusAsLastFinished = summary.Status;
                    conditionsAsLastFinished = summary.Conditions.Select(BackupConditionHelper.MkBackupCondition).ToList();
                }
                else if (currentExecutionKey != null)
                {
                    var ex = WebService.Instance.HistoryService.IfValid().FetchExecution(currentExecutionKey);
                    // The start time is taken even when the execution has no backup report, so the
                    // last-finished start can be set while duration, status and conditions stay at
                    // their defaults.
                    startDateTimeAsLastFinished = ex.ServiceLaunchedDateTime;

                    if (ex.BackupReport != null)
                    {
                        durationAsLastFinished = ex.BackupReport.Duration;
                        statusAsLastFinished = ex.BackupReport.Status;
                        conditionsAsLastFinished = ex.BackupReport.Conditions.Select(BackupConditionHelper.MkBackupCondition).ToList();
                    }
                }

                overallStatus = currentExecutionStatus.CurrentOverallStatus;
                // When idle, the last run and the last finished run are the same values.
                if (overallStatus == BackupJobOverallStatus.NotRunning)
                {
                    duration = durationAsLastFinished;
                    startDateTime = startDateTimeAsLastFinished;
                    status = statusAsLastFinished;
                    conditions = conditionsAsLastFinished;
                }
                else
                {
                    currentExecutionKey = currentExecutionStatus.CurrentExecutionKey;
                    
                    // The running execution comes from the job's own runtime state, not from
                    // history.
                    var ex = j.RuntimeState.GetExecution(currentExecutionKey);
                    if (ex != null)
                    {
                        duration = null;
                        // A Running job reports its creation date as the start, while other
                        // non-idle states report ServiceLaunchedDateTime. The conditions stay as
                        // the empty list.
                        startDateTime = overallStatus == BackupJobOverallStatus.Running ? ex.CreateDate : ex.ServiceLaunchedDateTime;
                        status = BackupReporting.BackupReportStatus.InProgress;
                    }
                    else
                    {
                        // If the current key has no execution in the runtime state, the job is
                        // reported with its last finished values, but OverallStatus still shows
                        // the non-idle state.
                        duration = durationAsLastFinished;
                        startDateTime = startDateTimeAsLastFinished;
                        status = statusAsLastFinished;
                        conditions = conditionsAsLastFinished;
                    }
                    
                    // The daemon is asked about cancellation only when the execution was found and
                    // has not finished; otherwise the && short-circuits and cancelIsPending stays
                    // false.
                    cancelIsPending = ex != null && !ex.CurrentStatus.IsFinished && (FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(currentExecutionKey));
                }

                // If no start time was found, for example for an idle job with no history,
                // startDateTime.Value throws. The empty catch then leaves overdue false, and every
                // value already assigned stays as it is.
                overdue = j.Overdue(startDateTime.Value);
            }
            catch
            {
            }

            #region Make remaining fields

            // Computed outside the try, so exceptions from the selections or the schedule are not
            // caught here.
            var backupSelections = GetBackupSelections(j);

            var nextBackupTime = j.GetNextBackupTimeForJobListView();
            #endregion

            // The three Latest links are null when currentExecutionKey is null or blank.
            // LastSuccessfulStartDateTime comes from a separate HistoryCache query, turned into a
            // nullable value for JSON.
            var job = new BackupJob
            {
                JobKey = j.Key,
                Name = j.Name,
                OverallStatus = overallStatus.ToString(),
                Stalled = overdue,
                IsBlocked = jobIsBlocked,
                CancelPending = cancelIsPending,
                NextBackupTime = nextBackupTime.ToNullableForJson(),
                Suspended = j.Suspended,
                MachineId = (string)machineId,
                EngineType = j.BackupEngine.BackupEngineType.ToString(),
                DestinationType = j.Destination.DestinationType.ToString(),
                DestinationDescription = j.Destination.UI_DescriptionShort,
                BackupScheme = j.Destination.BackupScheme.UI_Name,

                LastRunDuration = duration.HasValue ? TimeSpanFormatter.FormatTimeSpan(duration.Value) : string.Empty,
                LastRunStartDateTime = startDateTime.ToNullableForJson(),
                LastRunStatus = status,
                LastRunConditions = conditions,

                LastFinishedRunDuration = durationAsLastFinished.HasValue ? TimeSpanFormatter.FormatTimeSpan(durationAsLastFinished.Value) : string.Empty,
                LastFinishedRunStartDateTime = startDateTimeAsLastFinished.ToNullableForJson(),
                LastFinishedRunStatus = statusAsLastFinished,
                LastFinishedRunConditions = conditionsAsLastFinished,

                LastSuccessfulStartDateTime = HistoryCache.Instance.GetLastSuccessfulSummaryForJob(j.Key, true)
                .Select(s => s.StartDateTime).ToNullable().ToNullableForJson(),
                ApiProvidesLastSuccessfulStartDateTime = true,

                DestinationDetails = GetDestinationDetail(j.Destination),

                BackupSelections = backupSelections,
                RemoteConsoleEnabled = WebService.Instance.EnableRemoteConsole,
                PrineRexVersion = BasicPreferences.GetInstance().VersionNumber,
                PrineRexInternalVersion = BasicPreferences.GetInstance().InternalVersion,

								JobSummariesLink = JobSummariesService.Link(j.Key, machineId, 0, null),
								JobExecutionsLink = JobExecutionsService.Link(j.Key, machineId),
								LatestExecutionLink = string.IsNullOrWhiteSpace(currentExecutionKey) ? null : JobExecutionService.Link(currentExecutionKey, j.Key, machineId),
                LatestSummaryLink = string.IsNullOrWhiteSpace(currentExecutionKey) ? null : JobSummaryService.Link(currentExecutionKey, machineId),
                LatestReportLink = string.IsNullOrWhiteSpace(currentExecutionKey) ? null : BackupReportService.Link(currentExecutionKey, machineId),
								RunNowLink = JobExecutionService.RunNowLink(j.Key, machineId),
            }.InjectSelfLink().InjectMachineName().InjectSiteId().InjectSiteName();

            return job;
        }

        /// <summary>
        /// Turns each key/value pair from the destination into a DestinationDetail, keeping their
        /// order.
        /// </summary>
        private static List<DestinationDetail> GetDestinationDetail(BackupDestinations.BackupDestination dest)
        {
            return dest.DisplayDestinationDetails().Select(
                pair => new DestinationDetail { DetailName = pair.Key,
                                                DetailValue = pair.Value }).ToList();
        }

        /// <summary>
        /// Builds a summary with one line per kind of active selection, each line ending in "&lt;br
        /// /&gt;" followed by a newline. The type checks run in order. Any selection set not
        /// matched by a specific type falls into the files-and-folders branch.
        /// </summary>
        private static string GetBackupSelections(BA.BackupJobs.BackupJob job)
        {
            var summary = new StringBuilder();
            var filesAndFoldersAdded = false;

            foreach (BA.BackupSelections.BackupSelectionsBase selections in job.Selections)
            {
                if (selections.HasActiveSelections)
                {
                    if (selections is BA.BackupSelections.ExchangeMailboxSelections)
                    {
                        summary.AppendLine("Mailboxes<br />");
                    }
                    else if (selections is BA.BackupSelections.SQLServerSelections)
                    {
                        summary.AppendLine("SQL server(s)<br />");
                    }
                    else if (selections is BA.BackupSelections.ExchangeServerSelections)
                    {
                        summary.AppendLine("Exchange server(s)<br />");
                    }
                    else if (selections is BA.BackupSelections.SystemSelections)
                    {
                        var systemSelections = (BA.BackupSelections.SystemSelections)selections;
                        // A system selection set can add both lines, one line, or none.
                        if (systemSelections.SystemState)
                        {
                            summary.AppendLine("System state<br />");
                        }
                        if (systemSelections.ASR)
                        {
                            summary.AppendLine("ASR<br />");
                        }
                    }
                    else
                    {
                        // The loop only checks for at least one selection. The flag is shared
                        // across every selection set, so "Files and folders" is added at most once
                        // even if several sets qualify.
                        foreach (BA.BackupSelections.IBackupSelection selection in selections.Selections)
                        {
                            if (!filesAndFoldersAdded)
                            {
                                summary.AppendLine("Files and folders<br />");
                                filesAndFoldersAdded = true;
                            }
                        }
                    }
                }
            }

            // Returns an empty string when no selection set has active selections.
            return summary.ToString();
        }

        /// <summary>
        /// When no last-finished start time exists, the four last-finished fields are copied from
        /// the last-run fields. The conditions list is then shared by reference, not copied. If
        /// both start times are null, the copy changes nothing material.
        /// </summary>
        public static BackupJob PatchMissingLastFinishedRun(BackupJob job)
        {
            if (!job.LastFinishedRunStartDateTime.HasValue)
            {
                job.LastFinishedRunStartDateTime = job.LastRunStartDateTime;
                job.LastFinishedRunDuration = job.LastRunDuration;
                job.LastFinishedRunStatus = job.LastRunStatus;
                job.LastFinishedRunConditions = job.LastRunConditions;
            }

            return job;
        }

        /// <summary>
        /// Applies the last-finished patch to responses produced through the routed base-class
        /// path.
        /// </summary>
        protected override BackupJobResponse FilterRoutedResponse(BackupJobResponse response)
        {
            response.BackupJob = PatchMissingLastFinishedRun(response.BackupJob);
            return response;
        }
        #endregion

        #region Routing

        /// <summary>
        /// Builds the resource link from a minimal job object that holds only the key and machine
        /// id, which GetLink uses to fill the route.
        /// </summary>
        public static Link Link(string key, MachineId machineId)
        {
            return new BackupJob { JobKey = key, MachineId = (string)machineId }.GetLink();
        }

        #endregion

        protected override RestServiceBase<BackupJob, BackupJobResponse>.HelperBase RestServiceHelper
        {
            // A new Helper is created on each access; it holds no state of its own.
            get { return new Helper(); }
        }

        /// <summary>
        /// Helper for the backup job resource.
        /// </summary>
        public class Helper : RestServiceBase<BackupJob, BackupJobResponse>.HelperBase
        {
            public override bool CacheIsEnabled
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Yields the summaries, executions and latest-execution links. The last of these is
            /// null when MkBackupJob found no execution key.
            /// </summary>
            protected override IEnumerable<Link> LinksToPrefetch(BackupJobResponse response)
            {
                var job = response.BackupJob;
                yield return job.JobSummariesLink;
                yield return job.JobExecutionsLink;
                yield return job.LatestExecutionLink;
            }

            /// <summary>
            /// Every request uses the short cache expiry, whatever its fields.
            /// </summary>
            public override TimeSpan? CacheExpiryTimeSpan(BackupJob request)
            {
                return CacheExpiry.Short;
            }

            /// <summary>
            /// Cache entries are keyed only on machine id and job key, so GET responses differing
            /// in other request fields share one entry.
            /// </summary>
            protected override IEnumerable<string> GetKeyFields(BackupJob request)
            {
                return CollectKeys(request.MachineId, request.JobKey);
            }

            /// <summary>
            /// Reports the jobs cache timestamp converted to UTC as the modification time. The
            /// forResponse argument is not used.
            /// </summary>
            public override Maybe<DateTime> LastModified(BackupJob request, bool forResponse)
            {
                var cache = WebService.Instance.JobsCache;
                return cache.Select(jc => jc.TimeStamp.ToUniversalTime());
            }
        }

        #region Request handlers
        /// <summary>
        /// A missing job gives 404 "job not found". Any other exception, including an invalid
        /// cache, is wrapped as a 404 HttpError. An HttpError that is already thrown passes through
        /// unchanged.
        /// </summary>
        protected sealed override BackupJobResponse ProcessGet(BackupJob request)
        {
            var cache = WebService.Instance.JobsCache.IfValid();
            try
            {
                var requestedJob = cache.GetJobByKey(request.JobKey);

                if (requestedJob == null)
                {
                    throw new HttpError(HttpStatusCode.NotFound, "job not found");
                }

                return new BackupJobResponse { BackupJob = BackupJobService.MkBackupJob(requestedJob, request.GetMachineId()) };
            }
            catch (Exception e)
            {
                if (e is HttpError)
                {
                    throw;
                }

                throw new HttpError(HttpStatusCode.NotFound, e);
            }
        }

        /// <summary>
        /// Error paths: UpdateJob failures become a 400 in the inner catch. The outer catch
        /// rethrows any HttpError as it is, so that 400 is not turned into a 404. Any other
        /// exception from fetching or cloning becomes a 404.
        /// </summary>
        protected sealed override BackupJobResponse ProcessPut(BackupJob request)
        {
            var jobsService = WebService.Instance.JobsService.IfValid();

            try
            {
                var requestedJob = jobsService.FetchJob(request.JobKey);

                if (requestedJob == null)
                {
                    throw new HttpError(HttpStatusCode.NotFound, "job not found");
                }

                // The changes are made on the copy returned by CloneLocal, not on the fetched
                // instance.
                requestedJob = SettingsBase.CloneLocal(requestedJob);
                requestedJob.Suspended = request.Suspended;

                // A null or empty name leaves the job's current name in place.
                if (!string.IsNullOrEmpty(request.Name))
                {
                    requestedJob.Name = request.Name;
                }

                try
                {
                    jobsService.UpdateJob(requestedJob);
                    // The cache refresh runs after the update, so cached GETs and LastModified
                    // reflect the change. The response itself is built from the local copy, not
                    // read back from the cache.
                    WebService.Instance.JobsCache.IfValid().RefreshJobsContent(RefreshOptions.WaitForCurrentRefreshToCompleteOrStartNew);
                    return new BackupJobResponse { BackupJob = BackupJobService.MkBackupJob(requestedJob, request.GetMachineId()) };
                }
                catch (Exception e)
                {
                    throw new HttpError(HttpStatusCode.BadRequest, e);
                }
            }
            catch (Exception e)
            {
                if (e is HttpError)
                {
                    throw;
                }

                throw new HttpError(HttpStatusCode.NotFound, e);
            }
        }

        /// <summary>
        /// A POST is handled exactly like a PUT.
        /// </summary>
        protected sealed override BackupJobResponse ProcessPost(BackupJob request)
        {
            return ProcessPut(request);
        }
        #endregion
    }
}
