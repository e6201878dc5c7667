/*
 * CryptoSafeGuard settings, made of two switches and an SMS number with optional text, compared by
 * value. Equals and GetHashCode both use the same four fields, so settings that are equal also
 * hash alike, and sets and dictionaries treat them as one entry.
 */
namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardSettings
    {
        public bool CryptoSafeGuardEnabled { get; set; }
        public bool ShieldEnabled { get; set; }

        public string SmsNumber { get; set; }
        public string SmsOptionalText { get; set; }

        public override bool Equals(object obj)
        {
            var settings = obj as CryptoSafeGuardSettings;

            if (settings == null)
                return false;

            // The strings are compared by value with ==, so two null numbers count as equal, while
            // null and "" do not.
            return (CryptoSafeGuardEnabled == settings.CryptoSafeGuardEnabled) 
                && (ShieldEnabled == settings.ShieldEnabled) 
                && (SmsNumber == settings.SmsNumber)
                && (SmsOptionalText == settings.SmsOptionalText);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next field, so that
                // field order affects the result. The unchecked block lets the product wrap on
                // overflow instead of throwing, and a null string adds 0.
                var hashCode = CryptoSafeGuardEnabled.GetHashCode();
                hashCode = (hashCode * 397) ^ ShieldEnabled.GetHashCode();
                hashCode = (hashCode * 397) ^ (SmsNumber != null ? SmsNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SmsOptionalText != null ? SmsOptionalText.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
