/*
 * Web API endpoint that sends a test SMS through the injected ISmsSender and turns the outcome
 * into an HTTP response. A sent message gives 200 with OperationResult.Success. A failure gives an
 * OperationResult error carrying the sender's message, with the status chosen from the sender's
 * error code. The Swagger attributes document that same set of statuses.
 */
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using WelmeVio.BA.SMS;
using WelmeVio.BA.WebAPI.Controllers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using Swashbuckle.Swagger.Annotations;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    public class CryptoSafeGuardSmsController : ApiController
    {
        /// <summary>
        /// Public so the SwaggerResponse attribute and ErrorToStatusDict share one value for 429.
        /// </summary>
        public const HttpStatusCode HttpStatusCodeTooManyRequests = (HttpStatusCode)429;
        private const string ApiRoute = "api/v1/CryptoSafeGuard/Sms";
        private const string DescriptionOk = "Test SMS was sent.";
        private const string DescriptionInternalServerError = "There was an unexpected error when sending the SMS.";
        private const string DescriptionUnauthorized = "There was an authorization error when sending the SMS.";
        private const string DescriptionBadRequest = "The phone number was invalid.";
        private const string DescriptionForbidden = "There was insufficient credit to send the SMS.";
        private const string DescriptionTooManyRequests = "The send limit for the time period has been exceeded.";
        private readonly ISmsSender smsSender;

        public CryptoSafeGuardSmsController(ISmsSender smsSender)
        {
            this.smsSender = smsSender;
        }

        [Route(ApiRoute + "/Test"), SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, DescriptionOk)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, DescriptionInternalServerError, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, DescriptionUnauthorized, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, DescriptionBadRequest, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.Forbidden, DescriptionForbidden, typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCodeTooManyRequests, DescriptionTooManyRequests, typeof(OperationResult))]
        public async Task<IHttpActionResult> Test(CryptoSafeGuardSmsTestParams testParams)
        {
            // Exceptions thrown by the sender are not caught here; only the returned response
            // decides the status.
            SmsSendResponse response = await smsSender.SendTestSmsAsync(testParams.PhoneNumber, testParams.OptionalText);
            if (response.WasSent)
            {
                return Ok(OperationResult.Success);
            }
            else
            {
                HttpStatusCode httpCode = GetHttpStatusCode(response);
                // Every failure carries error code -1, with the sender's message passed through
                // unchanged.
                return Content(httpCode, OperationResult.Error(-1, response.Message, ""));
            }
        }

        private HttpStatusCode GetHttpStatusCode(SmsSendResponse response)
        {
            HttpStatusCode returnCode;
            // Error codes missing from the map fall back to 500; e.g. SmsNoCredit gives 403, while
            // any unlisted code gives 500.
            if (!ErrorToStatusDict.TryGetValue(response.ErrorCode, out returnCode))
            {
                return HttpStatusCode.InternalServerError;
            }

            return returnCode;
        }

        /// <summary>
        /// Maps the sender's error codes to HTTP statuses; only these four codes get a status other
        /// than 500.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<SmsErrorCode, HttpStatusCode> ErrorToStatusDict = new System.Collections.Generic.Dictionary<SmsErrorCode, HttpStatusCode>()
        {
            { SmsErrorCode.ApiUnauthorised, HttpStatusCode.Unauthorized },
            { SmsErrorCode.SmsInvalidNumber, HttpStatusCode.BadRequest },
            { SmsErrorCode.SmsNoCredit, HttpStatusCode.Forbidden },
            { SmsErrorCode.ApiLimitExceeded, HttpStatusCodeTooManyRequests },
        };
    }
}
