/*
 * After a Web API action finishes, refreshes the shared job cache, but only when the response is
 * 200 OK or 201 Created.
 */
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Net;

using WelmeVio.Logging;
using WelmeVio.BA.Poller;
using System.Runtime.CompilerServices;

namespace WelmeVio.BA.WebAPI.Filters
{
    public class RefreshJobCacheFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            HttpStatusCode? statusCode = actionExecutedContext?.Response?.StatusCode;
            // A null context or response, or any other status (including 204 or errors), skips the
            // refresh.
            if (statusCode.HasValue && (statusCode.Value == HttpStatusCode.Created || statusCode.Value == HttpStatusCode.OK))
            {
                JobCache.Instance.RefreshJobsContent( RefreshOptions.WaitForRefreshToComplete);
            }
        }

    }


}
