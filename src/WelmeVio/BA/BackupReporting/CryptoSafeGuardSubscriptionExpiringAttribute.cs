/*
 * Builds a description attribute from a localizable sentence with one placeholder, filled with the
 * edition manager's subscription description. The static constructor sets the English default and
 * loads localized settings before any instance formats it.
 */
using System;
using System.Linq;
using WelmeVio.BA.Licensing;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupReporting
{
    [AttributeUsage(AttributeTargets.All)]
    public class CryptoSafeGuardSubscriptionExpiringAttribute : DescriptionAttribute
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerification.Numbers.One)]
        public static string lsSubscriptionExpiring;

        static CryptoSafeGuardSubscriptionExpiringAttribute()
        {
            lsSubscriptionExpiring = "Your backups are no longer protected by CryptoSafeGuard™ because your {0} has expired.";
            LocalizedSettings.Load(typeof(CryptoSafeGuardSubscriptionExpiringAttribute));
        }

        /// <summary>
        /// A loaded translation with a placeholder above {0} makes String.Format throw
        /// FormatException here.
        /// </summary>
        public CryptoSafeGuardSubscriptionExpiringAttribute()
            : base(String.Format(lsSubscriptionExpiring, EditionManager.BackupCareSubscriptionDescription))
        {
        }
    }
}
