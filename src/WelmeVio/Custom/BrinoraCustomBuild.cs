/*
 * Holds the branding settings for the BRINORA build. CustomBuild.Instance returns it when the
 * registry names "BRINORA" in any letter case, and a license owner of "BRINORA" switches to it.
 * Only the abstract members and a few flags are set here; everything else comes from the
 * CustomBuild defaults.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{

    public class BrinoraCustomBuild : CustomBuild
    {

        public override string Name
        {
            get
            {
                return "BRINORA";
            }
        }


        public override string SplashURI
        {
            get
            {
                return "www.PrineRex-fr.example";
            }
        }

        /// <summary>
        /// Non-empty, unlike the empty string that other builds use for the default culture.
        /// </summary>
        protected override string CustomCulture
        {
            get
            {
                return "fr-FR";
            }
        }

        protected override string[] Owners
        {
            get
            {
                return new string[] { "BRINORA" };
            }
        }


        public override string SupportEmailAddress
        {
            get
            {
                return "support@brinora.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "BRINORA";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "BRINORA";
            }
        }

        /// <summary>
        /// The other purchase links are not overridden. The trial-expired, additional and IPM
        /// variants, and every BAMM link, therefore resolve to this URL through the base fallbacks.
        /// </summary>
        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "https://www.brinora.example/contact/";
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
                return new Maybe<Image>(Resources.RestoreConsoleWelcomeFR);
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
