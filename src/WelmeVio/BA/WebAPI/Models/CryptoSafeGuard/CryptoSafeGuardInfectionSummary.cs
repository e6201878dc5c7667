/*
 * Summary of a scan: a threat rating, serialized as its enum name, and the number of suspicious
 * files found.
 */
using WelmeVio.Ransomware.Common.Enums;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardInfectionSummary
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ThreatRating ThreatRating { get; set; }
        public int NumberOfSuspiciousFiles { get; set; }
    }
}
