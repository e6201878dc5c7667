/*
 * Acts as the Web API exception handler. For exceptions caught at the top level, it logs the error
 * with the request URI and converts the exception into an OperationResult. It then replaces the
 * response with that result as indented JSON, sent through HttpActionResult. Exceptions from other
 * catch blocks are left alone and context.Result is not set, so Web API's default handling applies
 * to them.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.ExceptionHandling;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Logging;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.ErrorHandling
{
    internal class UnhandledExceptionHander : IExceptionHandler
    {
        public virtual Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            if (!ShouldHandle(context))
            {
                return Task.FromResult(0);
            }

            return HandleAsyncCore(context);
        }

        private bool ShouldHandle(ExceptionHandlerContext context)
        {
            return context.CatchBlock.IsTopLevel;
        }

        private Task HandleAsyncCore(ExceptionHandlerContext context)
        {
            var request = context.ExceptionContext.Request;
            var ex = context.Exception;
            EventLog.LogError(
                ErrorLevel.Error,
                nameof(UnhandledExceptionHander),
                string.Empty,
                $"Unhandled exception processing web API '{request.RequestUri}'",
                ex);

            OperationResult result;
            HttpStatusCode statusCode;
            // An HttpException keeps its own status and message: one with code 404 yields a 404
            // whose error text is the exception message. Any other exception becomes 500, with the
            // exception wrapped by OperationResult.Error.
            HttpException httpException = ex as HttpException;
            if (httpException != null)
            {
                result = OperationResult.Error(-1, httpException.Message);
                statusCode = (HttpStatusCode)httpException.GetHttpCode();
            }
            else
            {
                result = OperationResult.Error(ex, -1);
                statusCode = HttpStatusCode.InternalServerError;
            }

            string content = JsonConvert.SerializeObject(result, Formatting.Indented);
            context.Result = new HttpActionResult(request, content, statusCode);

            return Task.FromResult(0);
        }
    }
}
