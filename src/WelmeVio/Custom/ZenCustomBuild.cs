/*
 * Holds the settings for the ZEN build, a restricted desktop variant. Besides its branding and its
 * own BAMM links, it turns off remote setup, cloud and rsync in the trial, file archiving and
 * WebDAV, and it hides non-desktop features. Marketing events are off, which also turns off the
 * BAMM marketing flag.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{

    public class ZenCustomBuild : CustomBuild
    {

        /// <summary>
        /// Stored under the key "zen" in the build dictionary; the owner string and SupportCompany
        /// use the same text.
        /// </summary>
        public override string Name
        {
            get
            {
                return "ZEN";
            }
        }


        public override string SplashURI
        {
            get
            {
                return "www.uk-partner.example";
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
                return new string[] { "ZEN" };
            }
        }


        public override string SupportEmailAddress
        {
            get
            {
                return "support@uk-partner.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "UK Partner Ltd";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "ZEN";
            }
        }

        /// <summary>
        /// The other purchase links are not overridden, so the trial-expired, additional and IPM
        /// variants return this URL.
        /// </summary>
        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "http://www.uk-partner.example/redirects/prinerex.asp";
            }
        }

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

        /// <summary>
        /// Four BAMM links are set directly. BAMMBuySubscriptionInTrialLink is left to the base,
        /// which returns this link.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return "http://www.uk-partner.example/redirects/prinerex.asp?Action=bamm";
            }
        }

        public override string BAMMRenewSubscriptionLink
        {
            get
            {
                // {KEY} stays in the string as a placeholder. The renew and site-renew links carry
                // it, while the two purchase links do not.
                return "http://www.uk-partner.example/redirects/prinerex.asp?Action=bammrenew&key={KEY}";
            }
        }

        public override string BAMMBuySiteLicenseLink
        {
            get
            {
                return "http://www.uk-partner.example/redirects/prinerex.asp?Action=purchase";
            }
        }

        public override string BAMMRenewSiteLicenseLink
        {
            get
            {
                return "http://www.uk-partner.example/redirects/prinerex.asp?Action=renew&key={KEY}";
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

        /// <summary>
        /// Desktop edition does NOT support remote being enabled
        /// </summary>
        public override bool IsRemoteEnabledInDesktopEdition
        {
            // The base default is true, as it is for the other desktop switches below.
            get
            {
                return false;
            }
        }

        public override FeatureAvailability NonDesktopFeaturesHandling
        {
            get
            {
                // Hidden, not Disabled, so non-desktop features do not appear at all instead of
                // appearing in a disabled state.
                return FeatureAvailability.Hidden;
            }
        }

        /// <summary>
        /// Cloud and rsync are switched off only for the desktop trial, while file archiving and
        /// WebDAV below are switched off for the desktop edition.
        /// </summary>
        public override bool IsCloudEnabledInDesktopTrial
        {
            get
            {
                return false;
            }
        }

        public override bool IsRsyncEnabledInDesktopTrial
        {
            get
            {
                return false;
            }
        }

        public override bool IsFileArchivingEnabledInDesktopEdition
        {
            get
            {
                return false;
            }
        }

        public override bool IsWebDAVEnabledInDesktopEdition
        {
            get 
            {
                return false;
            }
        }
    }
}
