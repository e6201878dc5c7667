/*
 * Creates WebRequest objects, throwing an Exception while Software.Software.IsDebugger is true.
 * Unless useProxy is false, it sets the proxy that WebProxySettings chooses for the request's own
 * Uri.
 */
using System;
using System.Net;
using WelmeVio.Software;

namespace WelmeVio.Web
{
    public static class WebRequestFactory
    {
        public static WebRequest Create(string requestUriString, bool useProxy = true)
        {
            if (WelmeVio.Software.Software.IsDebugger)
            {
                throw new Exception("WARNING: the web request from the Debugger to " + requestUriString.ToString());
            }
            WebRequest request = WebRequest.Create(requestUriString);
            if (useProxy)
            {
                // Uses request.RequestUri rather than the raw string, so the proxy lookup sees the
                // URI that WebRequest.Create parsed.
                request.Proxy = new WebProxySettings().GetProxy(request.RequestUri);
            }
            return request;
        }
    }
}
