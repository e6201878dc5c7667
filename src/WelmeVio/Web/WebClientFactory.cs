/*
 * Builds WebClient instances, throwing an Exception instead while Software.Software.IsDebugger is
 * true.
 */
using System.Net;
using WelmeVio.Software;
using System;

namespace WelmeVio.Web
{
    public static class WebClientFactory
    {
        public static WebClient Create()
        {
            if (Software.Software.IsDebugger)
            {
                throw new Exception("WARNING: the web request from the Debugger.");
            }
            return new WebClient();
        }
        /// <summary>
        /// Goes through the parameterless Create, so the debugger check runs first. When useProxy
        /// is true, the proxy comes from WebProxySettings for the given uri. Otherwise the client
        /// keeps its default proxy.
        /// </summary>
        public static WebClient Create(Uri uri, bool useProxy = true)
        {
            WebClient client = Create();
            if (useProxy)
            {
                client.Proxy = new WebProxySettings().GetProxy(uri);
            }
            return client;
        }
    }
}
