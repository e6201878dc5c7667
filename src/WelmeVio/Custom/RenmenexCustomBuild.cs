/*
 * Supplies fixed values for one branded build by overriding CustomBuild properties: product and
 * support names, support contact, a trial purchase link, a restore console splash image and a
 * legacy welcome flag, with marketing events and software switching turned off. Every getter
 * returns a constant or a newly built value and keeps no state, so the properties can be read in
 * any order.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
    public class RenmenexCustomBuild : CustomBuild
    {
        public override string Name
        {
            get { return "RENMENEX"; }
        }

        public override string SplashURI
        {
            get { return "partner-site.example"; }
        }

        protected override string CustomCulture
        {
            get { return string.Empty; }
        }

        protected override string[] Owners
        {
            // A new array is built on each read, so a caller that changes the returned array does
            // not affect later reads.
            get { return new[] { "RENMENEX" }; }
        }

        public override string SupportCompany
        {
            get { return "RENMENEX"; }
        }

        public override string SupportEmailAddress
        {
            get { return "support@partner-site.example"; }
        }

        public override string SupportEmailDescription
        {
            get { return "Renmenex PrineRex Support"; }
        }

        public override string PurchaseLinkDuringTrial
        {
            get { return "http://partner-site.example/order.html"; }
        }

        public override bool MarketingEventsEnabled
        {
            get { return false; }
        }

        public override bool SoftwareSwitchingEnabled
        {
            get { return false; }
        }

        public override string SoftwareSwitchInfoLink
        {
            get { return string.Empty; }
        }

        public override Maybe<Image> RestoreConsoleSlpashImage
        {
            // A new Maybe wrapping Resources.RestoreConsoleWelcomeEn is created on every read of
            // this property.
            get { return new Maybe<Image>(Resources.RestoreConsoleWelcomeEn); }
        }

        public override bool UseLegacyWelcome
        {
            get { return true; }
        }
    }
}
