using WelmeVio.Functional;
using WelmeVio.Software;

namespace WelmeVio.Custom
{
    /// <summary>
    /// Partner-sold variant of PrineRex. Purchases go through the parameterised URL, and the BAMM
    /// purchase and renewal links are blanked.
    /// </summary>
    public class ResellerCustomBuild : PrineRexCustomBuild
    {
        public override string Name
        {
            get
            {
                return "Reseller";
            }
        }

        public override bool CanChatWithSupport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Whether BA and IPM marketing events are enabled in this build or not.
        /// Reseller custom build do not show such events in its IPM, despite the fact that we push them to the server.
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

        public override bool MBCEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool UseParameterisedPurchaseURL
        {
            get
            {
                return true;
            }
        }

        public override string ParameterisedPurchaseURL
        {
            get
            {
                // [[BUILD]] becomes Name, so this class gives build=Reseller and the Distributor
                // subclass gives build=Distributor-Reseller.
                return
                    "https://www.prinerex.example/purchase/reseller_purchase.php?build=[[BUILD]]&licensing=[[LICENSING]]&ipm=[[IPM]]";
            }
        }

        protected override string[] Owners
        {
            get
            {
                return new string[] { "RESELLER" };
            }
        }

        /// <summary>
        /// Empty link. Each BAMM link is blanked individually because PrineRex overrides each one, so
        /// the base fallback chain does not apply.
        /// </summary>
        public override string BAMMBuySubscriptionLink
        {
            get
            {
                return string.Empty;
            }
        }

        public override string BAMMBuySubscriptionInTrialLink
        {
            get
            {
                return string.Empty;
            }
        }

        public override string BAMMRenewSubscriptionLink
        {
            get
            {
                return string.Empty;
            }
        }

        public override string BAMMBuySiteLicenseLink
        {
            get
            {
                return string.Empty;
            }
        }

        public override string BAMMRenewSiteLicenseLink
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool BAMMMarketingEventsEnabled
        {
            get
            {
                // Off even though MarketingEventsEnabled is true, which separates IPM events from
                // other marketing events.
                return false;
            }
        }

        public override bool MSPEnabled
        {
            get
            {
                return true;
            }
        }

        public override bool UseLegacyWelcome
        {
            get
            {
                return false;
            }
        }

        public override bool MOPEnabled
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
                return MopUrlType.US;
            }
        }

        public override bool IsEndUserBuild
        {
            get 
            {
                // Not an end-user build, unlike its parent, so the features listed on the base
                // property are not suppressed.
                return false;
            }
        }

        public override string PurchaseLinkDuringTrial
        {
            get
            {
                if (Software.Software.Instance.IsKamino)
                {
                    return PrineRexBaseUrl + "/er/purchase";
                }

                // Outside Kamino, this falls through to PrineRex's tracked trial purchase link.
                return base.PurchaseLinkDuringTrial;
            }
        }
    }
}
