/*
 * Builds HttpClient instances, refusing to build any while Software.Software.IsDebugger is true.
 * Each overload calls ThrowExceptionIfDebugger before it constructs anything, so a caller in that
 * state gets an Exception instead of a client. The timeout overload also creates its own handler.
 */
using System;
using System.Net.Http;
using WelmeVio.Software;

namespace WelmeVio.Web
{
    public static class HttpClientFactory
    {
        public static HttpClient Create()
        {
            ThrowExceptionIfDebugger();
            return new HttpClient();
        }
        public static HttpClient Create(HttpMessageHandler handler)
        {
            ThrowExceptionIfDebugger();
            return new HttpClient(handler);
        }

        public static HttpClient Create(TimeSpan timeout)
        {
            ThrowExceptionIfDebugger();
            // With AllowAutoRedirect false, a 3xx response comes back to the caller as it is and
            // is not followed.
            HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false };
            return new HttpClient(handler) { Timeout = timeout };
        }


        private static void ThrowExceptionIfDebugger()
        {
            if (Software.Software.IsDebugger)
            {
                throw new Exception("WARNING: the web request from the Debugger.");
            }
        }
    }
}
