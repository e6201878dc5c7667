/*
 * A backup condition, made of a code that is serialized as its enum name and a readable
 * description.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardCondition
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public CryptoSafeGuardConditionCode Code { get; set; }
        public string Description { get; set; }
    }
}
