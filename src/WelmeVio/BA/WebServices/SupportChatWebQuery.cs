/*
 * Asks a web service whether live support chat should be offered, sending the app version plus
 * trial, license and BackupCare state as query flags. GetSupportChatStatusFromWebService builds
 * the URL through RequestUrl, makes one GET with a ten-second timeout and wraps the outcome in a
 * SupportChatWebQueryResponse. That response holds only the status for a non-OK reply, the status
 * plus FeatureEnabled for OK, or the caught exception. Callers check IsValid before relying on
 * FeatureEnabled.
 */
namespace WelmeVio.BA.WebServices
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using WelmeVio.BA.Licensing;
    using WelmeVio.BA.Help;
    using WelmeVio.Custom;
    using WelmeVio.Logging;
    using WelmeVio.Web;
    using WelmeVio.Preferences;
    using static Preferences.BasicPreferences;

    public class SupportChatWebQuery
    {
        public static bool IsFeatureSupported => CustomBuild.Instance.CanChatWithSupport;

        private static string RequestUrl
        {
            get
            {
                var basicPreferences = GetInstance();
                string version = Uri.EscapeDataString(basicPreferences.VersionNumber);
                var productManager = BAProductManager.GetInstance();
                int trial = productManager.IsInTrial ? 1 : 0;
                var licenseManager = BALicenseManager.GetInstance();
                // Each flag is 0 or 1; BackupCare counts as active when the expiry value from
                // GetBackupCareExpiry is zero or more, so any negative value sends backupcare=0.
                int licensed = licenseManager.HasCapability(false, BACapabilities.Standalone) ? 1 : 0;
                productManager.GetBackupCareExpiry(out int backupCareExpiry);
                int backupCare = backupCareExpiry >= 0 ? 1 : 0;
                string url = "https://www.vendor.example/services/interface/supportchat.php";
                return $"{url}?version={version}&trial={trial}&licensed={licensed}&backupcare={backupCare}";
            }
        }

        public static async Task<SupportChatWebQueryResponse> GetSupportChatStatusFromWebService()
        {
            using (var httpClient = WelmeVio.Web.HttpClientFactory.Create(TimeSpan.FromSeconds(10)))
            {
                try
                {
                    // Built inside the try so failures while gathering license or preference data
                    // are logged and returned just like network errors.
                    var requestUrl = RequestUrl;
                    var response = await httpClient.GetAsync(requestUrl);

                    EventLog.AlternateLog("SupportChatWebQuery", $"Response Status:{response.StatusCode}");

                    return response.StatusCode != HttpStatusCode.OK ? new SupportChatWebQueryResponse(response) : await CreateWebServiceResponse(response);
                }
                catch(Exception ex)
                {
                    EventLog.AlternateLog("SupportChatWebQuery", $"Error: {ex.Message}");

                    return new SupportChatWebQueryResponse(ex);
                }
            }
        }

        private static async Task<SupportChatWebQueryResponse> CreateWebServiceResponse(HttpResponseMessage response)
        {
            string content = await response.Content.ReadAsStringAsync();

            EventLog.AlternateLog("SupportChatWebQuery", $"Response Content:{content}");

            // Only the leading character matters: a body of "1" or "1 ok" enables the feature,
            // while anything else, including an empty body, leaves it off.
            var featureEnabled = content.StartsWith("1");

            return new SupportChatWebQueryResponse(response)
            {
                FeatureEnabled = featureEnabled
            };
        }
    }

    public class SupportChatWebQueryResponse
    {
        public SupportChatWebQueryResponse(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
        }

        /// <summary>
        /// StatusCode stays null on this path, so IsValid is false.
        /// </summary>
        public SupportChatWebQueryResponse(Exception exception)
        {
            Exception = exception;
        }

        public bool IsValid => StatusCode == HttpStatusCode.OK && Exception == null;

        public HttpStatusCode? StatusCode { get; }
        public Exception Exception { get; }
        public bool FeatureEnabled { get; set; }
    }
}
