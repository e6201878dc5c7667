#region Using Declarations
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.Destinations;
using WelmeVio.BA.WebAPI.SignalR;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Text;
using Swashbuckle.Swagger.Annotations;
using BackupDestination = WelmeVio.BA.BackupDestinations.BackupDestination;

#endregion



namespace WelmeVio.BA.WebAPI.Controllers
{
	/// <summary>
	/// Controller to handle backup destination related APIs	
	/// </summary>
	/// 
	public class BackupDestinationController : ApiController
	{

        #region Member constants

        /// <summary>
        /// Amazon S3 regions
        /// </summary>
        [LocalizedSetting]
        private static string lsRegionName_USEastNVirginia = "US East (N. Virginia)";
        [LocalizedSetting]
        private static string lsRegionName_USEastOhio = "US East (Ohio)";
        [LocalizedSetting]
        private static string lsRegionName_USWestNCalifornia = "US West (N. California)";
        [LocalizedSetting]
        private static string lsRegionName_USWestOregon = "US West (Oregon)";
        [LocalizedSetting]
        private static string lsRegionName_CanadaCentral = "Canada (Central)";
        [LocalizedSetting]
        private static string lsRegionName_AsiaPacificMumbai = "Asia Pacific (Mumbai)";
        [LocalizedSetting]
        private static string lsRegionName_AsiaPacificSeoul = "Asia Pacific (Seoul)";
        [LocalizedSetting]
        private static string lsRegionName_AsiaPacificSingapore = "Asia Pacific (Singapore)";
        [LocalizedSetting]
        private static string lsRegionName_AsiaPacificSydney = "Asia Pacific (Sydney)";
        [LocalizedSetting]
        private static string lsRegionName_AsiaPacificTokyo = "Asia Pacific (Tokyo)";
        [LocalizedSetting]
        private static string lsRegionName_EUFrankfurt = "EU (Frankfurt)";
        [LocalizedSetting]
        private static string lsRegionName_EUIreland = "EU (Ireland)";
        [LocalizedSetting]        
        private static string lsRegionName_EULondon = "EU (London)";
        [LocalizedSetting]
        private static string lsRegionName_SouthAmericaSaoPaulo = "South America (São Paulo)";


        #endregion Member constants

        /// <summary>
        /// The task sampling interval (300ms)
        /// </summary>
        private static readonly int PollingInterval = 300;

        /// <summary>
        /// Localized Amazon S3 region names
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> _knownAmazonS3Regions;


        /// <summary>
        /// Static constructor to load configurable strings
        /// </summary>
        static BackupDestinationController()
        {
            // Loads the localized values into the region-name fields before the dictionary below
            // copies them, so the table holds translated names rather than the English defaults.
            LocalizedSettings.Load(typeof(BackupDestinationController));

            // Maps an S3 region code such as "us-east-1" to its display name; a code not listed
            // here has no entry.
            _knownAmazonS3Regions = new System.Collections.Generic.Dictionary<string, string>()
            { 
                { "us-east-1", lsRegionName_USEastNVirginia }
                , { "us-east-2", lsRegionName_USEastOhio }
                , { "us-west-1", lsRegionName_USWestNCalifornia }
                , { "us-west-2", lsRegionName_USWestOregon }
                , { "ca-central-1", lsRegionName_CanadaCentral }
                , { "ap-south-1", lsRegionName_AsiaPacificMumbai }
                , { "ap-northeast-2", lsRegionName_AsiaPacificSeoul }
                , { "ap-southeast-1", lsRegionName_AsiaPacificSingapore }
                , { "ap-southeast-2", lsRegionName_AsiaPacificSydney }
                , { "ap-northeast-1", lsRegionName_AsiaPacificTokyo }
                , { "eu-central-1", lsRegionName_EUFrankfurt }
                , { "eu-west-1", lsRegionName_EUIreland }
                , { "eu-west-2", lsRegionName_EULondon }
                , { "sa-east-1", lsRegionName_SouthAmericaSaoPaulo }
            };
        }


        /// <summary>
        /// Gets known Amazon S3 regions
        /// </summary>
        /// <returns>KnownAmazonS3Regions</returns>
        public static System.Collections.Generic.Dictionary<string, string> KnownAmazonS3Regions
        {
            // Returns the shared instance itself, so a caller that adds or removes entries changes
            // the table for every later caller.
            get { return _knownAmazonS3Regions; }
        }


        #region API method implementations

       /// <summary>
       /// Starts a destination check for the specified backup destination.
       /// </summary>
       /// <returns>A value of type OperationResult with ResultValue holding an Activity Id for the destination test, if API call succeeds.<br/>OperationResult with HttpStatusCode.BadRequest, if API call fails due to invalid request<br/>OperationResult with HttpStatusCode.InternalServerError, if any other execption occurs while running the destination check</returns>
             
        [HttpPost]
        [Route("api/v1/BackupDestination/test")]
        [ResponseType(typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.OK, "Returns an OperationResult object with ResultValue holding an Activity Id for the destination test.", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The specified backup destination is null.", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the error.", typeof(OperationResult))]
        public IHttpActionResult TestDestination(DestinationCheckRequest checkRequest)
        {
            // A null request and a request with no destination are both answered with BadRequest.
            var backupDestination = checkRequest?.Destination;
            if (backupDestination == null)
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, string.Format("{0} is null", nameof(checkRequest.Destination)), string.Empty));

            // The job id travels in the mapping context so the mapped destination can be tied to
            // the job; Options may be null, which leaves JobId null.
            var destBA = MapperHelper.Instance.Map<BackupDestination>(backupDestination, new BackupDestinationJobContext() { JobId = checkRequest.Options?.JobId });

            var destinationAnalyser = new DestinationAnalyser(destBA);
            // Settings are saved before the key is handed out, so a report or status request made
            // with the returned id can find this check.
            destinationAnalyser.SaveSettings();
            // The activity id returned to the caller is derived from the analyser key, the same
            // key GetReport receives.
            var destinationCheckActivityId = ActivityHelper.ToId(destinationAnalyser.Key);

            // The check runs in the background and the request returns at once; progress reaches
            // clients through SignalR notifications rather than this response.
            System.Threading.Tasks.Task.Run(() =>
            {
                // The UrlHelper is captured now and passed in, so activity links can still be
                // built after the request has finished.
                DoDestinationCheck(destBA, destinationAnalyser, this.Url);
            });
            return Ok(OperationResult.SuccessWithValue(destinationCheckActivityId));
        }

        


        /// <summary>
        /// Retrieves the report for the Destination check operation. The reports are retained only for 2 days
        /// </summary>
        /// <param name="reportKey">The destination check activity identifier</param>
        /// <returns>An IHttpActionResult value, which contains either: <br/>
        /// HttpResponseMessage with HttpStatusCode.OK and HTML content, if API call succeeds<br/>
        /// OperationResult with HttpStatusCode.NotFound, if report cannot be found<br/>OperationResult with HttpStatusCode.InternalServerError, if any other error occurs</returns>
        [HttpGet]
        [Route("api/v1/BackupDestination/Report/{reportKey}", Name = "DestinationCheckreportByKeyRoute")]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult GetReport(string reportKey)
        {
            try
            {
                // A null result means no saved settings exist for this key, which is reported as
                // NotFound rather than as an error.
                DestinationAnalyser destinationAnalyser = DestinationAnalyser.CreateFromSettings(reportKey);
                if (destinationAnalyser == null)
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(1, "Destination check settings not found", string.Format("Report key = '{0}'", reportKey)));

                // Settings can exist before the check has produced a report, for example while it
                // is still running, so that case gets its own NotFound code.
                if (destinationAnalyser.Report == null)
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(2, "Destination check report not available", string.Format("Report key = '{0}'", reportKey)));

                var content = new StringContent(destinationAnalyser.Report.ToHTML(), Encoding.UTF8, "text/html");
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = content;

                return ResponseMessage(response);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "BackupDestinationController", "", string.Format("GetReport({0}) ", reportKey), ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }



        /// <summary>
        /// Action method to return cloud file icons. Any urls beginning with GET api/v1/BackupDestination/imgs/ are redirected to /imgs, e.g. api/v1/BackupDestination/imgs/aws.png redirects to /imgs/aws.png.
        /// </summary>
        /// <param name="image">The image url string</param>
        [HttpGet]
        [Route("api/v1/BackupDestination/imgs/{*image}")]
        public IHttpActionResult GetImage(string image)
        {
            // The relative path starts with "/", so it replaces the whole request path and keeps
            // only the scheme, host and port of the request.
            var url = new System.Uri(this.Request.RequestUri, string.Format("{0}/{1}", "/imgs", image));
            return Redirect(url);
        }
        #endregion API method implementations




        #region Helper methods

        /// <summary>
        /// Helper method to aid with destination check
        /// </summary>
        /// <param name="destination">The destination on which check is to be run</param>
        /// <param name="destinationAnalyser">An instance of DestinationAnalyser</param>
        /// <param name="urlHelper">An instance of UrlHelper</param>
        private void DoDestinationCheck(BackupDestination destination, DestinationAnalyser destinationAnalyser, System.Web.Http.Routing.UrlHelper urlHelper)
        {
            
            // Stays empty until the analysis process has launched, so an error logged before then
            // shows an empty key.
            string destinationCheckSettingsKey = string.Empty;
            DestinationAnalyser lclDestinationAnalyser = null;
            try
            {
                // The polling budget is the analyser timeout plus 5 seconds of slack; a 30 s
                // timeout gives 35000 ms, which is 116 polls at 300 ms.
                int lclTimeoutMs = (DestinationAnalyser.TimeoutValueInSeconds + 5) * 1000;


                // When the process cannot be launched, the else branch still marks the check
                // completed, so clients are not left waiting on an activity that never ends.
                if (destinationAnalyser.LaunchAnalysisProcess())
                {
                    destinationCheckSettingsKey = destinationAnalyser.Key;
                    bool completed;
                    bool timedOut;
                    int countAttempts = 0;
                    do
                    {
                        // Sleeping first gives the launched process time to write its first status
                        // before it is read back.
                        System.Threading.Thread.Sleep(PollingInterval);

                        // Load the latest status
                        lclDestinationAnalyser = StringHelper.IsNullOrWhiteSpace(destinationCheckSettingsKey) ? DestinationAnalyser.CreateFromSettings() : DestinationAnalyser.CreateFromSettings(destinationCheckSettingsKey);

                        // Each poll reloads state from saved settings rather than reusing the
                        // passed analyser, because the analysis process updates those settings.
                        var activity = MapperHelper.Map<Activity>(lclDestinationAnalyser, urlHelper);
                        activity.Detail = new DestinationCheckActivityDetails()
                        {
                            DestinationType = destination.DestinationType,
                            UISelector = "DestinationCheckActivityDetails"
                        };

                        // Clients are told about every poll, not only about changes, so they
                        // receive an update roughly every 300 ms.
                        NotifyClients(activity);
                        completed = lclDestinationAnalyser.Completed;
                        // The loop stops on either the attempt count or the analyser's own
                        // elapsed-time check, whichever comes first.
                        timedOut = ++countAttempts > (lclTimeoutMs / PollingInterval) || lclDestinationAnalyser.DoesAnalysisTakesLongerThanAllowed();

                    } while (!completed && !timedOut);

                    if (timedOut)
                    {
                        // Completion is forced on timeout so clients see a finished activity; this
                        // notification carries no destination-type detail, unlike the ones sent
                        // inside the loop.
                        lclDestinationAnalyser.Completed = true;
                        NotifyClients(MapperHelper.Map<Activity>(lclDestinationAnalyser, urlHelper));
                    }
                }
                else
                {
                    // Load the latest status
                    lclDestinationAnalyser = StringHelper.IsNullOrWhiteSpace(destinationCheckSettingsKey) ? DestinationAnalyser.CreateFromSettings() : DestinationAnalyser.CreateFromSettings(destinationCheckSettingsKey);


                    // The key is always empty in this branch, so the settings are loaded without a
                    // key.
                    lclDestinationAnalyser.Completed = true;    // destination check may not run
                    var activity = MapperHelper.Map<Activity>(lclDestinationAnalyser, urlHelper);
                    NotifyClients(activity);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged, because nothing awaits this background task to
                // receive them.
                EventLog.LogError(ErrorLevel.Error, "BackupDestinationController", "", string.Format("Error doing destination check. Key = {0}", destinationCheckSettingsKey), ex);
            }

        }


        /// <summary>
        /// Helper method to aid with notification to clients
        /// </summary>
        /// <param name="activity">The destination check activity to notify to clients</param>
        private void NotifyClients(Activity activity)
        {
            // All destination-check updates go out as a single notification type,
            // DestinationCheckModified, carrying the whole activity.
            DestinationCheckProxy.Instance.NotifyClients(DestinationCheckNotificationTypes.DestinationCheckModified, activity);
        }


        #endregion Helper methods
    }
}
