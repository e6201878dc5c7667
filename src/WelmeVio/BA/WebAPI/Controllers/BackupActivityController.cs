/*
 * Serves backup activity over HTTP, mapping job executions, history summaries and activity-service
 * records onto the Activity model. The full list merges live executions from the job cache with
 * completed runs from the history cache. The most-recent endpoints prefer active activities and
 * fall back to the latest ended one. Hierarchy and Cancel resolve an activity from a GUID in the
 * route, and Cancel checks two conditions before asking the job service to stop it. Report finds
 * or builds an HTML report file and redirects the client to it under /reports on the same host.
 */
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupReporting.ReportCache;
using WelmeVio.BA.Poller;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Activity = WelmeVio.BA.WebAPI.Models.Activity;
using BackupJob = WelmeVio.BA.BackupJobs.BackupJob;

namespace WelmeVio.BA.WebAPI.Controllers
{
    [RoutePrefix("api/v1/BackupActivity")]
    public class BackupActivityController : ApiControllerWithHierarchy
    {
        #region Localized Settings
        /// <summary>
        /// Message templates with a {0} placeholder that CancelActivity fills with the raw id from
        /// the route.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification]
        static string lsActivityNotFound;

        [LocalizedSetting, LocalizedSettingVerification]
        static string lsActivityNotCancellable;
        #endregion

        /// <summary>
        /// Load localized resources
        /// </summary>
        static BackupActivityController()
        {
            #region Localized Resource initialization
            // These defaults are assigned before LocalizedSettings.Load runs for this type, so
            // they are the values in place for any field that call leaves unchanged.
            lsActivityNotFound = "Activity {0} not found.";
            lsActivityNotCancellable = "Activity {0} cannot be cancelled at this stage.";
            #endregion /* Localized Resource initialization */

            LocalizedSettings.Load(typeof(BackupActivityController));
        }

        /// <summary>
        /// Get list of backup activities
        /// </summary>
        /// <returns></returns>
        [ResponseType(typeof(IEnumerable<Activity>))]
        public IHttpActionResult Get()
        {
            try
            {
                // The Start and End debug entries bracket the whole listing, and the End entry
                // carries the total count returned.
                EventLog.LogDebug(nameof(BackupActivityController) + "-" + nameof(Get), "Start");
                // Each cached job's runtime state yields its executions, and SelectMany flattens
                // them to one entry per execution, sorted newest CreateDate first before mapping;
                // for example, jobs with 2 and 3 executions give 5 activities.
                var allActivities = JobCache.Instance.GetJobs().Select(job => new { job, runtimeState = job.RuntimeState })
                                             .Select(a => new { a, jobExecutions = a.runtimeState.GetExecutions() })
                                             .SelectMany(a => a.jobExecutions, (a, execution) => new { a, execution })
                                             .OrderByDescending(a => a.execution.CreateDate)
                                             .Select(a => MapperHelper.Map<Activity>(a.execution, Url))
                                             .ToList();

                // Waits for the history cache refresh to finish so the summaries read next are not
                // a stale snapshot.
                HistoryCache.Instance.RefreshMe(RefreshOptions.WaitForRefreshToComplete);
                // Summaries are materialized once with ToList, then ordered newest StartDateTime
                // first and mapped with the request's Url helper.
                var summaries = HistoryCache.Instance.GetSummaries()
                                            .ToList()
                                            .OrderByDescending(backupExecutionSummary => backupExecutionSummary.StartDateTime)
                                            .Select(backupExecutionSummary => MapperHelper.Map<Activity>(backupExecutionSummary, Url))
                                            .ToList();

                // History entries go after the live executions, so the result is two newest-first
                // blocks rather than one list merged by date.
                allActivities.AddRange(summaries);

                EventLog.LogDebug(nameof(BackupActivityController) + "-" + nameof(Get), $"End ({allActivities?.Count})");

                return Ok(allActivities);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", "Failed generating a list of activities.", ex);
                // A failure in either cache or in mapping returns 500 with the exception wrapped
                // in OperationResult instead of a partial list.
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }

        /// <summary>
        /// Returns the most recent top-level activity
        /// </summary>
        /// <returns></returns>
        [ResponseType(typeof(Activity))]
        [Route("MostRecentTopLevel")]
        public IHttpActionResult GetMostRecentTopLevelActivity()
        {
            try
            {
                // Active activities take precedence, and FirstOrDefault picks whichever one the
                // service lists first.
                var mostRecentActivity = ActivityService.GetInstance().ListActiveActivities().FirstOrDefault();
                if (mostRecentActivity == null)
                {
                    // Only when nothing is active does it ask for a single ended activity.
                    mostRecentActivity = ActivityService.GetInstance().ListEndedActivities(1).FirstOrDefault();
                }
                if (mostRecentActivity == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(404, "No recent activitiy is available.", ""));
                }
                try
                {
                    // Mapping has its own handler so the logged error can name the activity's
                    // Description.
                    return Ok(MapperHelper.Instance.Map<Activity>(mostRecentActivity, Url));
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", $"Failed converting activity '{mostRecentActivity.Description}' to {nameof(Activity)}", ex);
                    return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", "Failed to GetMostRecentTopLevelActivity().", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }


        /// <summary>
        /// Returns the most recent top-level activity for a job
        /// </summary>
        /// <returns></returns>
        [ResponseType(typeof(Activity))]
        [Route("MostRecentTopLevelForJob/{jobId}")]
        public IHttpActionResult GetMostRecentTopLevelActivityForJob(string jobId)
        {
            try
            {
                BackupJob job = null;
                // A blank jobId skips the job lookup and leaves job null, so the search below
                // ignores jobs; a non-blank id unknown to JobCache returns 404 instead.
                if (!StringHelper.IsNullOrWhiteSpace(jobId))
                {
                    job = JobCache.Instance.GetJobByKey(jobId);
                    if (job == null)
                    {
                        return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"Job {jobId} not found", ""));
                    }
                }
                var activities = ActivityService.GetInstance().ListActiveActivities();
                WelmeVio.Activities.Activity mostRecentActivity = null;
                // If a job was specified, try to find activities for that job
                if (job != null)
                {
                    // Matches activities whose JobKey equals the raw jobId string exactly.
                    mostRecentActivity = activities.Where(a => a.JobKey == jobId).FirstOrDefault();
                }
                if (mostRecentActivity == null)
                {
                    // Nothing has been found yet, take the most recent activitiy regardless of job
                    mostRecentActivity = activities.FirstOrDefault();
                }
                if (mostRecentActivity == null)
                {
                    // Ended activities are consulted only when no activity at all is active, and
                    // they are not filtered by job; if job A is requested, nothing is active and
                    // the last ended run belongs to job B, B's activity is returned.
                    activities = ActivityService.GetInstance().ListEndedActivities(1);
                    mostRecentActivity = activities.FirstOrDefault();
                }
                if (mostRecentActivity == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(404, "No recent activitiy is available.", ""));
                }
                try
                {
                    return Ok(MapperHelper.Instance.Map<Activity>(mostRecentActivity, Url));
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", $"Failed converting activity '{mostRecentActivity.Description}' to {nameof(Activity)}", ex);
                    return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", "Failed to GetMostRecentTopLevelActivity().", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }

        /// <summary>
        /// Returns a list of activities from a root activity, in the bottom up order.
        /// </summary>
        /// <returns></returns>
        [ResponseType(typeof(IEnumerable<Activity>))]
        [Route("Hierarchy/{id}")]
        public IHttpActionResult GetActivityHierarchy(string id)
        {
            try
            {
                Guid guid = Guid.Empty;
                WelmeVio.Activities.Activity activity = null;
                // An id that does not parse as a GUID leaves activity null and gets the same 404
                // as an unknown GUID.
                if (Guid.TryParse(id, out guid))
                {
                    activity = ActivityService.GetInstance().FetchActivityByGuid(guid);
                }

                if (activity == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, $"Activity {id} not found.", ""));
                }

                List<Activity> result = new List<Activity>();
                // The list starts empty and is filled by GetFlattenedActivityHierarchy from the
                // root activity, with Url passed along for link generation.
                GetFlattenedActivityHierarchy(activity, result, Url);
                return Ok(result);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", $"Failed to GetActivityHierarchy(\"{id}\").", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }

        /// <summary>
        /// Cancels an activity
        /// </summary>
        /// <param name="id">ID of the activity</param>
        /// <returns></returns>
        [ResponseType(typeof(OperationResult))]
        [Route("Cancel/{id}")]
        public IHttpActionResult CancelActivity(string id)
        {
            try
            {
                Guid guid = Guid.Empty;
                WelmeVio.Activities.Activity activity = null;
                // Same lookup as the hierarchy action: an unparseable id and an unknown GUID both
                // end in the 404 below.
                if (Guid.TryParse(id, out guid))
                {
                    activity = ActivityService.GetInstance().FetchActivityByGuid(guid);
                }

                if (activity == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, lsActivityNotFound.FormatWith(id), ""));
                }

                // Only allow cancellation if this activity has a CancelButtonEnabled property that is parked or running, 
                // and the activity is a backup job.
                if ((activity.Detail as IGetCancelButtonEnabledProperty)?.CancelButtonEnabled != true
                 || (JobService.Instance.JobExecutionCanBeCancelled(activity.Key) == false))
                {
                    // Returns 403 when Detail does not implement the interface, when its flag is
                    // false, or when the job service refuses; a null Detail also fails, because
                    // the null-conditional yields null, which is not true.
                    return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, lsActivityNotCancellable.FormatWith(id), ""));
                }

                // cancel it
                if (JobService.Instance.IsJobExecutionCancelled(activity.Key) == false)
                {
                    // Cancellation is requested only if it is not already in progress, yet Success
                    // is returned either way, so a repeated cancel request gets the same answer.
                    JobService.Instance.CancelJobExecution(activity.Key);
                }
                return Ok(OperationResult.Success);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Major, nameof(BackupActivityController), "", $"Failed to cancel activity (\"{id}\").", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }

        /// <summary>
        /// Returns a report of a backup activity
        /// </summary>
        /// <param name="reportKey">ID of the report</param>
        /// <returns></returns>
        [ResponseType(typeof(OperationResult))]
        [Route("Report/{reportKey}", Name = "BackupReportByKeyRoute")]
        public IHttpActionResult GetActivityReport(string reportKey)
        {
            // Get the most recent cached report file, if exists.
            // Otherwise build a report.
            // Return the report file.

            if (StringHelper.IsNullOrWhiteSpace(reportKey))
            {
                // A missing or blank key is rejected with 400 before any report cache is built.
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "No reportKey is specified in the request.", ""));
            }

            var reportsProvider = BackupHistory.GetInstance();
            // A disk-backed cache wraps an in-memory HtmlReportCache fed by backup history; the
            // Unsafe report type below selects the long report file.
            var htmlReportCache = new HtmlReportCache_Disk(new HtmlReportCache(reportsProvider), BasicPreferences.GetInstance());
            // returns path to the Long Report.
            string resultPath = htmlReportCache.GetLatestCachedFileName(reportKey, HtmlReportType.Unsafe);
            // Treats the cache as missed both when no name is recorded and when the named file is
            // no longer on disk.
            if (StringHelper.IsNullOrWhiteSpace(resultPath) || !File.Exists(resultPath))
            {
                // On a miss, the report is rebuilt from the execution's stored BackupReport, if
                // the execution and its report exist.
                var execution = reportsProvider.FetchExecution(new ExecutionKey(reportKey));
                if (execution?.BackupReport != null)
                {
                    // SingleReportProvider exposes just this one report, so generation covers only
                    // this key; the resulting path is then looked up again through the disk cache.
                    SingleReportProvider singleReportProvider = new SingleReportProvider(execution.BackupReport);
                    IHtmlReportCache singleReportCache = new HtmlReportCache(singleReportProvider);

                    singleReportCache.GenerateHtmlReports(reportKey); // <= this is not a async method...

                    // returns path to the Long Report.
                    resultPath = htmlReportCache.GetLatestCachedFileName(reportKey, HtmlReportType.Unsafe);
                }
                if (StringHelper.IsNullOrWhiteSpace(resultPath) || !File.Exists(resultPath))
                {
                    // Reached when there is no stored report or regeneration produced no file;
                    // resultPath in the message may be empty.
                    return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, $"Report '{resultPath}' not found for reportKey {reportKey}.", ""));
                }
            }
            // Only the file name is kept, so the local directory never appears in the URL.
            var resultFilename = Path.GetFileName(resultPath);
            // Example: resultPath: "C:\\ProgramData\\WelmeVio\\PrineRex 6\\Reports/SQL-local-20160128170616.report.html";
            //   Full URL elements: (baseUrl)/reports/(name of file)
            var baseUrl = new Uri(Url.Request.RequestUri.GetLeftPart(UriPartial.Authority));
            var reportUrl = new Uri(baseUrl, $"{"/reports"}/{resultFilename}");

            // The client is redirected to the static report URL instead of being sent the file
            // body.
            return Redirect(reportUrl);
        }
    }
}
