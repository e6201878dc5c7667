/*
 * Declares the settings a custom build exposes: its name and culture, support and purchase links,
 * optional images, and flags that switch trials, marketing events and add-on features on or off.
 */
using System.Drawing;
using WelmeVio.Functional;

namespace WelmeVio.Custom
{
  /// <summary>
  /// Three states, so a feature can be Hidden rather than only Disabled;
  /// UnlicensedAddOnFeaturesHandling is the member here that uses it.
  /// </summary>
  public enum FeatureAvailability { Enabled, Disabled, Hidden }

  public interface ICustomBuild
  {
    string Name { get; }
    string SplashURI { get; }
    string Culture { get; }
    string DiagnosticsDesc { get; }
    string SupportCompany { get; }
    string SupportEmailAddress { get; }
    string SupportEmailDescription { get; }
    string SupportUrl { get; }
    string SiteUrl { get; }
    string ProductUrl { get; }
    string NdrUrl { get; }
    string PurchaseLinkDuringTrial { get; }
    bool MarketingEventsEnabled { get; }
    bool BAMMMarketingEventsEnabled { get; }    
    string PurchaseLinkTrialExpired { get; }
    string PurchaseLinkAdditional { get; }
    string PurchaseLinkDuringTrial_IPM { get; }
    string PurchaseLinkTrialExpired_IPM { get; }
    string PurchaseLinkAdditional_IPM { get; }
    string ReleaseNotesURI { get; }
    bool ShowReleaseNotes { get; }
    string BAMMBuySubscriptionLink { get; }
    string BAMMBuySubscriptionInTrialLink { get; }
    string BAMMRenewSubscriptionLink { get; }
    string BAMMBuySiteLicenseLink { get; }
    string BAMMRenewSiteLicenseLink { get; }
    /// <summary>
    /// The images are Maybe values, so an implementation can leave any of them empty.
    /// </summary>
    Maybe<Image> SubSplashImage { get; }

    Maybe<Image> MainLogo { get; }
    Maybe<Image> RestoreConsoleSlpashImage { get; }

    FeatureAvailability UnlicensedAddOnFeaturesHandling { get; }

    string MarketingEventsUpdateURI { get; }

    bool IsCloudEnabledInDesktopTrial { get; }
    bool IsRsyncEnabledInDesktopTrial { get; }
    bool IsFileArchivingEnabledInDesktopEdition { get; }

    bool MSPEnabled { get; }
    bool IsEndUserBuild { get; }
  }
}
