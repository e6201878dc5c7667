/*
 * Helpers for ServiceStack DTOs: a JSON-based copy and parse, unwrapping a Maybe or failing with
 * HTTP 400, and detecting an error response.
 */
using System.Net;

using WelmeVio.Core;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Web;
using ServiceStack.Common.Web;
using ServiceStack.Text;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
{
    public static class Util
    {
        public static T Clone<T>(this T dto)
        {
            // A deep copy made by a JSON round trip; members the serializer skips come back at
            // their defaults.
            return JsonSerializer.DeserializeFromString<T>(JsonSerializer.SerializeToString(dto));
        }

        public static T Deserialize<T>(string s)
        {
            return JsonSerializer.DeserializeFromString<T>(s);
        }

        public static T IfValid<T>(this Maybe<T> m)
        {
            // The body runs at most once, returning the value if present.
            foreach (var t in m)
            {
                return t;
            }

            throw new HttpError(HttpStatusCode.BadRequest, "Not a PrineRex installation");
        }

        public static bool IsErrorResponse(ServiceStack.ServiceInterface.ServiceModel.IHasResponseStatus response)
        {
            // An error if the built-in check says so, if ErrorCode is non-blank and not "None", or
            // if Errors has any entries.
            return response.IsErrorResponse()
                || (response.ResponseStatus != null
                    && ((!string.IsNullOrWhiteSpace(response.ResponseStatus.ErrorCode) && response.ResponseStatus.ErrorCode != "None")
                        || (response.ResponseStatus.Errors != null && response.ResponseStatus.Errors.Count > 0)));
        }
    }
}
