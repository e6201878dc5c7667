/*
 * Decides once, at construction, which upgrade prompt applies when no product is active for the
 * current version. It reads the beta flag, active and legacy products, MBC verification state and
 * the upgrade-protection expiry, then stores a status, the legacy products and the first legacy
 * key. Results are fixed for the object's life, so a fresh instance is needed to see license
 * changes. GetDismissalKey turns a status into a key string, with no key for None.
 */
using System;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.Custom;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.MSPProxy;

namespace WelmeVio.BA.Licensing
{
    /// <summary>
    /// Checks whether the current build's license entitles
    /// the user to upgrade, renew, or reactivate.
    /// </summary>
    public class LicenseUpgradeChecker
    {
        /// <summary>
        /// Whether an upgrade message should be shown.
        /// </summary>
        public enum UpgradeStatus
        {
            None,
            CanReactivate,
            NeedsRenewal,
            MBCNotActivated,
        }

        /// <summary>
        /// Left at its default, None, until Check assigns it on one of its exit paths.
        /// </summary>
        private UpgradeStatus status;
        private WelmeVio.Licensing.Product[] legacyKeys;
        /// <summary>
        /// Stays null unless Check gets past the no-legacy-keys exit.
        /// </summary>
        private string primaryLegacyKey;
        private const string LogCategory = "LicenseUpgradeChecker";

        public UpgradeStatus Status { get { return status; } }
        public WelmeVio.Licensing.Product[] LegacyKeys { get { return legacyKeys; } }
        public string PrimaryLegacyKey { get { return primaryLegacyKey; } }

        public LicenseUpgradeChecker()
        {
            // Set before Check so that LegacyKeys is an empty array rather than null when the beta
            // path returns early.
            legacyKeys = new WelmeVio.Licensing.Product[] { };
            Check();
        }

        /// <summary>
        /// Exits run in order: beta, any active product, MBC failure, no legacy keys. The MBC check
        /// comes before the legacy check, so MBCNotActivated can be reported even when no legacy
        /// key exists.
        /// </summary>
        private void Check()
        {
            if (WelmeVio.Licensing.BetaVersion.Instance.IsBetaVersion)
            {
                Log("Skipping: beta build");
                status = UpgradeStatus.None;
                return;
            }

            var controller = new LicenceControlController();
            legacyKeys = controller.LegacyProducts;

            Log("ActiveProducts: " + controller.ActiveProducts.Length + ", LegacyProducts: " + legacyKeys.Length);

            if (controller.ActiveProducts.Length != 0)
            {
                Log("Skipping: has active products for current version");
                status = UpgradeStatus.None;
                return;
            }

            var mspInfo = MSPHelper.GetInfo();

            if (mspInfo.IsMBC)
            {
                var verificationFailed = BALicenseManager.GetInstance().IsMSPVerificationFailed();
                var primaryProduct = ProductManager.GetInstance().PrimaryProduct;
                // A null primary product counts as not covered, which by itself gives
                // MBCNotActivated.
                var suiteCoversCurrentVersion = primaryProduct != null &&
                    BALicenseManager.GetInstance().IsCurrentProductSuite(primaryProduct);
                Log("MBC: verificationFailed=" + verificationFailed + ", suiteCoversCurrentVersion=" + suiteCoversCurrentVersion);
                if (verificationFailed || !suiteCoversCurrentVersion)
                {
                    status = UpgradeStatus.MBCNotActivated;
                    Log("Result: " + status);
                    return;
                }
            }

            if (legacyKeys.Length == 0)
            {
                Log("Skipping: no legacy keys found");
                status = UpgradeStatus.None;
                return;
            }

            // Only the first legacy product's key is recorded; any others remain available through
            // LegacyKeys.
            primaryLegacyKey = legacyKeys[0].ProductKey;
            var legacyExpiry = ProductManager.GetInstance().UpgradeProtectionExpiry;
            Log("PrimaryLegacyKey: " + primaryLegacyKey + ", BackupCare expiry: " + legacyExpiry.ToString("yyyy-MM-dd"));

            // MinValue is treated as no expiry recorded. The comparison is strictly later than
            // today's UTC date, so an expiry dated today gives NeedsRenewal.
            if (legacyExpiry != DateTime.MinValue &&
                legacyExpiry > DateTimeEx.UtcNow.Date)
            {
                status = UpgradeStatus.CanReactivate;
            }
            else
            {
                status = UpgradeStatus.NeedsRenewal;
            }

            Log("Result: " + status);
        }

        private static void Log(string message)
        {
            EventLog.AlternateLog(LogCategory, message);
        }

        /// <summary>
        /// None and any unlisted value return an empty string instead of a key.
        /// </summary>
        public static string GetDismissalKey(UpgradeStatus upgradeStatus)
        {
            switch (upgradeStatus)
            {
                case UpgradeStatus.CanReactivate:
                    return "LicenseUpgradePopup_CanReactivate";
                case UpgradeStatus.NeedsRenewal:
                    return "LicenseUpgradePopup_NeedsRenewal";
                case UpgradeStatus.MBCNotActivated:
                    return "LicenseUpgradePopup_MBC";
                default:
                    return string.Empty;
            }
        }
    }
}
