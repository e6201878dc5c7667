/*
 * Serves per-user settings: the caller's regional-format culture name, the email notification
 * addresses and send policy, and a test-email request. The culture name comes from a helper
 * process started through the task scheduler for the calling user. The code reads the culture JSON
 * the helper leaves under the temp path and caches the resulting name per lowercased user name, in
 * a static cache this class never clears. Email settings are read from and saved to IEmailManager;
 * test emails are handed to IMopService as a MopManager call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.Settings;
using WelmeVio.BA.WebAPI.Services;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using Swashbuckle.Swagger.Annotations;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class SettingsController : ApiController
    {
        #region Private Members

        /// <summary>
        /// Static, so every controller instance shares it. Keys are user names passed through
        /// ToLower, so names that differ only in case share one entry. Only successful lookups are
        /// added.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _cachedUserLocales = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Serialises the whole slow path of GetLocale for all users, including the wait for the
        /// helper process, so one user's first request can wait up to 30 seconds behind another's.
        /// </summary>
        private static readonly object _cultureFileLock = new object();
        private readonly IMopService _mopService;

        private readonly IMopManagerApi _mopManager;

        private readonly IEmailManager _emailManager;

        #endregion Private Members

        #region Constructors and destructors

        public SettingsController(IMopService mopService, IMopManagerApi mopManager, IEmailManager emailManager)
        {
            _mopService = mopService;
            _mopManager = mopManager;
            _emailManager = emailManager;
        }

        #endregion Constructors and destructors

        #region Public Members

        /// <summary>
        /// Gets the current user regional format culture setting.
        /// </summary>
        /// <returns>If operation is successful, a string containing the CultureInfo name is returned</returns>
        [Route("api/v1/Settings/Locale")]
        [ResponseType(typeof(string))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Returns the current user regional format culture setting", Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        public IHttpActionResult GetLocale()
        {
            string userLocale;
            IIdentity user = ApiControllerHelper.GetRequestIdentity(this);
            // Lock-free fast path: a cached name is returned without starting a process.
            if (_cachedUserLocales.TryGetValue(user.Name.ToLower(), out userLocale))
            {
                return Ok(userLocale);
            }

            lock (_cultureFileLock)
            {
            // A request that waited here for the same user finds what the one before it cached.
            if (_cachedUserLocales.TryGetValue(user.Name.ToLower(), out userLocale))
            {
                return Ok(userLocale);
            }

            // The helper is started through the task scheduler with the caller's user name. Its
            // result comes back through the file read below, not through the process output.
            var cultureInfoProcess = BAExecutorHelper.LaunchUsingTaskScheduler("cs", user.Name);
            cultureInfoProcess.EnableRaisingEvents = true;

            // 30 seconds, so WaitForExit(30000). On timeout the process is killed, the failure is
            // logged, 500 is returned with the timeout text, and nothing is cached, so the next
            // request tries again.
            TimeSpan processTimeout = new TimeSpan(0, 0, 30);
            if (!cultureInfoProcess.WaitForExit((int)processTimeout.TotalMilliseconds))
            {
                cultureInfoProcess.Kill();
                EventLog.LogError(ErrorLevel.Error, nameof(SettingsController), "",
                    $"Failed determining current user CultureInfo for: {user.Name}. Process timeout of {processTimeout.TotalSeconds} seconds.");
                return Content(HttpStatusCode.InternalServerError, $"Process timeout of {processTimeout.TotalSeconds} seconds.");
            }

            // A nonzero exit code also gives 500, with the code in the message, and nothing is
            // cached.
            if (cultureInfoProcess.ExitCode != 0)
            {
                EventLog.LogError(ErrorLevel.Error, nameof(SettingsController), "", $"Failed determining current user CultureInfo for: {user.Name}.");
                return Content(HttpStatusCode.InternalServerError, $"Process exitcode: {cultureInfoProcess.ExitCode}.");
            }

            try
            {
                // One shared file name under the temp path; requests are serialised by the lock
                // so one user's file is not overwritten by another's.
                var cultureJsonPath = $"{BasicPreferences.GetInstance().TempPath}CultureInfo.json";
                // The path is TempPath and the file name joined without a separator, so TempPath
                // must already end with one. Only the Name of the deserialized culture is kept.
                userLocale = CultureInfoHelper.Deserialize(Thread.CurrentThread.CurrentCulture, cultureJsonPath).Name;
                // Cached before the delete, so a failed delete does not stop later requests from
                // using the cached name.
                _cachedUserLocales.TryAdd(user.Name.ToLower(), userLocale);
                try
                {
                    // A failed delete is only logged as a warning; the culture name is still
                    // returned with 200.
                    File.Delete(cultureJsonPath);
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Warning, nameof(SettingsController), "",
                        $"Failed to delete serialized culture info file: {cultureJsonPath} , of user: {user.Name} , containing culture: {userLocale}.", ex);
                }

                return Ok(userLocale);
            }
            catch (Exception ex)
            {
                // Failure to read or deserialize the file is logged as an error and returned as
                // 500 with the exception wrapped in an OperationResult. Nothing is cached for the
                // user.
                EventLog.LogError(ErrorLevel.Error, nameof(SettingsController), "", $"Failed deserializing CultureInfo for {user.Name}.", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
            }
        }

        [Route("api/v1/Settings/Email")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Email settings were retrieved successfully.", Type = typeof(EmailSettings))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        public IHttpActionResult GetEmailSettings()
        {
            var model = new EmailSettings
            {
                EmailAddresses = _emailManager.EmailAddresses,
                SendPolicy = _emailManager.EmailSendPolicy
            };

            return Ok(model);
        }

        [Route("api/v1/Settings/Email")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Email settings were saved successfully.", Type = typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        public IHttpActionResult SaveEmailSettings(EmailSettings settings)
        {
            // Runs before settings is read; the addresses and the policy are then saved together
            // in one SaveSettings call.
            this.ValidateParameterNotNull(settings, nameof(settings), nameof(SaveEmailSettings));

            _emailManager.SaveSettings(settings.EmailAddresses, settings.SendPolicy);

            return Ok(OperationResult.Success);
        }

        [Route("api/v1/Settings/Email/Test")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Test emails were sent.  Does not indicate that emails were received.", Type = typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Returns an OperationResult object describing the action failure.", Type = typeof(OperationResult))]
        public IHttpActionResult SendTestEmail(EmailTestParameters parameters)
        {
            this.ValidateParameterNotNull(parameters, nameof(parameters), nameof(SendTestEmail));

            // The MopManager call is passed to SendMopRequest as a delegate instead of being run
            // here. The 200 that follows only says the request was made, not that mail arrived.
            _mopService.SendMopRequest(() => _mopManager.SendTestEmails(parameters.EmailAddresses), false);

            return Ok(OperationResult.Success);
        }

        #endregion Public Members
    }
}
