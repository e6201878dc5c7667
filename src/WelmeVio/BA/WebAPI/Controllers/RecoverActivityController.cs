#region Using Declarations
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Routing;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Logging;

using WelmeVio.BA.WebAPI.SignalR;
using System.Web.Http.Description;
using WelmeVio.BA.Restore.Reporting;






#endregion



namespace WelmeVio.BA.WebAPI.Controllers
{
    /// <summary>
    /// Controller to query activity and restore/recovery related information
    /// </summary>
    /// 
    [RoutePrefix("api/v1/RecoverActivity")]
    public class RecoverActivityController : ApiControllerWithHierarchy
    {
        #region API method implementations

        /// <summary>
        /// Returns the most recent top level activity, if any, that happened in currently running or last session
        /// </summary>
        /// <returns>The most recent Activity object, if API call succeeds<br/>OperationResult with HttpStatusCode.NotFound, if no statistically recent restore activity is found<br/>OperationResult with HttpStatusCode.InternalServerError, if any other execption occurs</returns>
        [Route("MostRecentTopLevel")]
        [ResponseType(typeof(Activity))]
        public IHttpActionResult GetMostRecentTopLevelActivity()
        {
            try
            {
                // Can return either the running activity or the last one that finished; null means
                // there is neither.
                WelmeVio.Activities.Activity activity = RecoveryController.CurrentOrLastActivity;
                if (activity != null)
                {
                    try
                    {
                        // A mapping failure is caught here so it can be logged with the activity
                        // description, which the outer handler cannot include.
                        var uiActivity = MapperHelper.Instance.Map<Activity>(activity, Url);
                        return Ok(uiActivity);
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, "RecoverActivityController", "", string.Format("Failed converting activity '{0}' to Activity", activity.Description), ex);
                        return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
                    }
                }
                else
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, "Activity not found", string.Empty));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "RecoverActivityController", "", "Failed to GetMostRecentTopLevelActivity", ex);

                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }


        /// <summary>
        /// Returns the entire activity hierarchy. Intended to be invoked once in the beginning. If a client already has the hierarchy then updates to activities can be recieved via SignalR instead of calling this method.
        /// </summary>
        /// <returns>An IHttpActionResult object wrapping a list of Activity objects if API call succeeds<br/>OperationResult with HttpStatusCode.NotFound, if no statistically recent restore activity is found<br/>OperationResult with HttpStatusCode.InternalServerError, if any other execption occurs while listing the restore activities</returns>
        [Route("Hierarchy")]
        [ResponseType(typeof(IEnumerable<Activity>))]
        public IHttpActionResult GetActivityHierarchy()
        {
            try
            {
                // The list is filled in place by the helper, so this method returns the whole
                // hierarchy as one flat list.
                var flattenedHierarchy = new List<Activity>();
                WelmeVio.Activities.Activity activity = RecoveryController.CurrentOrLastActivity;
                if (activity == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, "No current recovery", string.Empty));
                }
                // Url is passed in so that each mapped activity can be given links built from this
                // request's routes.
                GetFlattenedActivityHierarchy(activity, flattenedHierarchy, Url);
                return Ok(flattenedHierarchy);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "RecoverActivityController", "", "Failed to GetActivityHierarchy", ex);

                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }





        /// <summary>
        /// Retrieves the report for the Restore/Recover activity
        /// </summary>
        /// <param name="reportKey">The restore/recovery activity identifier</param>
        /// <returns>An IHttpActionResult value, which contains either (HttpResponseMessage with HttpStatusCode.OK and HTML content, if API call succeeds<br/>OperationResult with HttpStatusCode.NotFound, if report cannot be found<br/>OperationResult with HttpStatusCode.InternalServerError, if any other error occurs</returns>
        [Route("Report/{reportKey}", Name = "RestoreReportByKeyRoute")]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult GetReport(string reportKey)
        {
            // A refresh that times out is only logged; the lookup still runs against whatever
            // reports are already loaded.
            if (!RestoreReportsProxy.Instance.RefreshAndWaitUntilTimeout())
            {
                EventLog.LogDebug("RecoverActivityController", "GetReport - Restore reports refresh timed out");
            }
            try
            {
                // A null result means no report matches the key, which is answered with NotFound.
                ReportSettings restoreReportInfo = RestoreReportsProxy.Instance.FetchReport(reportKey);
                if (restoreReportInfo == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(1, "Restore report not found", string.Format("Report key = '{0}'", reportKey)));
                }
                // Sent as a UTF-8 HTML page in a plain response message, so it is not wrapped in
                // the usual OperationResult shape.
                var content = new StringContent(restoreReportInfo.ToSummaryReportHTML(), Encoding.UTF8, "text/html");
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = content;
                return ResponseMessage(response);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "RecoverActivityController", "", string.Format("GetReport({0}) ", reportKey), ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }

        }
        #endregion API method implementations

    }
}
