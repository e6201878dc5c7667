/*
 * Logs each Web API request and its response, with elapsed time, under the WebAPI category, but
 * only when verbose logging is on. Both switches are read once in the constructor, so changing
 * them needs a new handler instance. Detailed mode adds caller identity, headers and bodies;
 * otherwise only a timestamp, the method, the URI and the status are logged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Config;
using WelmeVio.Logging;

namespace WelmeVio.BA.WebAPI.MessageHandlers
{
	public class MessageLoggingHandler : DelegatingHandler
	{
		private readonly bool verboseLoggingEnabled;
		private readonly bool verboselyLogRequestAndResponseDetails;

		public MessageLoggingHandler()
		{
			verboseLoggingEnabled = WelmeVio.Logging.EventLog.VerboseLoggingEnabled;
			const bool defaultValue = false;
			// Off unless the configuration sets VerboselyLogRequestAndResponseDetails.
			verboselyLogRequestAndResponseDetails = ConfigHelper.Default.GetPropertyAsBool(
				string.Empty,
				"VerboselyLogRequestAndResponseDetails",
				defaultValue);
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			LogRequest(request);
			var sw = new Stopwatch();
			sw.Start();
			// The stopwatch spans the rest of the pipeline. If that throws, the exception
			// propagates before LogResponse, so only the request is logged.
			var response = await base.SendAsync(request, cancellationToken);
			sw.Stop();
			LogResponse(request, response, sw.ElapsedMilliseconds);
			return response;
		}

		private void LogRequest(HttpRequestMessage request)
		{
			if (!verboseLoggingEnabled)
				return;

			if (verboselyLogRequestAndResponseDetails)
			{
				var identity = request.GetRequestContext()?.Principal?.Identity;
				// ?? binds tighter than ?:, so a null identity counts as not authenticated.
				var authenticated = identity?.IsAuthenticated ?? false ? "Authenticated" : "Not authenticated";
				// The body is read by blocking on ReadAsStringAsync, and only in detailed mode.
				string requestDetails = $"\nreq.Headers: {request.Headers}\n{request.Content?.ReadAsStringAsync().Result}";
				LoggingHelper.LogVerbose(this,
					() => $"{request.Method} {request.RequestUri} ('{identity?.Name}', {authenticated}, {identity?.AuthenticationType}), \n{requestDetails}",
					"WebAPI");
				return;
			}

			string timestamp = DateTimeEx.ToUniversalString(DateTimeEx.Now);
			LoggingHelper.LogVerbose(this,
				() => $"{timestamp} {request.Method} {request.RequestUri}",
				"WebAPI");
		}

		private void LogResponse(HttpRequestMessage request, HttpResponseMessage response,
			long elapsedMilliseconds)
		{
			if (!verboseLoggingEnabled)
				return;

			if (verboselyLogRequestAndResponseDetails)
			{
				string responseDetails = string.Empty;
				// Successful responses log no headers or body; failures also get the request
				// headers when RequestMessage is set.
				if (!response.IsSuccessStatusCode)
				{
					responseDetails = $" \nresp.Headers: {response.Headers}, \nresp.Content {response.Content?.ReadAsStringAsync().Result}";
					responseDetails = (response.RequestMessage != null) ? $" \nreq.Headers: {response.RequestMessage.Headers}, " + responseDetails : responseDetails;
				}
				LoggingHelper.LogVerbose(this,
					() => $"{request.Method} {request.RequestUri} -> {{{elapsedMilliseconds} ms}} {(int) response.StatusCode} ({response.StatusCode}) {response.ReasonPhrase}{responseDetails}",
					"WebAPI");
				return;
			}

			string timestamp = DateTimeEx.ToUniversalString(DateTimeEx.Now);
			LoggingHelper.LogVerbose(this,
				() =>
					$"{timestamp} {request.Method} {request.RequestUri} -> {{{elapsedMilliseconds} ms}} {(int) response.StatusCode} ({response.StatusCode})",
				"WebAPI");
		}
	}
}
