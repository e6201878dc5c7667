/*
 * Wraps a job's CryptoSafeGuard status so that the API returns it as the enum name rather than as
 * a number.
 */
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Config;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardJobStatusInfo
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public CryptoSafeGuardJobStatus JobStatus { get; set; }
    }
}
