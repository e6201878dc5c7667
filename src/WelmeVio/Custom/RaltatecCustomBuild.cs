/*
 * Holds the settings for the German partner build: the de-DE culture, a German Restore Console
 * image, and desktop switches such as hidden CMC options and experience switching. Either of its
 * two owner strings switches to it, and marketing events and BAMM links are turned off.
 */
using System;
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
    /// <summary>
    /// German partner build. Its registry and diagnostic name is "JALNELOR", and that Name is what
    /// the dictionary and SetBuildToRegistry use.
    /// </summary>
    public class RaltatecCustomBuild : CustomBuild
    {
        public override string Name
        {
            get
            {
                return "JALNELOR";
            }
        }

        public override string SplashURI
        {
            get
            {
                return "www.PrineRex-de.example";
            }
        }

        protected override string CustomCulture
        {
            get
            {
                return "de-DE";
            }
        }

        protected override string[] Owners
        {
            get
            {
                // Each entry is compared lower-cased against the license owner, so "raltatec" or
                // "Jalnelor" both select this build. A registry value of "RALTATEC" would not
                // select it, because Instance looks builds up by Name.
                return new string[] { "RALTATEC", "JALNELOR" };
            }
        }

        public override string SupportEmailAddress
        {
            get
            {
                return "support@prinerex-de.example";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "JALNELOR Deutschland GmbH";
            }
        }

        public override string SupportCompany
        {
            get
            {
                return "JALNELOR";
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                return "https://www.prinerex-de.example/store.cfm";
            }
        }

        /// <summary>
        /// Turns BAMMMarketingEventsEnabled off as well.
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

        /// <summary>
        /// Non-blank, so ShowReleaseNotes is true for this build. The URL is the same one PrineRex
        /// uses.
        /// </summary>
        public override string ReleaseNotesURI
        {
            get
            {
                return "https://www.prinerex.example/PrineRex/history.html?v=10";
            }
        }

        /// <summary>
        /// The in-trial, renew and site-license BAMM links are not overridden and fall back to this
        /// value, so all of the BAMM links are empty.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return String.Empty;
            }
        }

        public override Maybe<Image> RestoreConsoleSlpashImage
        {
            get
            {
                return new Maybe<Image>(Resources.RestoreConsoleWelcomeDE);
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
        /// The base default is false.
        /// </summary>
        public override bool HideCMCOptions 
        {
            get 
            {
                return true;
            }
        }

        public override string AdditionalCloudDestinationsFile 
        {
            get 
            {
                // Keeps the owner's name for this file instead of the default, which would be the
                // build Name "JALNELOR".
                return "RALTATEC";
            }
        }

        /// <summary>
        /// The base default is false; true shows the experience-switch check box on the splash.
        /// </summary>
        public override bool ExperienceSwitchingEnabled
        {
            get 
            {
                return true;
            }
        }
    }
}
