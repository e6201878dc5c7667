using WelmeVio.Functional;
using WelmeVio.Software;

namespace WelmeVio.Custom
{
    /// <summary>
    /// Distributor variant of Reseller. It keeps the parameterised purchase URL and the blank BAMM
    /// links, and changes the welcome page, MOP region and Kamino purchase target.
    /// </summary>
    public class ResellerDesktopCustomBuild : ResellerCustomBuild
    {
        public override string Name
        {
            get
            {
                return "Distributor-Reseller";
            }
        }

        public override bool SoftwareSwitchingEnabled
        {
            get
            {
                return true;
            }
        }

        protected override string[] Owners
        {
            get
            {
                // Owner "DISTRIBUTOR" selects this build. Matching stops at the first build found,
                // so this owner must not also appear under Reseller.
                return new string[] { "DISTRIBUTOR" };
            }
        }

        public override bool UseLegacyWelcome
        {
            get
            {
                return true;
            }
        }

        public override MopUrlType MOPUrlType
        {
            get
            {
                return MopUrlType.EU;
            }
        }

        /// <summary>
        /// URL to the web purchase page. Workstation Integration (RPM) value.
        /// </summary>
        public override string PurchaseLinkDuringTrial
        {
            get
            {
                if (Software.Software.Instance.IsKamino)
                {
                    // On Kamino the link sends users to a reseller locator instead of a purchase
                    // page.
                    return PrineRexBaseUrl + "/resellers/locate";
                }

                // The base call checks Kamino again, finds it false, and so reaches PrineRex's
                // non-Kamino link.
                return base.PurchaseLinkDuringTrial;
            }
        }

        /// <summary>
        /// Gets a value indicating whether apply working from home edition could ever appear.
        /// </summary>
        /// <value>
        ///   <c>true</c> if apply working from home edition; otherwise, <c>false</c>.
        /// </value>
        public override bool ApplyWorkingFromHomeEdition 
        {
            get 
            {
                // Overrides the true value inherited from PrineRex.
                return false;
            }
        }
    }
}
