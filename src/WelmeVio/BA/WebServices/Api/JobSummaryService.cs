/*
 * Answers GET requests for one backup job execution summary. It looks the execution key up in the
 * history cache and turns the result into a JobSummary that carries self, machine-name, site and
 * report links. The nested Helper tells the REST base how to cache these responses: caching is on
 * with no time-based expiry, entries are keyed by machine id and execution key, and the
 * last-modified time is the history cache timestamp. The report link is prefetched. MkJobSummary
 * is public and static, so any BackupJobExecutionSummary can be shaped the same way.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Poller;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;

namespace WelmeVio.BA.WebServices.Api
{
    public class JobSummaryService : RoutableRestServiceBase<JobSummary, JobSummaryResponse>
    {
        protected override JobSummaryResponse ProcessGet(JobSummary request)
        {
            // The cache is fetched before the try block, so a failure in IfValid is not turned
            // into a 404 by the catch below.
            HistoryCache hc = WebService.Instance.HistoryCache.IfValid();
            try
            {
                BackupJobExecutionSummary bjes = hc
                    .GetSummaryByKey(request.ExecutionKey);
                if (bjes != null)
                {
                    return new JobSummaryResponse { JobSummary = MkJobSummary(bjes, request.GetMachineId()) };
                }
                else
                {
                    throw new HttpError(HttpStatusCode.NotFound, "job summary not found for key " + request.ExecutionKey);
                }
            }
            catch (Exception e)
            {
                // Every exception from the lookup lands here and is rethrown as a 404 that wraps
                // the original error, including the not-found HttpError thrown just above and any
                // failure inside MkJobSummary.
                throw new HttpError(HttpStatusCode.NotFound, e);
            }
        }

        public static Link Link(String key, MachineId machineId)
        {
            return new JobSummary { ExecutionKey = key, MachineId = machineId }.GetLink();
        }

        public class Helper : RestServiceBase<JobSummary, JobSummaryResponse>.HelperBase
        {
            public override Boolean CacheIsEnabled
			{
                get
                {
                    return true;
                }
            }

            public override TimeSpan? CacheExpiryTimeSpan(JobSummary request)
            {
                // Cached responses never expire by time; LastModified below is the value that
                // tracks history cache refreshes.
                return CacheExpiry.Indefinite;
            }

            protected override IEnumerable<Link> LinksToPrefetch(JobSummaryResponse response)
            {
                // MkJobSummary always sets ReportLink, so this yields exactly one link per
                // response.
                yield return response.JobSummary.ReportLink;
            }

            protected override IEnumerable<String> GetKeyFields(JobSummary request)
            {
                return CollectKeys(request.MachineId,request.ExecutionKey);
            }

            public override Maybe<DateTime> LastModified(JobSummary request, Boolean forResponse)
            {
                Maybe<HistoryCache> historyCache = WebService.Instance.HistoryCache;
                // If there is no history cache, the Maybe is empty and no last-modified time is
                // reported.
                return historyCache.Select<DateTime>(hc => hc.TimeStamp.ToUniversalTime());
            }
        }

        protected override RestServiceBase<JobSummary, JobSummaryResponse>.HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public static JobSummary MkJobSummary(BackupJobExecutionSummary s, MachineId machineId)
        {
            String duration = String.Empty;
            // Any exception from formatting is swallowed, so Duration is left as an empty string
            // instead of failing the whole summary.
            try
            {
                duration = TimeSpanFormatter.FormatTimeSpan(s.Duration);
            }
            catch
            {
            }

            // EndTime is derived rather than stored: a start of 10:00 plus a Duration of 1h30m
            // gives 11:30. The Inject calls run after the initializer, so they see the MachineId
            // and ExecutionKey set here.
            return new JobSummary
            {
                MachineId = machineId,
                ExecutionKey = s.Key,
                Name = s.JobName,
                BackupReportStatus = s.Status.ToString(),
                BackupConditions = s.Conditions.Select(BackupConditionHelper.MkBackupCondition).ToList(),
                Description = s.JobDescription,
                Label = s.BackupLabel,
                Size = SimpleByteSizeFormatter.FormatSize(s.Bytes),
                StartTime = s.StartDateTime,
                EndTime = s.StartDateTime + s.Duration,
                Duration = duration,
                ReportLink = BackupReportService.Link(s.Key, machineId),
            }
            .InjectSelfLink()
            .InjectMachineName()
            .InjectSiteId();
        }
    }
}
