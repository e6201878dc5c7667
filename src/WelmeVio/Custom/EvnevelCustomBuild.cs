/*
 * Holds the branding settings for the EVNEVEL build, which a registry value or license owner of
 * "EVNEVEL" selects. No Restore Console image is set, so the base returns Maybe<Image>.Nothing for
 * it.
 */
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
    public class EvnevelCustomBuild : CustomBuild
    {

        public override string Name
        {
            get
            {
                return "EVNEVEL";
            }
        }


        public override string SplashURI
        {
            get
            {
                // Same address as PurchaseLinkDuringTrial.
                return "https://jalnelor-it.example/portfolio/prinerex/";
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
                return new string[] { "EVNEVEL" };
            }
        }

        public override string SupportEmailAddress
        {
            get
            {
                return "supporto@evnevel-it.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "Jalnelor Italia S.p.A.";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "EVNEVEL";
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "https://jalnelor-it.example/portfolio/prinerex/";
            }
        }

        /// <summary>
        /// BAMMMarketingEventsEnabled follows this flag, so it is true as well.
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
        /// Empty instead of falling back to the purchase link. The in-trial, renew and site-license
        /// BAMM links derive from this property, so all of them are empty too.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return string.Empty;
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
