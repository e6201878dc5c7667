/*
 * Serves GET requests for job execution summaries taken from the web service's history cache,
 * optionally narrowed to one job, cut down to the newest summary per machine and job, and paged.
 * ProcessGet builds summaries for the request's machine and hands them to filterSummaries, which
 * sorts, deduplicates and pages them and fills in the total, site ID and next-page link.
 * AccumulateResponsesFunc reuses filterSummaries on summaries gathered from several responses, so
 * merged results follow the same ordering and paging rules. The nested Helper turns on response
 * caching, keyed by machine, job and paging values, with freshness taken from the history cache
 * timestamp. The remaining classes are attributes that carry API documentation text for request
 * members and not-found responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Net;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.Poller;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

#region Service: JobSummary

namespace WelmeVio.BA.WebServices.Api
{
    #region JobSummaries service
    /// <summary>
    /// Get job execution summaries.
    /// </summary>
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobsummaries/page/{start}/pagesize/{limit}", "GET", Summary = "Get job execution summaries")]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobsummaries/page/{start}", "GET", Summary = "Get job execution summaries")]
    [Route("/machines/{MachineId}/backupjobs/{JobKey}/jobsummaries", "GET", Summary = "Get job execution summaries")]
    [Route("/machines/{MachineId}/jobsummaries/page/{start}/pagesize/{limit}", "GET", Summary = "Get job execution summaries")]
    [Route("/machines/{MachineId}/jobsummaries/page/{start}", "GET", Summary = "Get job execution summaries")]
    [Route("/machines/{MachineId}/jobsummaries", "GET", Summary = "Get job execution summaries")]
    [AuthenticateAttribute()]
    [RequiredSitePermission()]
    [MachineNotFoundApiResponse()]
    [JobNotFoundApiResponse()]
    public class JobSummaries: IHasMachineId, IPageableRequest, IReturn<JobSummariesResponse>
    {
        /// <summary>
        /// Path value naming the target machine; request.GetMachineId() reads it when building
        /// summaries and links.
        /// </summary>
        [MachineIdApiMember()]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember()]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember()]
        public bool KnownReachableOnly { get; set; }

        [JobKeyApiMember()]
        public string JobKey { get; set; }

        [ApiMember(Description = "Page number", IsRequired = false, ParameterType = "path", DataType = "int")]
        public int? start { get; set; }

        [ApiMember(Description = "Page size", IsRequired = false, ParameterType = "path", DataType = "int")]
        public int? limit { get; set; }

        /// <summary>
        /// When set, filterSummaries keeps one summary per machine and job instead of every
        /// execution.
        /// </summary>
        [ApiMember(Description = "Return only the latest summary for each job", IsRequired = false,
            ParameterType = "query", DataType = "boolean")]
        public bool LatestOnly { get; set; }
    }

    public class JobSummariesResponse: IHasResponseStatus
    {
        [Description("List of job summaries")]
        public List<JobSummary> JobSummaries { get; set; }

        [Description("Site-ID")]
        public string SiteId { get; set; }

        [Description("Link to the next page of summaries")]
        public Link NextPageLink { get; set; }

        [Description("Total number of summaries found")]
        public int Total { get; set; }

        [ResponseStatusDescriptionAttribute]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class JobSummariesService: RoutableRestServiceBase<JobSummaries, JobSummariesResponse>
    {
        protected sealed override JobSummariesResponse ProcessGet(JobSummaries request)
        {
            // A cache entry matches when the part of its key before the first dot equals JobKey; a
            // null or empty JobKey keeps every entry.
            var allSummaries =
                Util.IfValid(WebService.Instance.HistoryCache)
                    .GetSummaries()
                    .Where(j =>
                        String.IsNullOrEmpty(request.JobKey) || request.JobKey == getJobKey(j.Key))
                    .Select(j => JobSummaryService.MkJobSummary(j, request.GetMachineId()));

            return filterSummaries(request, allSummaries);
        }

        private static JobSummariesResponse filterSummaries(JobSummaries request, 
            IEnumerable<JobSummary> summaries)
        {
            // Sorting newest first means that, where DistinctBy keeps the first item of each key,
            // the summary it keeps is the latest one.
            IEnumerable<JobSummary> query = summaries
                .OrderByDescending(s => s.StartTime);

            if (request.LatestOnly)
            {
                // The key joins machine and job, so the same job on two machines keeps two
                // summaries, while executions "job.1" and "job.2" on one machine collapse to one.
                query = query.DistinctBy(s => s.MachineId + ":" + getJobKey(s.ExecutionKey));
            }

            // Materialised once so the total, the returned page and the next-page probe all work
            // on the same list.
            var activeSummaries = query.ToList();

            var scheduleResponse = new JobSummariesResponse();
            scheduleResponse.JobSummaries =
                request.FilterPages(activeSummaries).ToList();
            scheduleResponse.SiteId = WebService.Instance.SiteId;
            // Total counts every summary that survived filtering, before paging, so it can exceed
            // the number of summaries returned.
            scheduleResponse.Total = activeSummaries.Count;
            // A throwaway request for page start+1 with the same limit tests whether a next page
            // would hold anything; the link is set only then, and never when no start was given.
            if (request.start.HasValue && new JobSummaries { start = request.start + 1, limit = request.limit }.FilterPages(activeSummaries).Any())
                scheduleResponse.NextPageLink = Link(request.JobKey,
                    request.GetMachineId(), request.start + 1,
                    request.limit);

            return scheduleResponse;
        }

        /// <summary>
        /// Builds a request object with the given values and lets GetLink turn it into a link; with
        /// a null jobKey the link has no job part.
        /// </summary>
        public static Link Link(string jobKey, MachineId machineId,
            int? pageNumber, int? pageSize)
        {
            return new JobSummaries
            {
                JobKey = jobKey,
                MachineId = machineId,
                start = pageNumber,
                limit = pageSize
            }.GetLink();
        }

        /// <summary>
        /// Same as the overload above, but without a job key, so the link covers every job on the
        /// machine.
        /// </summary>
        public static Link Link(MachineId machineId, int? pageNumber, int? pageSize)
        {
            return new JobSummaries
            {
                MachineId = machineId,
                start = pageNumber,
                limit = pageSize
            }.GetLink();
        }

        /// <summary>
        /// A new Helper is returned on each read; Helper holds no state of its own.
        /// </summary>
        protected override RestServiceBase<JobSummaries, JobSummariesResponse>.HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            public override bool CacheIsEnabled
            {
                get { return true; }
            }

            public override TimeSpan? CacheExpiryTimeSpan(JobSummaries request)
            {
                // Every request of this kind uses the same medium expiry, whatever its paging or
                // job values.
                return CacheExpiry.Medium;
            }

            protected override IEnumerable<Link> LinksToPrefetch(JobSummariesResponse response)
            {
                // Asks for each returned summary's own link to be fetched ahead of time, so the
                // detail views are likely warm when a client follows them.
                return response.JobSummaries.Select(sum => sum.Link);
            }

            protected override IEnumerable<string> GetKeyFields(JobSummaries request)
            {
                // The cache key is built from machine, job key, page and page size only; requests
                // that agree on these four values share a key.
                return CollectKeys(request.MachineId, request.JobKey, request.start, request.limit);
            }

            /// <summary>
            /// Freshness follows the history cache: if there is no cache the Maybe is empty,
            /// otherwise its timestamp is given in UTC so comparisons don't depend on the server's
            /// time zone.
            /// </summary>
            public override Functional.Maybe<DateTime> LastModified(JobSummaries request, bool forResponse)
            {
                var history = WebService.Instance.HistoryCache;
                return history.Select(hc => hc.TimeStamp.ToUniversalTime());
            }
        }

        /// <summary>
        /// Returns the text before the first dot, for example "nightly.42" gives "nightly"; a key
        /// with no dot is returned whole.
        /// </summary>
        private static string getJobKey(string key)
        {
            var parts = key.Split('.');
            return parts.Length > 0 ? parts[0] : key;
        }

        /// <summary>
        /// Combines responses for one request by flattening all their summaries, stamping each with
        /// machine name and site ID, then running filterSummaries again so sorting, LatestOnly,
        /// paging, Total and the next-page link cover the combined set.
        /// </summary>
        protected override Functional.Maybe<AccumulateResponsesDelegate> AccumulateResponsesFunc()
        {
            return Functional.Maybe<AccumulateResponsesDelegate>
                .Just(
                    new AccumulateResponsesDelegate(
                        (request, responses) =>
                            filterSummaries(request,
                                responses.SelectMany(
                                    response => response.JobSummaries,
                                    (response, jobsummary) => jobsummary.InjectMachineName().InjectSiteId()))));
        }
    }
    #endregion
}
#endregion

#region ApiMemberAttributes

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Documents a required string path parameter; the three string parts run together, and each
    /// later part starts with two spaces to separate the sentences.
    /// </summary>
    public class MachineIdApiMemberAttribute : ApiMemberAttribute
    {
        public MachineIdApiMemberAttribute()
        {
            Description = "Unique machine identifier." +
                          "  Use \"localhost\" for the local machine (i.e. no routing)." +
                          "  Use \"all\" to get a list of jobs on all machines.";
            IsRequired = true;
            ParameterType = "path";
            DataType = "string";
        }
    }

    /// <summary>
    /// Documents a required machine object sent in the request body of a POST.
    /// </summary>
    public class MachineApiMemberAttribute : ApiMemberAttribute
    {
        public MachineApiMemberAttribute()
        {
            Description = "Machine details";
            IsRequired = true;
            ParameterType = "body";
            DataType = "Machine";
            Verb = "POST";
        }
    }

    /// <summary>
    /// Documents a required site identifier path parameter.
    /// </summary>
    public class SiteIdApiMemberAttribute : ApiMemberAttribute
    {
        public SiteIdApiMemberAttribute()
        {
            Description = "Unique site identifier.  Use \"localsite\" for the local site.";
            IsRequired = true;
            ParameterType = "path";
            DataType = "string";
        }
    }

    /// <summary>
    /// Documents an optional site name sent in the body.
    /// </summary>
    public class SiteNameApiMemberAttribute : ApiMemberAttribute
    {
        public SiteNameApiMemberAttribute()
        {
            Description = "Human-readable site name.";
            IsRequired = false;
            ParameterType = "body";
            DataType = "string";
        }
    }

    /// <summary>
    /// Documents an optional boolean query flag selecting the shorter timeout.
    /// </summary>
    public class UseShortTimeoutApiMemberAttribute : ApiMemberAttribute
    {
        public UseShortTimeoutApiMemberAttribute()
        {
            Description = "Use a short timeout rather than the standard length timeout";
            IsRequired = false;
            ParameterType = "query";
            DataType = "boolean";
        }
    }

    /// <summary>
    /// Documents an optional boolean query flag limiting retrieval to machines known to be
    /// reachable.
    /// </summary>
    public class KnownReachableOnlyApiMemberAttribute : ApiMemberAttribute
    {
        public KnownReachableOnlyApiMemberAttribute()
        {
            Description = "Only attempt to retrieve results from machines that are known to be reachable";
            IsRequired = false;
            ParameterType = "query";
            DataType = "boolean";
        }
    }

    public class JobKeyApiMemberAttribute : ApiMemberAttribute
    {
        /// <summary>
        /// Lets a request mark its job key as optional; the parameterless constructor below marks
        /// it required.
        /// </summary>
        public JobKeyApiMemberAttribute(bool isRequired)
        {
            Description = "Job key";
            IsRequired = isRequired;
            ParameterType = "path";
            DataType = "string";
        }

        public JobKeyApiMemberAttribute() : this(true)
        {
        }
    }

    /// <summary>
    /// Documents a required execution key path parameter.
    /// </summary>
    public class ExecutionKeyApiMember : ApiMemberAttribute
    {
        public ExecutionKeyApiMember()
        {
            Description = "Execution key";
            IsRequired = true;
            ParameterType = "path";
            DataType = "string";
        }
    }
}
#endregion

#region ApiReponseAttributes
namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Each response attribute below documents a 404 result with its own message; they add no
    /// behaviour beyond the base class.
    /// </summary>
    public class MachineNotFoundApiResponseAttribute : ApiResponseAttribute
    {
        public MachineNotFoundApiResponseAttribute()
            : base(HttpStatusCode.NotFound, "Machine not found")
        {
        }
    }

    public class JobNotFoundApiResponseAttribute : ApiResponseAttribute
    {
        public JobNotFoundApiResponseAttribute()
            : base(HttpStatusCode.NotFound, "Job not found")
        {
        }
    }

    public class JobExecutionNotFoundApiResponseAttribute : ApiResponseAttribute
    {
        public JobExecutionNotFoundApiResponseAttribute()
            : base(HttpStatusCode.NotFound, "Job execution not found")
        {
        }
    }
    
    /// <summary>
    /// Supplies the fixed "Response status" description for ResponseStatus properties such as the
    /// one on JobSummariesResponse.
    /// </summary>
    public class ResponseStatusDescriptionAttribute : DescriptionAttribute
    {
        public ResponseStatusDescriptionAttribute() : base("Response status")
        {
        }
    }
}
#endregion
