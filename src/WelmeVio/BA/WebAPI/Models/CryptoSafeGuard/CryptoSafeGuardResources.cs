/*
 * Base texts for the blocked and warning SMS messages.
 */
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardResources
    {
        public string SmsBaseMessageBlocked { get; set; }
        public string SmsBaseMessageWarning { get; set; }
    }
}
