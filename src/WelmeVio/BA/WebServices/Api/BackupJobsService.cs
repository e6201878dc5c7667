using WelmeVio.BA.Poller;
using WelmeVio.Functional;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Service for BackupJobs
    /// </summary>
    public class BackupJobsService : RoutableRestServiceBase<BackupJobs, BackupJobsResponse>
    {
        /// <summary>
        /// Gets the backup jobs.
        /// </summary>
        /// <returns>IEnumerable&lt;BackupJob&gt;.</returns>
        public static IEnumerable<BackupJob> GetBackupJobs()
        {
            var jobs = new List<BackupJob>();
            // Iterating a Maybe visits its one cache when present and none when absent, so a
            // missing jobs cache yields an empty list rather than an error.
            foreach (JobCache jobCache in WebService.Instance.JobsCache)
            {
                // The machine id comes from this service instance, so every job built here is
                // stamped with the local machine, not with the machine that ran it.
                MachineId machineId = WebService.Instance.MachineId;
                foreach (BA.BackupJobs.BackupJob job in jobCache.GetJobs())
                {
                    try
                    {
                        // A job that cannot be converted is dropped silently and the rest are
                        // still returned, so one malformed job never fails the whole listing.
                        BackupJob j = BackupJobService.MkBackupJob(
                            job,
                            machineId
                        );
                        jobs.Add(j);
                    }
                    catch
                    {
                    }
                }
            }

            return jobs;
        }

        /// <summary>
        /// Filter the jobs to match the requested response format.
        /// </summary>
        /// <param name="request">Request containing jobs</param>
        /// <param name="jobs">Jobs to filter</param>
        /// <returns>Jobs</returns>
        protected static IEnumerable<BackupJob> FilterJobs(BackupJobs request, IEnumerable<BackupJob> jobs)
        {
         return FilterJobs(request.ResponseFormat, jobs);
        }

        /// <summary>
        /// Filter the jobs to match the requested response format.
        /// </summary>
        /// <param name="format">Response format</param>
        /// <param name="jobs">Jobs to filter</param>
        /// <returns>Jobs</returns>
        public static IEnumerable<BackupJob> FilterJobs(BackupJobResponseFormat format, IEnumerable<BackupJob> jobs)
        {
            // Full returns every job as given; any other format first drops suspended jobs.
            if (format != BackupJobResponseFormat.Full)
            {
                // Not interested in suspended jobs:
                jobs =
                    from job in jobs
                    where !job.Suspended
                    where
                        format != BackupJobResponseFormat.Last24Hours ||
                        (
                            job.LastFinishedRunStartDateTime.HasValue &&
                            job.LastFinishedRunStartDateTime.Value.SafeSubtractFromNow() < TimeSpan.FromHours(24)
                        )
                    select job;
            }

            return jobs;
        }

        /// <summary>
        /// Get handler which processes <see cref="BackupJobs" />
        /// </summary>
        /// <param name="request">Request containing query string parameters</param>
        /// <returns>Response</returns>
        protected sealed override BackupJobsResponse ProcessGet(BackupJobs request)
        {
           // Filtering happens before sorting, so the ordering cost covers only the jobs that
           // survive the format filter.
           IEnumerable<BackupJob> filteredJobs = FilterJobs(request, GetBackupJobs());

            // Sorting is case-insensitive in the current culture, so "alpha" and "Beta" sort
            // together regardless of case.
            var jobs =
                filteredJobs
                .OrderBy(j => j.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            var response = new BackupJobsResponse
            {BackupJobs = jobs};

            return response;
        }

        /// <summary>
        /// Get the aggregator function which collects results from all routable servers
        /// </summary>
        /// <returns>Aggregator function</returns>
        protected override Maybe<AccumulateResponsesDelegate> AccumulateResponsesFunc()
        {
            // The filter is applied again to each machine's response, because routed responses may
            // carry jobs the requested format excludes. Responses with a null job list are skipped
            // rather than failing the merge.
            return Maybe<AccumulateResponsesDelegate>.Just(
                // All machines' jobs:
                (BackupJobs request, IEnumerable<BackupJobsResponse> responses) =>
                    new BackupJobsResponse
                    {
                        BackupJobs = (from r in responses
                                      where r.BackupJobs != null
                            from job in FilterJobs(request, r.BackupJobs)
                            select job
                            .InjectMachineName()
                            .InjectSiteId()).ToList()
                    }
            );
        }

        /// <summary>
        /// Filter a routable response prior to processing.
        /// </summary>
        /// <param name="response">Response which will be processed</param>
        /// <returns>Filtered response</returns>
        protected override BackupJobsResponse FilterRoutedResponse(BackupJobsResponse response)
        {
            // Missing last-finished-run data is patched before the base filter runs, so later
            // steps such as the Last24Hours filter see the patched values.
            response.BackupJobs = response.BackupJobs.Select(BackupJobService.PatchMissingLastFinishedRun).ToList();

            return base.FilterRoutedResponse(response);
        }

        protected override BackupJobsResponse FilterUnlicensed(BackupJobsResponse response)
        {
            // An unlicensed caller gets an empty job list rather than a null one.
            response.BackupJobs.Clear();

            return base.FilterUnlicensed(response);
        }

        /// <summary>
        /// Create a WebRoutes link for the service.
        /// </summary>
        /// <param name="machineId">Target machine</param>
        /// <param name="format">Response full or light.  Default null (means Full)</param>
        /// <returns>Link</returns>
        public static Link Link(MachineId machineId, BackupJobResponseFormat? format)
        {
            // A null format means Full, so a link built without a format returns every job,
            // suspended ones included.
            if (format == null)
            {
                format = BackupJobResponseFormat.Full;
            }

            return new BackupJobs
            {
                MachineId = machineId,
                ResponseFormat = format.Value
            }.GetLink();
        }

        /// <summary>
        /// A properly typed and configured helper class
        /// </summary>
        protected override HelperBase RestServiceHelper { get { return new Helper(); } }

        /// <summary>
        /// Derived helper class for BackupJobsService
        /// </summary>
        public class Helper : HelperBase
        {
            /// <summary>
            /// Is the caching feature enabled?
            /// </summary>
            public override bool CacheIsEnabled { get { return true; } }

            /// <summary>
            /// Gets the key fields for the request for use generating the <see cref="RestServiceCache" />.
            /// </summary>
            /// <param name="request">Request</param>
            /// <returns>Keys</returns>
            protected override IEnumerable<string> GetKeyFields(BackupJobs request)
            {
                // The cache is keyed on machine only, so the Full and Last24Hours formats for one
                // machine share a cache key.
                return CollectKeys(request.MachineId);
            }

            /// <summary>
            /// Gets the period for cache expiry for the current request
            /// </summary>
            /// <param name="request">Request</param>
            /// <returns>Period, or null for indefinite cache</returns>
            public override TimeSpan? CacheExpiryTimeSpan(BackupJobs request)
            {
                // Job state changes often, so entries expire after only a very short period.
                return CacheExpiry.VeryShort;
            }

            /// <summary>
            /// Scan the response for links which we may want to pre-fetch
            /// </summary>
            /// <param name="response">Response</param>
            /// <returns>Links</returns>
            protected override IEnumerable<Link> LinksToPrefetch(BackupJobsResponse response)
            {
                // Each listed job's own link is offered for prefetching.
                return response.BackupJobs.Select(job => job.Link);
            }

            public override Maybe<DateTime> LastModified(BackupJobs request, bool forResponse)
            {
                Maybe<JobCache> jobsCache = WebService.Instance.JobsCache;
                // With no jobs cache present, this returns Nothing and no last-modified time is
                // reported.
                return jobsCache.Select(jc => jc.TimeStamp.ToUniversalTime()); ;
            }
        }
    }
}
