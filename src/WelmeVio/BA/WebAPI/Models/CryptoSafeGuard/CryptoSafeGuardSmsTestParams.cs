/*
 * Phone number and optional text used to send a test SMS.
 */
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardSmsTestParams
    {
        public string PhoneNumber { get; set; }
        public string OptionalText { get; set; }
    }
}
