/*
 * Holds the branding settings for the BENELUX build. The base CustomBuild reads these fixed
 * strings and flags when this is the build the registry names. The base static constructor creates
 * one instance by reflection and files it under the lower-cased Name, and a license owner that
 * matches Owners switches the registry to it. Members not set here take the base defaults; for
 * example, the trial-expired, additional, IPM and BAMM links all derive from
 * PurchaseLinkDuringTrial.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{

    public class BeneluxCustomBuild : CustomBuild
    {

        /// <summary>
        /// Lower-cased to "benelux" as the build dictionary key, and written unchanged to the
        /// registry when an owner match switches builds. DiagnosticsDesc also shows it, for example
        /// "BENELUX (originally PrineRex)".
        /// </summary>
        public override string Name
        {
            get
            {
                return "BENELUX";
            }
        }


        public override string SplashURI
        {
            get
            {
                return "prinerex-nl.example";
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
                // Owner "ZALVEVAN" selects this build, even though the name differs from Name.
                return new string[] { "ZALVEVAN" };
            }
        }


        public override string SupportEmailAddress
        {
            get
            {
                return "support@nl-partner.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "NL Partner PrineRex Support";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "ZALVEVAN";
            }
        }

        public override string SupportUrl
        {
            get
            {
                return "https://www.prinerex-nl.example/support/";
            }
        }

        public override string SiteUrl
        {
            get
            {
                return "https://www.prinerex-nl.example";
            }
        }

        /// <summary>
        /// Set explicitly because the base NdrUrl is a get-only auto-property with no initializer,
        /// so without this override it would return null.
        /// </summary>
        public override string NdrUrl
        {
            get
            {
                return "https://www.prinerex-nl.example/support/";
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "https://www.prinerex-nl.example/";
            }
        }

        /// <summary>
        /// Also turns off BAMMMarketingEventsEnabled, which the base derives from this flag.
        /// </summary>
        public override bool MarketingEventsEnabled
        {
            get
            {
                return false;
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

        public override bool UseLegacyWelcome
        {
            get
            {
                return true;
            }
        }
    }
}
