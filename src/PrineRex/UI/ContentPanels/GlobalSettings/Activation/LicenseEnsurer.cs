using System.Windows.Forms;
using WelmeVio.BA.Licensing;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Popups;

namespace PrineRex.UI.ContentPanels.GlobalSettings.Activation
{
    /// <summary>
    /// The console's licence check for the programs beside it (LicenseEnsurerFactory creates it by
    /// name): the capabilities pass only where an activation code, or an unexpired trial, grants
    /// them; otherwise the user is told which licence is missing and the caller goes no further.
    /// </summary>
    public class LicenseEnsurer : ILicenseEnsurer
    {
        [LocalizedSetting]
        private static string lsNotLicensedTitle = "Not licensed";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsNotLicensed = "This installation holds no licence for {0}. Activate a licence that includes it in PrineRex.";

        static LicenseEnsurer()
        {
            LocalizedSettings.Load(typeof(LicenseEnsurer));
        }

        public bool EnsureLicensedWithUI(BACapabilities requiredCapabilities, IWin32Window owner)
        {
            if (BALicenseManager.GetInstance().HasCapability(true, requiredCapabilities))
            {
                return true;
            }
            ErrorPopup.Show(lsNotLicensedTitle, string.Format(lsNotLicensed, LocalizedEnums.ToString(requiredCapabilities)), false, true, owner);
            return false;
        }
    }
}
