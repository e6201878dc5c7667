/*
 * Serves CryptoSafeGuard scan results over HTTP in three shapes: a flat list, a list grouped per
 * job, or the results of one job. GetResults merges two sources. One is the report service's
 * execution summaries, each joined to its fetched job and to any scan result file that has the
 * same execution key. The other is scan result files whose execution key matches no summary.
 * FilterAndSortResults then sorts the merged containers newest first, drops those without
 * CryptoSafeGuard content or with a null overall result, and stops at the requested count. Finally
 * the mapper helper turns each container into the response model.
 */
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Services;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Services;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Description;
using BackupJob = WelmeVio.BA.BackupJobs.BackupJob;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    public class CryptoSafeGuardResultsController : ApiController
    {
        private readonly IReportService reportService;
        private readonly IResultService resultService;
        private readonly IJobService jobService;
        private readonly IMapperHelper mapperHelper;

        static CryptoSafeGuardResultsController()
        {
            // A static constructor runs once per type, before the first instance is created, so
            // the localized settings are loaded before any request is handled.
            LocalizedSettings.Load(typeof(CryptoSafeGuardResultsController));
        }

        public CryptoSafeGuardResultsController(IReportService reportService, IResultService resultService, IJobService jobService, IMapperHelper mapperHelper)
        {
            this.reportService = reportService;
            this.resultService = resultService;
            this.jobService = jobService;
            this.mapperHelper = mapperHelper;
        }

        [Route("api/v1/CryptoSafeGuard/Results")]
        [ResponseType(typeof(IEnumerable<CryptoSafeGuardScanResultWithJobInfo>))]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns all CryptoSafeGuard scan results.", typeof(IEnumerable<CryptoSafeGuardScanResultWithJobInfo>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetAllResults(int maxResults = int.MaxValue)
        {
            // maxResults caps the whole flat list, not each job; the int.MaxValue default leaves
            // it effectively unlimited.
            return Ok(MapResults<CryptoSafeGuardScanResultWithJobInfo>(GetResults(), maxResults));
        }

        [Route("api/v1/CryptoSafeGuard/BackupJob/Results")]
        [ResponseType(typeof(IEnumerable<CryptoSafeGuardScanResults>))]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns all CryptoSafeGuard scan results grouped by job.", typeof(IEnumerable<CryptoSafeGuardScanResults>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetAllResultsGroupedByJob(int maxResultsPerJob = int.MaxValue)
        {
            var responseData = new List<CryptoSafeGuardScanResults>();

            // Groups are ordered by job id, and the cap applies separately inside each group, so
            // maxResultsPerJob = 3 with two jobs can return up to six results.
            foreach (var resultsGrouping in GetResults().GroupBy(r => r.JobId).OrderBy(g => g.Key))
            {
                // Each group fetches its job again to get its name and type; groups whose job can
                // no longer be fetched come back null and are left out.
                var results = MapJobResultsToScanResults(resultsGrouping.Key, resultsGrouping, maxResultsPerJob);

                if (results != null)
                {
                    responseData.Add(results);
                }
            }

            return Ok(responseData);
        }

        [Route("api/v1/CryptoSafeGuard/BackupJob/{jobId}/Results")]
        [ResponseType(typeof(IEnumerable<CryptoSafeGuardScanResult>))]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns all CryptoSafeGuard results for the specified job.", typeof(IEnumerable<CryptoSafeGuardScanResult>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetJobResults(string jobId, int maxResults = int.MaxValue)
        {
            // The job is looked up first so an unknown id gives 404 rather than an empty 200 list.
            var backupJob = GetBackupJob(jobId);
            if (backupJob == null)
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, string.Format("Job '{0}' not found", jobId), ""));
            }

            // The full merged set is built and then narrowed to this job's id.
            var results = GetResults().Where(r => r.JobId == jobId);

            return Ok(MapResults<CryptoSafeGuardScanResult>(results, maxResults));
        }

        [ExcludeFromCodeCoverage]
        private CryptoSafeGuardScanResults MapJobResultsToScanResults(string jobId, IEnumerable<CryptoSafeGuardResultContainer> results, int maxResults)
        {
            // A job that can no longer be fetched yields null, and the caller skips it.
            var job = GetBackupJob(jobId);
            if (job == null)
            {
                return null;
            }

            // JobType is null when the job has no backup engine. Results is materialized here, so
            // filtering and mapping happen now rather than at serialization.
            var jobResults = new CryptoSafeGuardScanResults
            {
                JobId = jobId,
                JobName = job.Name,
                JobType = job.BackupEngine?.BackupEngineType.ToString(),
                Results = MapResults<CryptoSafeGuardScanResult>(results, maxResults).ToList()
            };

            return jobResults;
        }

        private IEnumerable<CryptoSafeGuardResultContainer> GetResults()
        {
            var executionSummaries = reportService.GetExecutionSummaries();
            var backupJobs = GetBackupJobs(executionSummaries);
            var scanResults = GetScanResults();
            // These keys mark scan files already covered by a summary, so the first part of the
            // result does not emit them a second time.
            var executionSummmaryExecutionKeys = executionSummaries.Select(i => i.ExecutionKey).ToList();

            // The sequence is lazy and is only built when enumerated. Summaries whose job could
            // not be fetched are dropped. The order of the two parts does not matter, because
            // FilterAndSortResults re-sorts by date.
            return scanResults
                    .Where(scanResult => !executionSummmaryExecutionKeys.Contains(scanResult.Key))
                    .Select(scanResult => GetResultsWithoutExecutionSummaries(scanResult.Value))
                .Concat(executionSummaries.Where(summary => backupJobs.ContainsKey(summary.JobKey)).Select(
                    summary => GetResult(backupJobs[summary.JobKey], summary, scanResults)));
        }

        /// <summary>
        /// Grouping by JobKey fetches each job only once. GetResults looks entries up by
        /// summary.JobKey, so this keying relies on each fetched job's Key equalling the key it was
        /// fetched with.
        /// </summary>
        private Dictionary<string, BackupJob> GetBackupJobs(IEnumerable<BackupJobExecutionSummary> executionSummaries)
        {
            return executionSummaries
                .GroupBy(s => s.JobKey)
                .Select(s => GetBackupJob(s.Key))
                .Where(job => job != null)
                .ToDictionary(job => job.Key, job => job);
        }

        private Dictionary<string, CryptoSafeGuardResultFileInfo> GetScanResults()
        {
            // ToDictionary throws ArgumentException if two result files share an execution key.
            // CancellationToken.None means this read cannot be cancelled.
            return resultService.GetResults(CancellationToken.None).ToDictionary(r => r.ExecutionKey, r => r);
        }

        private static CryptoSafeGuardResultContainer GetResult(BackupJob backupJob, BackupJobExecutionSummary executionSummary, Dictionary<string, CryptoSafeGuardResultFileInfo> scanResults)
        {
            CryptoSafeGuardResultFileInfo scanResult;
            // When a scan file shares the summary's execution key, the container carries both.
            // Otherwise it carries only the summary and is shown later only if it has conditions
            // or report sections.
            return scanResults.TryGetValue(executionSummary.ExecutionKey, out scanResult) ? new CryptoSafeGuardResultContainer(backupJob, executionSummary, scanResult) : new CryptoSafeGuardResultContainer(backupJob, executionSummary);
        }

        [ExcludeFromCodeCoverage]
        private CryptoSafeGuardResultContainer GetResultsWithoutExecutionSummaries(CryptoSafeGuardResultFileInfo scanResult)
        {
            return new CryptoSafeGuardResultContainer(scanResult);
        }

        /// <summary>
        /// Only ArgumentException from the job service is turned into null; any other exception
        /// propagates and fails the request.
        /// </summary>
        private BackupJob GetBackupJob(string jobId)
        {
            try
            {
                return jobService.FetchJob(jobId);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private IEnumerable<T> MapResults<T>(IEnumerable<CryptoSafeGuardResultContainer> results, int maxResults)
            where T : CryptoSafeGuardScanResult
        {
            // The request's UrlHelper is passed to the mapper with each container. Select is lazy,
            // so mapping runs when the caller enumerates the result.
            return FilterAndSortResults(results, maxResults).Select(result => mapperHelper.Map<T>(result, Url));
        }

        private IEnumerable<CryptoSafeGuardResultContainer> FilterAndSortResults(IEnumerable<CryptoSafeGuardResultContainer> results, int maxResults)
        {
            // Note: this filtering and sorting could be done in a customized Automapper type converter
            // but then it would be harder to enforce the counts (as the length of an result-collection is not known by custom type converter).
            var filteredResults = new List<CryptoSafeGuardResultContainer>();

            // Sorting newest first before capping means the cap keeps the most recent entries:
            // with five qualifying results and maxResults = 2, the two latest are returned.
            foreach (var result in results.OrderByDescending(r => r.DateTime))
            {
                if (ShouldIncludeInResponse(result))
                {
                    var scanResult = result.ScanResult;

                    // A scan file whose overall result value is null is logged and skipped, and it
                    // does not count toward maxResults.
                    if (scanResult != null && scanResult.OverallResult.Value == null)
                    {
                        EventLog.LogDebug(nameof(CryptoSafeGuardResultsController), $"OverallResult for file '{scanResult.FilePath}' is null due to possible file corruption");
                        continue;
                    }

                    filteredResults.Add(result);

                    // The count is checked after each addition, so the loop stops as soon as the
                    // cap is reached and later containers are never inspected.
                    if (filteredResults.Count >= maxResults)
                    {
                        break;
                    }
                }
            }

            return filteredResults;
        }

        /// <summary>
        /// Checks run from cheapest to most expensive, so the report service is queried only for
        /// summary-only containers with no conditions.
        /// </summary>
        private bool ShouldIncludeInResponse(CryptoSafeGuardResultContainer result)
        {
            if (result.ScanResult != null)
            {
                // Always include ransomware results.
                return true;
            }

            // Check if we have any conditions for CryptoSafeGuard. This would mean we always have conditions in this backupreport, therefore include it! It's always correct to do so.
            if (result.CryptoSafeGuardConditions.Any())
            {
                return true;
            }

            // If GetReport returns null, the null-conditional makes the whole Count expression
            // null, and null > 0 is false, so the result is excluded.
            return reportService.GetReport(result.ExecutionSummary.ExecutionKey)
                ?.GetSections<CryptoSafeGuardSection>().Count > 0;
        }
    }
}
