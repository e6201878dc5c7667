/*
 * Exposes one execution of a machine's backup job as a REST resource: POST starts a run-now
 * execution, GET reports its status and DELETE cancels it. Every verb ends in GetJobExecution.
 * That method finds the job in the jobs cache, looks for the execution in the job's runtime state
 * and then in history, and builds the DTO with MkJobExecution, which also attaches the related
 * links. POST and DELETE change state through the jobs service, then wait for the jobs cache to
 * refresh before reading back, so the returned DTO reflects the change. The nested Helper sets the
 * response caching for the resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Linq;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Poller;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// The request DTO doubles as the response body. The route fields identify the execution, and
    /// MkJobExecution fills the remaining properties.
    /// </summary>
    [Authenticate]
    [MachineNotFoundApiResponse]
    [JobNotFoundApiResponse]
    [JobExecutionNotFoundApiResponse]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions", "POST"
		, Summary = "Run job now"
		, Notes = "Create and run a new job execution for the specified job.  Currently it always runs using the settings for the next scheduled job execution.")]
	[Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions/{ExecutionKey}", "GET"
		, Summary = "Get execution status"
		, Notes = "Get the status of a queued, running or recently finished job execution.")]
	[Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions/{ExecutionKey}", "DELETE"
		, Summary = "Cancel job execution"
		, Notes = "Cancel a currently running job execution.")]
    public class JobExecution : IHasSelfLink, IHasMachineId, IReturn<JobExecutionResponse>
    {
        [MachineIdApiMember]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        [JobKeyApiMember]
        public string JobKey { get; set; }

        /// <summary>
        /// ExecutionKey is a route member only for GET and DELETE. POST creates the execution, and
        /// its key comes back in the response.
        /// </summary>
        [ExecutionKeyApiMember(Verb = "DELETE")]
        [ExecutionKeyApiMember(Verb = "GET")]
        public string ExecutionKey { get; set; }

        /// <summary>
        /// Read only by POST, which passes it on to ConfigureRunNow.
        /// </summary>
        [Description("Should PrineRex skip the next scheduled execution of this job?")]
        public bool SkipScheduled { get; set; }

        [Description("Time the job execution was created")]
        public DateTime CreateDateTime { get; set; }

        [Description("Time the job execution started running")]
        public DateTime ServiceLaunchedDateTime { get; set; }

        [Description("Job execution status")]
        [ApiAllowableValues("JobExecutionStatus", typeof(JobExecutionStatus))]
        public JobExecutionStatus JobExecutionStatus { get; set; }

        [Description("Is a cancel request pending for this job execution?")]
        public bool CancelPending { get; set; }

        [Description("Link to the job execution")]
        public Link Link { get; set; }

        [Description("Link to the execution summary.  Only valid after the execution has finished.")]
        public Link JobSummaryLink { get; set; }

        [Description("Link to the execution report.  Only valid after the execution has finished.")]
        public Link ReportLink { get; set; }

        [Description("Link to the execution activity tree")]
        public Link ActivityLink { get; set; }
    }

    public class JobExecutionResponse : IHasResponseStatus
    {
        [Description("Job execution")]
        public JobExecution JobExecution { get; set; }
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class JobExecutionService : RoutableRestServiceBase<JobExecution, JobExecutionResponse>
    {
        /// <summary>
        /// Builds the link a client follows to read this one execution with GET.
        /// </summary>
        public static Link Link(string executionKey, string jobKey, MachineId machineId)
        {
            return new JobExecution { ExecutionKey = executionKey, JobKey = jobKey, MachineId = machineId }.GetLink("GET");
        }

        /// <summary>
        /// This POST link has no ExecutionKey, because the key exists only once the run has been
        /// queued.
        /// </summary>
        public static Link RunNowLink(string jobKey, MachineId machineId)
        {
            return new JobExecution { JobKey = jobKey, MachineId = machineId }.GetLink("POST");
        }

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        /// <summary>
        /// Running is checked before Finished. Any status that is neither, such as one created but
        /// not yet launched, is reported as Queued.
        /// </summary>
        private static JobExecutionStatus getJobExecutionStatus(BackupExecutionStatus currentStatus)
        {
            if (currentStatus.IsRunning)
            {
                return JobExecutionStatus.Running;
            }
            else if (currentStatus.IsFinished)
            {
                return JobExecutionStatus.Finished;
            }
            else
            {
                return JobExecutionStatus.Queued;
            }
        }

        /// <summary>
        /// CancelPending is forced to false for finished executions, so a flag left over from a
        /// completed run is never shown. The summary and report links are always built, although
        /// their targets are valid only after the run finishes.
        /// </summary>
        public static JobExecution MkJobExecution(MachineId machineId
            , string jobKey
            , string executionKey
            , DateTime createDateTime
            , DateTime serviceLaunchedDateTime
            , JobExecutionStatus status
            , bool cancelPending)
        {
            return new JobExecution
            {
                MachineId = machineId,
                JobKey = jobKey,
                ExecutionKey = executionKey,
                CreateDateTime = createDateTime,
                ServiceLaunchedDateTime = serviceLaunchedDateTime,
                JobExecutionStatus = status,
                CancelPending = cancelPending && (status != JobExecutionStatus.Finished),
                JobSummaryLink = JobSummaryService.Link(executionKey, machineId),
                ReportLink = BackupReportService.Link(executionKey, machineId),
                ActivityLink = ActivityService.Link(executionKey, jobKey, machineId),
            }.InjectSelfLink();
        }

        /// <summary>
        /// Overload taking the daemon's BackupExecutionStatus, which getJobExecutionStatus maps to
        /// the API enum first.
        /// </summary>
        public static JobExecution MkJobExecution(MachineId machineId
            , string jobKey
            , string executionKey
            , DateTime createDateTime
            , DateTime serviceLaunchedDateTime
            , BackupExecutionStatus currentStatus
            , bool cancelPending)
        {
            return MkJobExecution(machineId, jobKey, executionKey, createDateTime
                , serviceLaunchedDateTime, getJobExecutionStatus(currentStatus), cancelPending);
        }

        protected sealed override JobExecutionResponse ProcessPost(JobExecution request)
        {
            var jobService = WebService.Instance.JobsService.IfValid();
            var jobsCache = WebService.Instance.JobsCache.IfValid();
            // The job must be in the cache. A missing key yields 404 before anything is configured
            // or started.
            var job = jobsCache.GetJobByKey(request.JobKey);
            if (job == null)
                throw new HttpError(HttpStatusCode.NotFound, "job not found");
            RunNowConfiguration config;
            // The configuration comes from the job's backup scheme, so the run uses the settings
            // of the next scheduled execution. SkipScheduled is passed straight through.
            if (!job.Destination.BackupScheme.ConfigureRunNow(false, out config, request.SkipScheduled, false))
                throw new HttpError(HttpStatusCode.InternalServerError, "run now not configured");
            string executionKey;
            // The jobs service returns the key of the new execution through the out parameter.
            // This is the only place the method learns it.
            jobService.UpdateJobForRunNowForConfiguration(request.JobKey, config, out executionKey);
            // Waits for the refresh so that GetJobExecution below can find the new execution in
            // the job's runtime state.
            jobsCache.RefreshJobsExecutionContent(RefreshOptions.WaitForRefreshToComplete);
            return new JobExecutionResponse { JobExecution = GetJobExecution(request.GetMachineId(), request.JobKey, executionKey) };
        }
        /// <summary>
        /// Shared lookup used by all three verbs and by the run-now POST to build its reply.
        /// </summary>
        public static JobExecution GetJobExecution(MachineId machineId, string jobKey, string executionKey)
        {
            var jobsCache = WebService.Instance.JobsCache.IfValid();

            try
            {
                var job = jobsCache.GetJobByKey(jobKey);
                if (job == null)
                    throw new HttpError(HttpStatusCode.NotFound, "job not found");

                // Live executions come from the job's runtime state. Once an execution is no
                // longer there, history is asked instead, so GET still answers for runs that have
                // left the runtime state.
                var execution = (job.RuntimeState.GetExecution(executionKey) ??
                                 WebService.Instance.HistoryService.IfValid().FetchExecution(executionKey));
                if (execution == null)
                    throw new HttpError(HttpStatusCode.NotFound, "execution not found");

                // Asks the daemon proxy whether a cancel request is outstanding. MkJobExecution
                // then drops the flag for finished runs.
                var cancelPending = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(executionKey);

        		return MkJobExecution(machineId, jobKey, executionKey
        			, execution.CreateDate, execution.ServiceLaunchedDateTime
        			, execution.CurrentStatus, cancelPending);               
            }
            catch (HttpError)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new HttpError(HttpStatusCode.NotFound, ex);
            }
        }

        protected override JobExecutionResponse ProcessGet(JobExecution request)
        {
            return new JobExecutionResponse { JobExecution = GetJobExecution(request.GetMachineId(), request.JobKey, request.ExecutionKey) };
        }

        protected override JobExecutionResponse ProcessDelete(JobExecution request)
        {
            var je = GetJobExecution(request.GetMachineId(), request.JobKey, request.ExecutionKey);
            // Finished executions are not cancelled. DELETE then just returns their current state.
            if (je.JobExecutionStatus != JobExecutionStatus.Finished)
            {
                // A cancel the jobs service refuses becomes a 400, and the cache is not refreshed
                // in that case.
                if (!WebService.Instance.JobsService.IfValid().CancelJobExecution(request.ExecutionKey))
                {
                    throw new HttpError(HttpStatusCode.BadRequest, "could not cancel job");
                }
            }
            // Refreshes before re-reading so that status and CancelPending reflect the cancel
            // request.
            WebService.Instance.JobsCache.IfValid().RefreshJobsExecutionContent(RefreshOptions.WaitForRefreshToComplete);
            return ProcessGet(request);
        }

        /// <summary>
        /// Caching policy for this resource. Entries expire after the short interval, and a reset
        /// also drops the cached parent backup job.
        /// </summary>
        public class Helper : HelperBase
        {
            public override bool CacheIsEnabled
            {
                get { return true; }
            }
            protected override IEnumerable<string> GetKeyFields(JobExecution request)
            {
                // JobKey is not part of the cache key. Requests naming the same machine and
                // execution under different job keys therefore share one entry.
                return Helper.CollectKeys(request.MachineId, request.ExecutionKey);
            }

            public override TimeSpan? CacheExpiryTimeSpan(JobExecution request)
            {
                return CacheExpiry.Short;
            }

            public override IEnumerable<string> KeysToRemoveOnCacheReset(JobExecution request)
            {
                // Builds the BackupJob cache key from the same machine id and job key, so
                // resetting this execution also clears its parent job resource.
                yield return new BackupJobService.Helper().GetCacheKey(new BackupJob { MachineId = request.MachineId, JobKey = request.JobKey });
            }

            public override Maybe<DateTime> LastModified(JobExecution request, bool forResponse)
            {
                // Last-modified is the jobs cache timestamp in UTC, so it moves for every
                // execution whenever the cache refreshes. When no jobs cache is present, the
                // result is empty.
                return WebService.Instance.JobsCache.Select(jc => jc.TimeStamp.ToUniversalTime());
            }
        }
    }
}
