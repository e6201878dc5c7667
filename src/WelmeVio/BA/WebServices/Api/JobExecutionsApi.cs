/*
 * Lists or cancels current job executions: those of one backup job or, when no JobKey is given,
 * those of every job in the jobs cache. GetJobExecutions walks the jobs and their runtime states
 * and builds each entry with JobExecutionService.MkJobExecution, so the entries match the
 * single-execution resource, links included. DELETE cancels every unfinished entry, waits for the
 * cache refresh and then answers as a GET would. The Helper caches responses per machine and job
 * key and names each listed execution's link for prefetching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;
using System.Net;

using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Poller;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.BA.BackupJobs;
using System.Linq;

namespace WelmeVio.BA.WebServices.Api
{
    [Authenticate]
    [RequiredSitePermission]
	[MachineNotFoundApiResponse]
	[JobNotFoundApiResponse]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions", "GET"
		, Summary = "Get current executions for a job"
		, Notes = "Gets all queued, running and recently finished job executions for the specified JobKey")]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobexecutions", "DELETE"
		, Summary = "Cancel executions for a job"
		, Notes = "Cancels any running job executions for the specified JobKey")]
    [Route("/machines/{MachineId}/jobexecutions", "GET"
		, Summary = "Get all current job executions"
		, Notes = "Gets all queued, running and recently finished job executions")]
    [Route("/machines/{MachineId}/jobexecutions", "DELETE"
		, Summary = "Cancel all current job executions"
		, Notes = "Cancels all running job executions")]
    public class JobExecutions : IHasMachineId, IReturn<JobExecutionsResponse>
    {
        [MachineIdApiMember]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        /// <summary>
        /// Optional. The routes without {JobKey} leave it empty, and GetJobExecutions then covers
        /// all jobs.
        /// </summary>
        [JobKeyApiMember(false)]
        public string JobKey { get; set; }
    }

    public class JobExecutionsResponse : IHasResponseStatus
    {
        [Description("List of job executions")]
        public List<JobExecution> JobExecutions { get; set; }
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class JobExecutionsService : RoutableRestServiceBase<JobExecutions, JobExecutionsResponse>
    {
        /// <summary>
        /// Link for the executions of every job on the machine.
        /// </summary>
        public static Link Link(MachineId machineId)
        {
            return new JobExecutions { MachineId = machineId.ToString() }.GetLink();
        }
        /// <summary>
        /// Link for the executions of one job.
        /// </summary>
        public static Link Link(string jobKey, MachineId machineId)
        {
            return new JobExecutions { JobKey = jobKey, MachineId = machineId }.GetLink();
        }

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        private List<JobExecution> GetJobExecutions(MachineId machineId, string jobKey)
        {
            var jes = new List<JobExecution>();

            var jobsCache = WebService.Instance.JobsCache.IfValid();

            // A null or empty key selects every cached job. Otherwise the single lookup result is
            // wrapped with ToSafeMaybe so that both branches can be iterated by the same loop.
            var jobs = 
                string.IsNullOrEmpty(jobKey) 
                ? (IEnumerable<WelmeVio.BA.BackupJobs.BackupJob>)jobsCache.GetJobs() 
                : jobsCache.GetJobByKey(jobKey).ToSafeMaybe();

            foreach (var job in jobs)
            {
                // Only executions still in the job's runtime state are listed. Unlike the
                // single-execution lookup, history is not consulted.
                foreach (var execution in job.RuntimeState.GetExecutions())
                {
                    // Makes one daemon query per execution to get its pending-cancel flag.
                    var cancelPending = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(execution.Key);
                    jes.Add(JobExecutionService.MkJobExecution(machineId, job.Key
                        , execution.Key, execution.CreateDate, execution.ServiceLaunchedDateTime
                        , execution.CurrentStatus
                        , cancelPending));
                }
            }

            return jes;
        }

        protected override JobExecutionsResponse ProcessGet(JobExecutions request)
        {
            // Any exception while gathering the list is reported as 404.
            try
            {
                var jobs = GetJobExecutions(request.GetMachineId(), request.JobKey);
               
                return new JobExecutionsResponse { JobExecutions = jobs };
            }
            catch (Exception ex)
            {
                throw new HttpError(HttpStatusCode.NotFound, ex);
            }
        }

        protected override JobExecutionsResponse ProcessDelete(JobExecutions request)
        {
            // Here the gathering is not wrapped, so a failure surfaces as thrown rather than as
            // the 404 that GET produces.
            var jes = GetJobExecutions(request.GetMachineId(), request.JobKey);
            foreach (var je in jes)
            {
                if (je.JobExecutionStatus != JobExecutionStatus.Finished)
                {
                    // Unlike the single-execution DELETE, the result of each cancel is not
                    // checked, and the loop carries on regardless.
                    WebService.Instance.JobsService.IfValid().CancelJobExecution(je.ExecutionKey);
                }
            }
            // Waits for the refresh so that the GET that follows shows the new statuses and cancel
            // flags.
            WebService.Instance.JobsCache.IfValid().RefreshJobsExecutionContent(RefreshOptions.WaitForRefreshToComplete);
            return ProcessGet(request);
        }

        public class Helper : HelperBase
        {
            public override bool CacheIsEnabled
            {
                get { return true; }
            }

            public override TimeSpan? CacheExpiryTimeSpan(JobExecutions request)
            {
                return CacheExpiry.Short;
            }

            /// <summary>
            /// Yields each listed execution's self link as a prefetch candidate.
            /// </summary>
            protected override IEnumerable<Link> LinksToPrefetch(JobExecutionsResponse response)
            {
                foreach (var je in response.JobExecutions)
                {
                    yield return je.Link;
                }
            }

            protected override IEnumerable<string> GetKeyFields(JobExecutions request)
            {
                // The cache key is built from the machine and the job key, which may be null on
                // the all-jobs routes.
                return Helper.CollectKeys(request.MachineId, request.JobKey);
            }

            public override IEnumerable<string> KeysToRemoveOnCacheReset(JobExecutions request)
            {
                // Builds a BackupJob cache key even when JobKey is null, using whatever job key
                // the request carries.
                yield return new BackupJobService.Helper().GetCacheKey(new BackupJob { MachineId = request.MachineId, JobKey = request.JobKey });
            }

            public override Maybe<DateTime> LastModified(JobExecutions request, bool forResponse)
            {
                // Uses the jobs cache timestamp in UTC, the same source as the single-execution
                // resource.
                return WebService.Instance.JobsCache.Select(jc => jc.TimeStamp.ToUniversalTime());
            }
        }
    }
}
