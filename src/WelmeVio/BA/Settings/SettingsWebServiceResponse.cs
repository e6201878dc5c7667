/*
 * Holds the outcome of a settings web-service call: either the HTTP status code of a response or
 * the exception that stopped the call. The two feature flags are settable properties for outside
 * code to fill.
 */
using System.Net;
using System.Net.Http;

namespace WelmeVio.BA.Settings
{
    public class SettingsWebServiceResponse
    {
        public SettingsWebServiceResponse(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
        }

        public SettingsWebServiceResponse(System.Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// The exception constructor leaves StatusCode null, which never equals OK, so such a
        /// response is never valid.
        /// </summary>
        public bool IsValid =>
            StatusCode == HttpStatusCode.OK &&
            Exception == null;

        public HttpStatusCode? StatusCode { get; }

        public System.Exception Exception { get; }

        public bool GenerateBackupUserEnabled { get; set; }
        public bool EnableWelcomeScreen { get; set; }
    }
}
