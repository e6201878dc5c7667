/*
 * Logs a failed web request as an error entry that includes the URL and, when one can be read, the
 * body of the HTTP error response. It searches the exception and its inner-exception chain for the
 * first WebException and reads its HttpWebResponse body. If reading fails it logs a separate
 * warning, and the final error entry is written in every case.
 */
using System;
using System.Net;
using System.IO;
using WelmeVio.Logging;

namespace WelmeVio.Web
{
    class WebExceptionHelper
    {
        public static void LogRequestException(string category, Exception ex, string url)
        {
            Exception exLocal = ex;
            WebException webException = null;
            string responseBody = "";

            // Get the requested exception
            while (exLocal != null)
            {
                if (exLocal is WebException)
                {
                    webException = exLocal as WebException;
                    break;
                }
                else
                {
                    exLocal = exLocal.InnerException;
                }
            }

            // In the requested exception was found
            if (webException != null)
            {
                try
                {
                    // Get response body if any
                    var response = webException.Response as HttpWebResponse;
                    if (response != null)
                    {
                        // Any exception while reading the body is caught below, so the main error
                        // entry is still logged.
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            responseBody = reader.ReadToEnd();

                            if (!string.IsNullOrEmpty(responseBody)) { responseBody = string.Format("Response body: {0}", responseBody); }
                        }
                    }

                }
                catch (Exception exIn)
                {
                    EventLog.LogError(ErrorLevel.Warning, category, String.Empty, "Cannot get the response body", exIn);
                }
            }
            // Logs the original ex, not the WebException found above. When no body was read,
            // responseBody is empty and the details end with the URL line.
            EventLog.LogError(ErrorLevel.Error, category, String.Empty, "Request error", ex, string.Format("URL: {0}\n", url) + responseBody);
        }
    }
}
