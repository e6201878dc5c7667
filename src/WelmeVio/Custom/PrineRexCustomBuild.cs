/*
 * Holds the branding and feature settings for the PrineRex build, which is also the parent of the
 * Reseller and PrineRex-Web builds. Several values read Software.Software.Instance.IsKamino on
 * each access, so their results follow the running product. Every purchase link and BAMM link is
 * overridden, so none of the base fallbacks to PurchaseLinkDuringTrial apply here. The BAMM links
 * return placeholders in braces, such as {NAME} and {KEY}, and this class leaves them unreplaced.
 */
using System.Drawing;
using WelmeVio.Functional;
using WelmeVio.Software;

namespace WelmeVio.Custom
{
    /// <summary>
    /// Default brand, created by the static constructor as the fallback whenever the registry names
    /// no valid build. Its Name "PrineRex" is also the dictionary key "prinerex".
    /// </summary>
    public class PrineRexCustomBuild : CustomBuild
    {
        public override string Name
        {
            get
            {
                return "PrineRex";
            }
        }

        public override string SupportEmailAddress
        {
            get
            {
                return "support@prinerex.example";
            }
        }

        public override string SplashURI
        {
            get
            {
                return "www.PrineRex.example";
            }
        }

        protected override string CustomCulture
        {
            get
            {
                return string.Empty;
            }
        }

        protected override string[] Owners
        {
            get
            {
                // A licence owner of "PRINEREX", in any letter case, switches to this build.
                return new string[] { "PRINEREX" };
            }
        }

        /// <summary>
        /// Evaluated on each access. It is true on Kamino or when Software.Software.IsDebugger is
        /// set, and false otherwise. Reseller overrides it to a constant true.
        /// </summary>
        public override bool MBCEnabled
        {
            get
            {
                return Software.Software.Instance.IsKamino || Software.Software.IsDebugger;
            }
        }

        /// <summary>
        /// Differs from Name. SupportCompany_UI is not overridden, so the registration window shows
        /// this value too.
        /// </summary>
        public override string SupportCompany
        {
            get
            {
                return "CORTEX";
            }
        }

        public override string SupportEmailDescription
        {
            get
            {
                return "PrineRex";
            }
        }

        /// <summary>
        /// Reseller overrides this back to false.
        /// </summary>
        public override bool CanChatWithSupport
        {
            get
            {
                return true;
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                // On Kamino the link is built from PrineRexBaseUrl; otherwise a tracked purchase
                // page is used.
                if (Software.Software.Instance.IsKamino)
                {
                    // Returns PrineRexBaseUrl with a path appended. Reseller returns the same path
                    // on Kamino, and Distributor-Reseller appends a different one.
                    return PrineRexBaseUrl + "/er/purchase";
                }

                // The non-Kamino value. Reseller and Distributor-Reseller reach it through
                // base.PurchaseLinkDuringTrial.
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=UI%2BTrial%2BPurchase%2BOnline";
            }
        }

        /// <summary>
        /// A fixed URL, not derived from PurchaseLinkDuringTrial, so it does not change with
        /// IsKamino; the same holds for the other purchase links below.
        /// </summary>
        public override string PurchaseLinkTrialExpired
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=UI%2BTrial%2BExpired%2B%2BPurchase%2BOnline";
            }
        }

        public override string PurchaseLinkAdditional
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=UI%2BActivated%2BAdditional%2BPurchase%2BOnline";
            }
        }

        /// <summary>
        /// The IPM links match the non-IPM ones except for the utm_campaign value.
        /// </summary>
        public override string PurchaseLinkDuringTrial_IPM
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=IPM%20Trial%20Purchase%20Online";
            }
        }

        public override string PurchaseLinkTrialExpired_IPM
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=IPM%20Trial%20Expired%20Purchase%20Online";
            }
        }

        public override string PurchaseLinkAdditional_IPM
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=PrineRex&utm_medium=UI&utm_campaign=IPM%20Activated%20Additional%20Purchase%20Online";
            }
        }

        public override Maybe<Image> RestoreConsoleSlpashImage
        {
            get
            {
                return new Maybe<Image>(Resources.RestoreConsoleWelcomeEn);
            }
        }

        #region Marketing Message
        /// <summary>
        /// Non-blank, so ShowReleaseNotes is true for this build and for any subclass that keeps
        /// this value.
        /// </summary>
        public override string ReleaseNotesURI
        {
            get
            {
                return "https://www.prinerex.example/PrineRex/history.html?v=10";
            }
        }

        public override string BAMMBuySubscriptionLink
        {
            get
            {
                // {DAYSLEFT}, {KEY} and {NAME} stay in the returned string as placeholders.
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=Renewal&utm_medium=BAMM&utm_campaign=Renewal%2RemindersDay{DAYSLEFT}&_pv={KEY}&_base=0&name={NAME}";
            }
        }

        /// <summary>
        /// Overridden separately because the base would otherwise return BAMMBuySubscriptionLink
        /// here. Unlike that link, this trial link carries no {KEY}.
        /// </summary>
        public override string BAMMBuySubscriptionInTrialLink
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=Trial&utm_medium=BAMM&utm_campaign=Trial%2RemindersDay{DAYSLEFT}&bamm=1&name={NAME}";
            }
        }

        public override string BAMMRenewSubscriptionLink
        {
            get
            {
                return "https://www.prinerex.example/purchasing/renew?utm_source=Renewal&utm_medium=BAMM&utm_campaign=Renewal%2RemindersDay{DAYSLEFT}&_pv={KEY}&_base=0&name={NAME}";
            }
        }

        /// <summary>
        /// Uses a {CAPS} placeholder in place of {DAYSLEFT}.
        /// </summary>
        public override string BAMMBuySiteLicenseLink
        {
            get
            {
                return "https://www.prinerex.example/purchasing/purchase.php?utm_source=Trial&utm_medium=BAMM&utm_campaign=Trial%2BReminders&bamm={CAPS}&name={NAME}";
            }
        }

        public override string BAMMRenewSiteLicenseLink
        {
            get
            {
                return "https://www.prinerex.example/purchasing/renew?utm_source=Renewal&utm_medium=BAMM&utm_campaign=Renewal%2BReminders&_pv={KEY}&_base=0&name={NAME}";
            }
        }

        /// <summary>
        /// BAMMMarketingEventsEnabled derives from this flag and is true here. Reseller keeps this
        /// flag true but forces the BAMM flag to false.
        /// </summary>
        public override bool MarketingEventsEnabled
        {
            get
            {
                return true;
            }
        }
        #endregion

        public override bool SoftwareSwitchingEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reseller turns MOP back on.
        /// </summary>
        public override bool MOPEnabled
        {
            get
            {
                return false;
            }
        }

        public override string PrivacyPolicyLink
        {
            get
            {
                return "https://www.prinerex.example/company/legal-notices/privacy-policy/";
            }
        }

        /// <summary>
        /// Distributor-Reseller overrides this to true.
        /// </summary>
        public override bool UseLegacyWelcome
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The base default is EU; Distributor-Reseller sets it back to EU.
        /// </summary>
        public override MopUrlType MOPUrlType
        {
            get 
            {
                return MopUrlType.US;
            }
        }

        /// <summary>
        /// Not virtual and not declared on the base class. The Kamino purchase links of this class
        /// and of both reseller builds append their paths to it.
        /// </summary>
        public string PrineRexBaseUrl
        {
            get
            {
                return "https://www.prinerex.example";
            }
        }

        /// <summary>
        /// Reseller returns false. Among these builds, only this one and PrineRex-Web report true.
        /// </summary>
        public override bool IsEndUserBuild
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reseller and PrineRex-Web inherit true; Distributor-Reseller sets it back to false.
        /// </summary>
        public override bool ApplyWorkingFromHomeEdition
        {
            get
            {
                return true;
            }
        }
    }
}
