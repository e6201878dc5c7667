/*
 * Holds the branding settings for the build registered as "CCS". The registry value and the
 * dictionary key come from Name, while the interface shows "CA Partner" through Name_UI and
 * SupportCompany_UI. A license owner of "C&C" switches to this build, and SetBuildToRegistry then
 * stores "CCS", not the owner string.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
    public class CnCCustomBuild : CustomBuild
    {

        /// <summary>
        /// Instance looks builds up by this value, so the registry must hold "CCS" in some letter
        /// case. A registry value of "C&amp;C" matches no key, and Instance then returns the
        /// default build.
        /// </summary>
        public override string Name
        {
            get
            {
                return "CCS";
            }
        }

        /// <summary>
        /// Replaces the base default, which would show Name.
        /// </summary>
        public override string Name_UI
        {
            get
            {
                return "CA Partner";
            }
        }

        public override string SplashURI
        {
            get
            {
                return "www.prinerex-ca.example";
            }
        }

        protected override string CustomCulture
        {
            get
            {
                return "";
            }
        }

        protected override string[] Owners
        {
            get
            {
                return new string[] { "C&C" };
            }
        }

        public override string SupportEmailAddress
        {
            get
            {
                return "support@ca-partner.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "CA Partner";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "C&C";
            }
        }

        /// <summary>
        /// SupportCompany stays "C&amp;C" for support requests; only the registration window text
        /// differs.
        /// </summary>
        public override string SupportCompany_UI
        {
            get
            {
                return "CA Partner";
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "https://secure.ca-partner.example/ccshop/entry/order.cfm?groupid=94";
            }
        }

        public override bool MarketingEventsEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool SoftwareSwitchingEnabled
        {
            get
            {
                return true;
            }
        }

        public override Maybe<Image> RestoreConsoleSlpashImage
        {
            get
            {
                return new Maybe<Image>(Resources.RestoreConsoleWelcomeEn);
            }
        }

        /// <summary>
        /// BAMMBuySubscriptionInTrialLink and BAMMBuySiteLicenseLink are not overridden, so they
        /// fall back to this link.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return "https://secure.ca-partner.example/ccshop/entry/store.cfm?groupid=94&site=ba";
            }
        }

        /// <summary>
        /// BAMMRenewSiteLicenseLink falls back to this renew link rather than to the purchase link.
        /// </summary>
        public override string BAMMRenewSubscriptionLink
        {
            get
            {
                return "https://secure.ca-partner.example/ccshop/entry/upgrade.cfm?groupid=94";
            }
        }

        public override bool UseLegacyWelcome
        {
            get
            {
                return true;
            }
        }
    }
}
