/*
 * Sends form-encoded HTTP POST requests to one server URL and returns the body of the reply. POST
 * builds the request and can tag the URL with the local time-zone offset. It follows 301 and 302
 * replies itself by re-posting to the Location header, and it retries over HTTP/1.0 when a server
 * answers 417. Both the sent data and the reply are logged, cut to 256 characters. A redirect
 * overwrites urlServer, so later calls on the same instance go straight to the new address.
 */
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Web;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace WelmeVio.BA.WebServices
{
    public class WebQuery
    {
        private string urlServer = string.Empty;
        private string logCategory = "WebQuery";
        private string logTitleQueryPOST = "HTTP POST query sent";
        private string logTitleQueryError = "Query error";
        private string logPOSTDetails = "URL: {0}\nPOST: {1}\nHTTP STATUS: {2}\nRESPONSE: {3}";

        private string _timeZoneParam = "timezone=";

        public WebQuery(string ServerUrl)
        {
            urlServer = ServerUrl;
        }

        public WebQuery(string ServerUrl, bool addTimeZoneToQuery)
            : this(ServerUrl)
        {
            AddTimeZoneToQuery = addTimeZoneToQuery;
        }

        /// <summary>
        /// False unless the two-argument constructor sets it, and it never changes after
        /// construction.
        /// </summary>
        private bool AddTimeZoneToQuery
        {
            get;
        }

        /// <summary>
        /// Defaults to HTTP/1.1.
        /// </summary>
        public virtual bool POST(string additionalData, out string response)
        {
            return POST(additionalData, out response, HttpVersion.Version11);
        }

        /// <summary>
        /// Returns true only when a reply body was read. On any other exception it logs and returns
        /// false with response left null; a 417 reply instead leads to the HTTP/1.0 retry.
        /// </summary>
        public bool POST(string additionalData, out string response, Version httpProtocolVersion)
        {
            response = null;
            bool result = false;
            string modifiedServerUrl = AddTimeZoneToQuery ? AddTimeZoneToUrl(urlServer) : urlServer;
            var webReq = (HttpWebRequest) WebRequestFactory.Create(modifiedServerUrl, true);
            // Turned off so that 301 and 302 replies reach the redirect branch below, which sends
            // the POST body again to the new address.
            webReq.AllowAutoRedirect = false;

            // Disable the Expect: 100 Continue mechanism since sometimes it causes an exception to be thrown if the server doesn't support it.
            webReq.ServicePoint.Expect100Continue = false;

            webReq.Referer = string.Empty;
            webReq.KeepAlive = true;
            webReq.Method = "POST";
            webReq.ContentType = "application/x-www-form-urlencoded";
            // The timeout is in milliseconds, so 200000 is 200 seconds.
            webReq.Timeout = 200000;
            webReq.ProtocolVersion = httpProtocolVersion;

            // Set default authentication for NTLM
            if (ProductConfig.UseCredsForWebRequests)
            {
                // Credentials are set only when ProductConfig.UseCredsForWebRequests is on;
                // otherwise the request carries none.
                webReq.Credentials = WebProxySettings.GetBUIOrDefaultCredentials(webReq.RequestUri);
            }

            try
            {
                // Write the post data to a memory stream, so we can determine the actual stream length (required for post redirection)
                using (Stream memStream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(memStream))
                    {
                        writer.Write(additionalData);
                        writer.Flush();

                        // After Flush, Position is the byte count in UTF-8, which StreamWriter
                        // uses by default without a byte order mark. For example, "a=é" is 3
                        // characters but 4 bytes.
                        webReq.ContentLength = memStream.Position;

                        // Rewinds the stream so that CopyTo sends from the start; without this
                        // nothing would be copied.
                        memStream.Seek(0, SeekOrigin.Begin);

                        using (Stream requestStream = webReq.GetRequestStream())
                        {
                            memStream.CopyTo(requestStream);
                        }
                    }
                }

                using (HttpWebResponse resp = (HttpWebResponse) webReq.GetResponse())
                {
                    //redirection handling
                    if (resp.StatusCode == HttpStatusCode.MovedPermanently ||
                        resp.StatusCode == HttpStatusCode.Found)
                    {
                        // The new URL is stored in the field, so the recursive call and any later
                        // call on this instance use it. With AddTimeZoneToQuery on, the offset is
                        // added again only if the new URL lacks it.
                        urlServer = resp.Headers["Location"];
                        EventLog.LogDebug(EventLevel.DebugVerbose, logCategory, $"Redirecting to {urlServer}");
                        return POST(additionalData, out response, httpProtocolVersion);
                    }


                    using (var streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        response = streamReader.ReadToEnd();
                        string addDataTruncated = additionalData;
                        // Example: 300 characters are logged as the first 256 followed by "...".
                        if (addDataTruncated.Length > 256)
                        {
                            addDataTruncated = addDataTruncated.Substring(0, 256) + "...";
                        }
                        string respTruncated = response;
                        if (respTruncated.Length > 256)
                        {
                            respTruncated = respTruncated.Substring(0, 256) + "...";
                        }
                        EventLog.LogEvent(EventLevel.Info, logCategory, logTitleQueryPOST,
                            string.Format(logPOSTDetails, modifiedServerUrl, addDataTruncated, resp.StatusCode, respTruncated)
                        );
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                string addDataTruncated = additionalData;
                if (addDataTruncated.Length > 256)
                {
                    addDataTruncated = addDataTruncated.Substring(0, 256) + "...";
                }
                EventLog.LogError(ErrorLevel.DebugVerbose, 
                    logCategory, string.Empty, logTitleQueryError, ex,
                    string.Format(logPOSTDetails, modifiedServerUrl, addDataTruncated, string.Empty, string.Empty)
                );

                // The HTTP/1.0 check stops the retry from repeating once the request already uses
                // HTTP/1.0. The retry builds a completely new request.
                if (ex is WebException)
                {
                    WebException webEx = ex as WebException;
                    // Some servers don't support HTTP 1.1 Status Code 417: Expectation Failed.
                    // Try falling back to HTTP 1.0
                    if (webEx.Status == WebExceptionStatus.ProtocolError &&
                        webEx.Message.Contains("(417)") &&
                        httpProtocolVersion != HttpVersion.Version10)
                    {
                        return POST(additionalData, out response, HttpVersion.Version10);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds "timezone=&lt;offset&gt;" with &amp; when the URL already has a query, otherwise
        /// with ?; a query that already carries it (e.g. a redirect target's) is kept as it is.
        /// </summary>
        private string AddTimeZoneToUrl(string url)
        {
            bool urlHasParameters = url.Contains('?');
            string timeZoneParameter = $"{_timeZoneParam}{DateTimeEx.GetLocalZoneHoursModifier()}";
            // The timezone= test is a plain substring search over the whole URL, not just the
            // query.
            if (urlHasParameters && !url.Contains(_timeZoneParam))
            {
                return $"{url}&{timeZoneParameter}";
            }
            else
            {
                return urlHasParameters ? url : $"{url}?{timeZoneParameter}";
            }
        }
    }
}
