/*
 * Turns a prepared string body and a status code into a Web API response; the unhandled-exception
 * handler uses it to send its serialized OperationResult.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelmeVio.BA.WebAPI.ErrorHandling
{
    public class HttpActionResult : IHttpActionResult
    {
        private readonly HttpRequestMessage _request;
        private readonly string _content;
        private readonly HttpStatusCode _statusCode;

        public HttpActionResult(HttpRequestMessage request, string content, HttpStatusCode statusCode)
        {
            _request = request;
            _content = content;
            _statusCode = statusCode;
        }

        /// <summary>
        /// Builds the response synchronously and returns it as an already completed task. The
        /// cancellation token is not checked, and StringContent gives the body its default
        /// text/plain UTF-8 content type.
        /// </summary>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = new HttpResponseMessage(_statusCode)
                           {
                               Content = new StringContent(_content),
                               RequestMessage = _request,
                           };

            return Task.FromResult(response);
        }
    }
}
