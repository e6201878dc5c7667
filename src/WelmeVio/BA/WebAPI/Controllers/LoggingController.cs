/*
 * Receives a log event over HTTP and writes it to the event log at a severity chosen from its
 * level, answering with a success result. If writing fails, it retries through the alternate log.
 * If that also fails, it writes both exceptions and the event to Trace. Any failure still returns
 * a 500 with an error result carrying code -1.
 */
using System;
using System.Diagnostics;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Logging;
using System.Net;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.BA.WebAPI.Controllers
{
    public class LoggingController : ApiController
    {
        [ResponseType(typeof(Models.OperationResult))]
        public IHttpActionResult Post(LogEvent logEvent)
        {
            try
            {
                // Any level not listed below, such as an out-of-range enum value, is logged as
                // debug.
                switch (logEvent.Level)
                {
                    case LoggingLevel.Verbose:
                        EventLog.LogDebugVerbose(logEvent.Category, logEvent.Message);
                        break;
                    case LoggingLevel.Debug:
                        EventLog.LogDebug(logEvent.Category, logEvent.Message);
                        break;
                    case LoggingLevel.Info:
                        EventLog.LogEvent(EventLevel.Info, logEvent.Category, logEvent.Message);
                        break;
                    case LoggingLevel.Warning:
                        EventLog.LogError(ErrorLevel.Warning, logEvent.Category, "", logEvent.Message);
                        break;
                    case LoggingLevel.Error:
                        EventLog.LogError(ErrorLevel.Error, logEvent.Category, "", logEvent.Message);
                        break;
                    default: 
                        EventLog.LogDebug(logEvent.Category, logEvent.Message);
                        break;
                }

                return Ok(Models.OperationResult.Success);
            }
            catch (Exception loggingException)
            {
                // This nested try stops a failure in the fallback logging from escaping, so the
                // caller still receives the 500 response.
                try
                {
                    EventLog.AlternateLog("LoggingController", loggingException.ToString());
                    EventLog.AlternateLog(logEvent.Category, logEvent.Message);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(string.Format("LoggingController, {0}", loggingException));
                    Trace.WriteLine(string.Format("LoggingController, {0}", exception));
                    Trace.WriteLine($"{DateTime.UtcNow} {logEvent.Level} {logEvent.Category} {logEvent.Message}");
                }

                // The returned error describes the original logging exception, not any exception
                // from the fallback path.
                return Content(HttpStatusCode.InternalServerError, Models.OperationResult.Error(loggingException, -1));
            }

        }
    }
}
