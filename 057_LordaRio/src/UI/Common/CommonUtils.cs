using System.ComponentModel;

namespace LordaRio.UI.Common
{
    public static class CommonUtils
    {
        /// <summary>
        /// True while a form designer hosts the controls.
        /// </summary>
        public static bool IsDesignMode
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
    }
}
