/*
 * Calls the configuration transfer web service over HTTP. GetEncryptionKey requests a public key
 * for a new template, and GetDecryptionKey requests the private key for an existing one. Both post
 * JSON built from anonymous objects and parse the body before checking the status, so the server's
 * error_code is available. HTTP failures become a ConfigTransferException with a mapped
 * WebServiceErrorCode and the status code, and SendHttpRequest wraps transport errors and timeouts
 * the same way.
 */
using WelmeVio.Config;
using WelmeVio.ConfigTransfer.ErrorHandling;
using WelmeVio.Logging;
using WelmeVio.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HttpClientFactory = WelmeVio.Web.HttpClientFactory;

namespace WelmeVio.ConfigTransfer.Web
{
    public class WebServiceClient : IWebServiceClient
    {
        /// <summary>
        /// Keys are matched case-sensitively; an unlisted or missing code becomes Unknown in
        /// ValidateHttpResponse.
        /// </summary>
        private static readonly Dictionary<string, WebServiceErrorCode> errorCodeMap = new Dictionary<string, WebServiceErrorCode>
        {
            { "BA_INVALID_DATA", WebServiceErrorCode.InvalidData },
            { "BA_INVALID_PRODUCT_KEY", WebServiceErrorCode.InvalidProductKey },
            { "BA_REQUEST_METHOD", WebServiceErrorCode.InvalidRequestMethod },
            { "BA_PPK_GEN_ERROR", WebServiceErrorCode.KeyGenerationError },
            { "BA_MACHINE_NOT_REGISTERED", WebServiceErrorCode.MachineNotRegistered },
            { "BA_PAIR_EXPIRED", WebServiceErrorCode.PairExpired },
            { "BA_PAIR_NEVER_ISSUED", WebServiceErrorCode.PairNeverIssued }
        };

        public async Task<string> GetEncryptionKey(string productKey, string templateId)
        {
            // The anonymous property names are sent as the JSON field names, and SerializeToJson
            // leaves out any null value.
            var getEncryptionKeyRequest = new { product_key = productKey, template_id = templateId };
            var requestJson = SerializeToJson(getEncryptionKeyRequest);

            var httpResponse = await SendHttpRequest("create-package", requestJson);
            var responseJson = await httpResponse.Content.ReadAsStringAsync();
            var defaultResponse = new { encryption_key = string.Empty, error_code = string.Empty };
            var getEncryptionKeyResponse = ParseResponse(httpResponse, responseJson, defaultResponse);

            // Runs after parsing so that a failed response's error_code reaches the exception. On
            // a success status the key is returned whatever error_code says, and it is empty if
            // the field was absent.
            ValidateHttpResponse(httpResponse, responseJson, getEncryptionKeyResponse.error_code);

            return getEncryptionKeyResponse.encryption_key;
        }

        public async Task<string> GetDecryptionKey(string productKey, string templateId, string machineId)
        {
            // The same request as GetEncryptionKey plus machine_id, sent to the open-package
            // route.
            var getDecryptionKeyRequest = new { product_key = productKey, template_id = templateId, machine_id = machineId };
            var requestJson = SerializeToJson(getDecryptionKeyRequest);

            var httpResponse = await SendHttpRequest("open-package", requestJson);
            var responseJson = await httpResponse.Content.ReadAsStringAsync();
            var defaultResponse = new { decryption_key = string.Empty, error_code = string.Empty };
            var getDecryptionKeyResponse = ParseResponse(httpResponse, responseJson, defaultResponse);

            ValidateHttpResponse(httpResponse, responseJson, getDecryptionKeyResponse.error_code);

            return getDecryptionKeyResponse.decryption_key;
        }

        /// <summary>
        /// The anonymous default only supplies the shape for deserialization; fields absent from
        /// the response keep its empty values. A body that is not JSON gives the default when the
        /// status is a failure, which ValidateHttpResponse then reports.
        /// </summary>
        private static T ParseResponse<T>(HttpResponseMessage httpResponse, string responseJson, T defaultResponse)
        {
            try
            {
                // An empty body or the JSON literal null deserializes to null, so the default is
                // returned. On a success status, malformed JSON still throws JsonException to the
                // caller unwrapped.
                return JsonConvert.DeserializeAnonymousType(responseJson, defaultResponse) ?? defaultResponse;
            }
            catch (JsonException) when (!httpResponse.IsSuccessStatusCode)
            {
                return defaultResponse;
            }
        }

        private async Task<HttpResponseMessage> SendHttpRequest(string route, string requestJson)
        {
            try
            {
                // The base URL comes from the ConfigTransfer.Url setting with a built-in default,
                // and the route is appended after a slash.
                var url = $"{ConfigHelper.GetProperty("", "ConfigTransfer.Url", "https://hooks.configtransfer.example/wfh")}/{route}";
                var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                // A 10-second limit is passed to the factory. A cancelled request surfaces as
                // TaskCanceledException, which is mapped below to Timeout.
                var timeout = TimeSpan.FromSeconds(10);
                using (var httpClient = HttpClientFactory.Create(timeout))
                {
                    return await httpClient.PostAsync(url, content, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                var message = $"Error sending HTTP request (route={route})";
                // Any failure in this method, including the URL lookup, becomes a
                // ConfigTransferException. Only cancellation is told apart; everything else is
                // Unknown, which MessageWithDetails omits.
                var errorCode = (e is TaskCanceledException) ? WebServiceErrorCode.Timeout : WebServiceErrorCode.Unknown;
                throw new ConfigTransferException(message, e) { ErrorCode = errorCode };
            }
        }

        private string SerializeToJson(object request)
        {
            // Indented output only adds whitespace. Ignoring nulls means a null product key or
            // machine ID is omitted rather than sent as null.
            return JsonConvert.SerializeObject(request, Formatting.Indented, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// CallerMemberName supplies GetEncryptionKey or GetDecryptionKey for the log entry and the
        /// message. For example, status 403 with error_code BA_PAIR_EXPIRED throws with ErrorCode
        /// PairExpired, StatusCode Forbidden and message "HTTP error in GetDecryptionKey".
        /// </summary>
        private void ValidateHttpResponse(HttpResponseMessage response, string responseJson, string errorCodeString, [CallerMemberName] string methodName = "")
        {
            if (!response.IsSuccessStatusCode)
            {
                EventLog.LogError(ErrorLevel.Error, string.Empty, string.Empty,
                    $"Error sending web request in {methodName}: statusCode='{response.StatusCode}', responseJson='{responseJson}'");

                WebServiceErrorCode errorCode;
                if (errorCodeString == null || !errorCodeMap.TryGetValue(errorCodeString, out errorCode))
                {
                    errorCode = WebServiceErrorCode.Unknown;
                }

                throw new ConfigTransferException($"HTTP error in {methodName}")
                {
                    ErrorCode = errorCode,
                    StatusCode = response.StatusCode
                };
            }
        }
    }
}
