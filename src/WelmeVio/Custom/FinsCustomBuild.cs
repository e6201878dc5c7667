/*
 * Holds the branding settings for the FINS build, which a registry value or license owner of
 * "FINS" selects. The build has a Turkish culture and its own purchase and BAMM links.
 */
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
    public class FinsCustomBuild : CustomBuild
    {
        public override string Name
        {
            get
            {
                return "FINS";
            }
        }

        public override string SplashURI
        {
            get
            {
                return "www.tr-partner.example/PrineRex.asp";
            }
        }

        /// <summary>
        /// A culture name in the .NET language-region form; other builds here use an empty string
        /// for the default culture.
        /// </summary>
        protected override string CustomCulture
        {
            get
            {
                return "tr-TR";
            }
        }

        protected override string[] Owners
        {
            get
            {
                return new string[] { "FINS" };
            }
        }

        public override string SupportEmailAddress
        {
            get
            {
                return "info@tr-partner.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "TR Partner";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "FINS";
            }
        }

        /// <summary>
        /// URL to the web purchase page.
        /// </summary>
        public override string PurchaseLinkDuringTrial
        {
            // The trial-expired, additional and IPM purchase variants all resolve to this link.
            get
            {
                return "http://www.tr-partner.example/PrineRex.asp#";
            }
        }

        /// <summary>
        /// Also turns on BAMM marketing events, which the base derives from this flag.
        /// </summary>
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

        /// <summary>
        /// The in-trial, renew and site-license BAMM links are not overridden, so they resolve to
        /// this link through the base fallbacks.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return "http://www.tr-partner.example/IletisimFormu.aspx";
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
