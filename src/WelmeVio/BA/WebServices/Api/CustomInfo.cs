using System.ComponentModel;
using WelmeVio.Custom;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Response DTO holding customisable information.
    /// </summary>
    public class CustomInfoResponse : IHasResponseStatus
    {
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        [Description(@"Build culture")]
        public string Culture { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Description(@"Build name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [marketing events enabled].
        /// </summary>
        /// <value><c>true</c> if [marketing events enabled]; otherwise, <c>false</c>.</value>
        [Description(@"Are marketing events enabled for this build?")]
        public bool MarketingEventsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the purchase link additional.
        /// </summary>
        /// <value>The purchase link additional.</value>
        [Description(@"Purchasing link")]
        public string PurchaseLinkAdditional { get; set; }

        /// <summary>
        /// Gets or sets the purchase link additional_ IPM.
        /// </summary>
        /// <value>The purchase link additional_ IPM.</value>
        [Description(@"Purchasing link for in-product-marketing")]
        public string PurchaseLinkAdditional_IPM { get; set; }

        /// <summary>
        /// Gets or sets the purchase link during trial.
        /// </summary>
        /// <value>The purchase link during trial.</value>
        [Description(@"Purchasing link during trial")]
        public string PurchaseLinkDuringTrial { get; set; }

        /// <summary>
        /// Gets or sets the purchase link during trial_ IPM.
        /// </summary>
        /// <value>The purchase link during trial_ IPM.</value>
        [Description(@"Purchasing link during trial for in-product-marketing")]
        public string PurchaseLinkDuringTrial_IPM { get; set; }

        /// <summary>
        /// Gets or sets the purchase link trial expired.
        /// </summary>
        /// <value>The purchase link trial expired.</value>
        [Description(@"Purchasing link when trial expired")]
        public string PurchaseLinkTrialExpired { get; set; }

        /// <summary>
        /// Gets or sets the purchase link trial expired_ IPM.
        /// </summary>
        /// <value>The purchase link trial expired_ IPM.</value>
        [Description(@"Purchasing link when trial expired (for in-product-marketing)")]
        public string PurchaseLinkTrialExpired_IPM { get; set; }

        /// <summary>
        /// Gets or sets the support company.
        /// </summary>
        /// <value>The support company.</value>
        [Description(@"Support company")]
        public string SupportCompany { get; set; }

        /// <summary>
        /// Gets or sets the support email address.
        /// </summary>
        /// <value>The support email address.</value>
        [Description(@"Support email address")]
        public string SupportEmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the support email description.
        /// </summary>
        /// <value>The support email description.</value>
        [Description(@"Support email description")]
        public string SupportEmailDescription { get; set; }

        /// <summary>
        /// Gets or sets the BAMM buy subscription link.
        /// </summary>
        /// <value>The BAMM buy subscription link.</value>
        [Description(@"BAMM 'Buy Subscription' link (outside of trial)")]
        public string BAMMBuySubscriptionLink { get; set; }

        /// <summary>
        /// Gets or sets the BAMM buy subscription in trial link.
        /// </summary>
        /// <value>The BAMM buy subscription in trial link.</value>
        [Description(@"BAMM 'Buy Subscription' link (inside trial)")]
        public string BAMMBuySubscriptionInTrialLink { get; set; }

        /// <summary>
        /// Gets or sets the BAMM renew subscription link.
        /// </summary>
        /// <value>The BAMM renew subscription link.</value>
        [Description(@"BAMM 'Renew Subscription' link")]
        public string BAMMRenewSubscriptionLink { get; set; }

        /// <summary>
        /// Gets or sets the BAMM buy site license link.
        /// </summary>
        /// <value>The BAMM buy site license link.</value>
        [Description(@"BAMM 'Buy Site License' link")]
        public string BAMMBuySiteLicenseLink { get; set; }

        /// <summary>
        /// Gets or sets the BAMM renew site license link.
        /// </summary>
        /// <value>The BAMM renew site license link.</value>
        [Description(@"BAMM 'Renew Site License' link")]
        public string BAMMRenewSiteLicenseLink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [BAMM marketing events enabled].
        /// </summary>
        /// <value><c>true</c> if [BAMM marketing events enabled]; otherwise, <c>false</c>.</value>
        [Description(@"Are BAMM Marketing Events enabled?")]
        public bool BAMMMarketingEventsEnabled { get; set; }

        /// <summary>
        /// Response status
        /// </summary>
        /// <returns>Response status DTO</returns>
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
	/// Service for CustomInfo
    /// </summary>
    [Authenticate]
	[Route("/custominfo", "GET", Summary = "Get custom build info", Notes = "Get info affected by custom builds")]
	public class CustomInfo : IReturn<CustomInfoResponse>
    {
    }

	/// <summary>
	/// Implementation of CentralAdmin custom info REST service.
	/// </summary>
	public class CustomInfoService : RestServiceBase<CustomInfo, CustomInfoResponse>
	{
		/// <summary>
		/// A properly typed and configured helper class
		/// </summary>
		protected override HelperBase RestServiceHelper { get { return new Helper(); } }

		/// <summary>
		/// Gets handler for <see cref="CustomInfo" />.  Gets information about about custom builds
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Response</returns>
		protected sealed override CustomInfoResponse ProcessGet(CustomInfo request)
		{
		    // All values come from the custom build settings; this service only copies them, field
		    // by field.
		    var c = CustomBuild.Instance;
		    return new CustomInfoResponse
		    {
		        Culture = c.Culture,
		        Name = c.Name,
		        MarketingEventsEnabled = c.MarketingEventsEnabled,
		        PurchaseLinkAdditional = c.PurchaseLinkAdditional,
		        PurchaseLinkAdditional_IPM = c.PurchaseLinkAdditional_IPM,
		        PurchaseLinkDuringTrial = c.PurchaseLinkDuringTrial,
		        PurchaseLinkDuringTrial_IPM = c.PurchaseLinkDuringTrial_IPM,
		        PurchaseLinkTrialExpired = c.PurchaseLinkTrialExpired,
		        PurchaseLinkTrialExpired_IPM = c.PurchaseLinkTrialExpired_IPM,
		        SupportCompany = c.SupportCompany,
		        SupportEmailAddress = c.SupportEmailAddress,
		        SupportEmailDescription = c.SupportEmailDescription,
		        BAMMBuySiteLicenseLink = c.BAMMBuySiteLicenseLink,
		        BAMMBuySubscriptionInTrialLink = c.BAMMBuySubscriptionInTrialLink,
		        BAMMBuySubscriptionLink = c.BAMMBuySubscriptionLink,
		        BAMMRenewSiteLicenseLink = c.BAMMRenewSiteLicenseLink,
		        BAMMRenewSubscriptionLink = c.BAMMRenewSubscriptionLink,
		        BAMMMarketingEventsEnabled = c.BAMMMarketingEventsEnabled,
		    };
		}

		/// <summary>
		/// REST service helper class
		/// </summary>
		public class Helper : HelperBase
        {
			/// <summary>
			/// Gets the key fields for the request for use generating the <see cref="RestServiceCache" />..
			/// </summary>
			/// <param name="request">Request</param>
			/// <returns>Keys</returns>
            protected override System.Collections.Generic.IEnumerable<string> GetKeyFields (CustomInfo request)
            {
                // There are no key fields, so every request shares one cache entry for the
                // build-wide values.
                return System.Linq.Enumerable.Empty<string>();
            }
        }
    }
}
