/*
 * Parses a product-information XML feed into a ProductInfo that holds product metadata and a list
 * of releases. Each release carries localized update messages, download URL templates and any
 * critical-fix entries. Read walks product_info, then releases, then each release and its
 * criticalrelease children, filling locals through SetRequired and SetOptional. Those helpers run
 * a setter lambda on a usable XPath match and log failures instead of rethrowing them. Text
 * defaults come from the static settings fields and are overridden first by the two-letter
 * culture, then by the full culture name. ProductInfoRelease later expands the [[display_version]]
 * and [[product_name]] placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.XPath;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Custom;
using WelmeVio.Functional;
using WelmeVio.Software;
using WelmeVio.Settings;
using WelmeVio.Threading;
using WelmeVio.Web;

namespace WelmeVio.BA.WebServices {
	[Serializable]
	public class ProductInfoReader {

		#region Default String Settings

		[StaticSetting]
		private static string defaultExeDownloadUrlSetting = "https://downloads.vendor.example/[[display_version]]/setupBA_[[display_version]].exe";

		[StaticSetting]
		private static string defaultMSIDownloadUrlSetting = "https://downloads.vendor.example/[[display_version]]/PrineRex_[[display_version]].msi";

		/// <summary>
		/// Fallback message per release type; these seed messagesByType before any culture-specific
		/// text from the feed overrides them, and GetMessage substitutes [[product_name]].
		/// </summary>
		[LocalizedSetting]
		private static string defaultStableMessageSetting = "A new version of [[product_name]] is available <link>here</link>.";

		[LocalizedSetting]
		private static string defaultLatestMessageSetting = "A new version of [[product_name]] is available <link>here</link>.";

		[LocalizedSetting]
		private static string defaultCriticalMessageSetting = "A critical update for [[product_name]] is available <link>here</link>.";

		[LocalizedSetting]
		private static string defaultUpgradeMessageSetting = "A major upgrade for [[product_name]] is available <link>here</link>.";

		[LocalizedSetting]
		private static string defaultBetaMessageSetting = "A beta version of [[product_name]] is available <link>here</link>.";

		#endregion Default String Settings

		static ProductInfoReader() {

			// Loads the LocalizedSetting fields of this type once, before any Read copies them
			// into messagesByType.
			LocalizedSettings.Load(typeof(ProductInfoReader));

		}
		public static ProductInfo Read(XmlReader reader) {

			// A full culture such as "de-CH" gives culture "de" and searchCulture "de-CH", so both
			// levels are searched and the specific one is applied last; a blank culture falls back
			// to "en" with no second search, and a two-letter culture is used as is.
			string culture = CustomBuild.Instance.Culture;
			string searchCulture = null;

			if (string.IsNullOrWhiteSpace(culture)) culture = "en";
			else if (culture.Length > 2) { searchCulture = culture; culture = culture.Substring(0, 2); }

			// Stays null unless a product_info element passes all four required fields and has a
			// releases child; when several are present, the ProductInfo built from the last one is
			// returned.
			ProductInfo productInfo = null;

			XPathDocument document = new XPathDocument(reader);
			XPathNavigator documentNav = document.CreateNavigator();

			foreach (XPathNavigator depnav in documentNav.Select("/product_info")) {

				string productName = null;
				string buildName = null;
				Uri productHomePage = null;
				Uri versionHistoryPage = null;
				string criticalMessageFormat = null;

				List<ProductInfoRelease> releases = new List<ProductInfoRelease>();

				// The && chain stops at the first missing or unparsable field, so later fields are
				// not tried; a relative URI makes new Uri throw, which SetRequired logs and turns
				// into false.
				if (
					SetRequired(depnav, "product_name", n => productName = n.Value) &&
					SetRequired(depnav, "build_name", n => buildName = n.Value) &&
					SetRequired(depnav, "product_home", n => productHomePage = new Uri(n.Value)) &&
					SetRequired(depnav, "version_history", n => versionHistoryPage = new Uri(n.Value))
				) {

					foreach (XPathNavigator rnavs in depnav.Select("releases")) {

						// Per-releases defaults: feed values here replace the static settings, and
						// each release can override them again below.
						string defaultExeDownloadUrlFormat = defaultExeDownloadUrlSetting;
						SetOptional(rnavs, "downloads/@exe", n => defaultExeDownloadUrlFormat = n.Value);

						string defaultMSIDownloadUrlFormat = defaultMSIDownloadUrlSetting;
						SetOptional(rnavs, "downloads/@msi", n => defaultMSIDownloadUrlFormat = n.Value);

						Dictionary<ProductInfoReleaseType, string> messagesByType = new Dictionary<ProductInfoReleaseType, string> {
							{ ProductInfoReleaseType.Stable, defaultStableMessageSetting },
							{ ProductInfoReleaseType.Latest, defaultLatestMessageSetting },
							{ ProductInfoReleaseType.Critical, defaultCriticalMessageSetting },
							{ ProductInfoReleaseType.Upgrade, defaultUpgradeMessageSetting },
							{ ProductInfoReleaseType.Beta, defaultBetaMessageSetting }
						};

						// The doubled braces survive this first Format as {0}, so with culture
						// "en" this yields messages[@culture='en']/text[@type='{0}'], which the
						// loop fills with each lower-cased enum name such as "critical".
						string messageSearchPathFormat = string.Format("messages[@culture='{0}']/text[@type='{{0}}']", culture);

						new List<ProductInfoReleaseType>((ProductInfoReleaseType[])Enum.GetValues(typeof(ProductInfoReleaseType))).ForEach(delegate(ProductInfoReleaseType type) {
							string searchPath = string.Format(messageSearchPathFormat, type.ToString().ToLower());
							SetOptional(rnavs, searchPath, delegate(XPathNavigator n) {
								// InnerXml keeps markup such as <link> inside the text instead of
								// flattening it to plain text.
								messagesByType[type] = n.InnerXml;
							});
						});

						// This pass uses the full culture name and runs after the two-letter pass,
						// so its texts win where both exist.
						if (!string.IsNullOrEmpty(searchCulture)) {
							messageSearchPathFormat = string.Format("messages[@culture='{0}']/text[@type='{{0}}']", searchCulture);
							new List<ProductInfoReleaseType>((ProductInfoReleaseType[])Enum.GetValues(typeof(ProductInfoReleaseType))).ForEach(delegate(ProductInfoReleaseType type) {
								string searchPath = string.Format(messageSearchPathFormat, type.ToString().ToLower());
								SetOptional(rnavs, searchPath, delegate(XPathNavigator n) {
									messagesByType[type] = n.InnerXml;
								});
							});
						}

						// Read after both override passes so ProductInfo receives the most
						// specific critical text.
						criticalMessageFormat = messagesByType[ProductInfoReleaseType.Critical];

						// One-based counter used only to label log entries; it advances only after
						// a release passes all four required attributes.
						int releaseIndex = 1;
						foreach (XPathNavigator rnav in rnavs.Select("release")) {

							string releaseContext = string.Format("Release #{0}", releaseIndex);

							// Each required attribute gates the next, and a release failing any of
							// them is logged and left out of releases; an unknown type name makes
							// TryParse fail, and the thrown ArgumentException turns that into a
							// SetRequired failure.
							ProductInfoReleaseType type = ProductInfoReleaseType.Stable;

							if (SetRequired(releaseContext, rnav, "@type", delegate(XPathNavigator n) { if (!Enum.TryParse<ProductInfoReleaseType>(n.Value, true, out type)) throw new ArgumentException(); })) {
								Version internalVersion = null;
								if (SetRequired(releaseContext, rnav, "@internal_version", n => internalVersion = new Version(n.Value))) {
									string displayVersion = null;
									if (SetRequired(releaseContext, rnav, "@display_version", n => displayVersion = n.Value)) {
										DateTime releaseDate = DateTime.MinValue;
										// The date must match "MMMM d, yyyy" in the invariant
										// culture, meaning an English month name, an unpadded day
										// and a four-digit year; any other form throws and drops
										// the release.
										if (SetRequired(releaseContext, rnav, "@release_date_time", n => releaseDate = DateTime.ParseExact(n.Value, "MMMM d, yyyy", CultureInfo.InvariantCulture))) {

											// Without @release_notes, the release points at the
											// product's version history page.
											Uri releaseNotesPage = versionHistoryPage;
											SetOptional(releaseContext, rnav, "@release_notes", n => releaseNotesPage = new Uri(n.Value));

											ColdFusionFixLevel coldFusionFixLevel = ColdFusionFixLevel.None;
											SetOptional(releaseContext, rnav, "@coldfusion_fix_level", n => coldFusionFixLevel = (ColdFusionFixLevel)Enum.Parse(typeof(ColdFusionFixLevel), n.Value, true));

											// The message starts from messagesByType and may be
											// replaced below by a text element on the release
											// itself, using the same two-letter-then-full culture
											// order.
											string messageFormat = messagesByType[type];
											ProductInfoRelease release = new ProductInfoRelease(type, internalVersion, displayVersion, releaseDate, releaseNotesPage, coldFusionFixLevel, messageFormat, defaultExeDownloadUrlFormat, defaultMSIDownloadUrlFormat);
											releases.Add(release);

											// These optional values are applied after the release
											// is added to the list; the list holds this same
											// object, so the changes are visible through it.
											SetOptional(releaseContext, rnav, "@consider_stable_date", n => release.ConsiderStableAt(DateTime.ParseExact(n.Value, "MMMM d, yyyy", CultureInfo.InvariantCulture)));
											SetOptional(releaseContext, rnav, "downloads/@exe", n => release.ExeDownloadUrlFormat = n.Value);
											SetOptional(releaseContext, rnav, "downloads/@msi", n => release.MSIDownloadUrlFormat = n.Value);
											SetOptional(releaseContext, rnav, string.Format("text[@culture='{0}']", culture), n => release.MessageFormat = n.InnerXml);
											if (!string.IsNullOrEmpty(searchCulture)) SetOptional(releaseContext, rnav, string.Format("text[@culture='{0}']", searchCulture), n => release.MessageFormat = n.InnerXml);
											// Only an absolute URI is taken; anything else leaves
											// UpgradeProtectionInfoPage unchanged and is not
											// logged.
											SetOptional(releaseContext, rnav, "@upgrade_protection_info", n => { Uri protectionInfoPage; if (Uri.TryCreate(n.Value, UriKind.Absolute, out protectionInfoPage)) release.UpgradeProtectionInfoPage = protectionInfoPage; });

											int criticalReleaseIndex = 1;
											foreach (XPathNavigator crnav in rnav.Select("criticalreleases/criticalrelease")) {

												string criticalReleaseContext = string.Format("{0}/critical #{1}", releaseContext, criticalReleaseIndex);

												string reason = null;
												// A critical entry needs both @reason and
												// @fixed_version, otherwise it is logged and skipped
												// while the release itself is still kept.
												if (SetRequired(criticalReleaseContext, crnav, "@reason", n => reason = n.Value)) {
													Version fixedVersion = null;
													if (SetRequired(criticalReleaseContext, crnav, "@fixed_version", n => fixedVersion = new Version(n.Value))) {

														ProductInfoCriticalRelease criticalRelease = new ProductInfoCriticalRelease(reason, fixedVersion);

														Version firstBrokenVersion = null;
														// An unparsable @first_broken_version is ignored
														// without a log entry, because TryParse does not
														// throw.
														SetOptional(criticalReleaseContext, crnav, "@first_broken_version", n => { if (Version.TryParse(n.Value, out firstBrokenVersion)) criticalRelease.FirstBrokenVersion = firstBrokenVersion; });

														release.AddCriticalRelease(criticalRelease);

													}
												}

											}

											releaseIndex++;
										}
									}
								}
							}

						}

						productInfo = new ProductInfo(productName, buildName, productHomePage, versionHistoryPage, criticalMessageFormat, releases);

					}
				}
			}

			return productInfo;
		}

		private static void SetOptional(XPathNavigator nav, string search, Action<XPathNavigator> set) {
			SetOptional(null, nav, search, set);
		}
		private static void SetOptional(string context, XPathNavigator nav, string search, Action<XPathNavigator> set) {
			foreach (XPathNavigator n in nav.Select(search)) {
				if (!string.IsNullOrWhiteSpace(n.Value)) { try { set(n); } catch (Exception ex) { EventLog.AlternateLog("ProductInfoReader", string.Format("OPTIONAL: failed to set '{0}{1}': {2}", string.IsNullOrEmpty(context) ? "" : context + "/", search, ex.ToString())); } }
				break;
			}
		}
		private static bool SetRequired(XPathNavigator nav, string search, Action<XPathNavigator> set) {
			return SetRequired(null, nav, search, set);
		}
		/// <summary>
		/// Unlike SetOptional, this scans all matches and uses the first with a non-blank value; no
		/// usable match, or a setter that throws, is logged and reported as false so the caller
		/// skips the element being built.
		/// </summary>
		private static bool SetRequired(string context, XPathNavigator nav, string search, Action<XPathNavigator> set) {
			try {
				foreach (XPathNavigator n in nav.Select(search)) {
					if (!string.IsNullOrWhiteSpace(n.Value)) { set(n); return true; }
				}
				throw new ApplicationException("Not found");
			} catch (Exception ex) { EventLog.AlternateLog("ProductInfoReader", string.Format("REQUIRED: failed to set '{0}{1}': {2}", string.IsNullOrEmpty(context) ? "" : context + "/", search, ex.ToString())); }
			return false;
		}

	}

	/// <summary>
	/// One release entry from the feed; the download templates, message and upgrade-protection page
	/// stay writable so Read can apply per-release overrides after construction.
	/// </summary>
	[Serializable]
	public class ProductInfoRelease {

		private ProductInfoReleaseType type;
		private Version internalVersion;
		private string displayVersion;
		private DateTime releaseDate;
		private Uri releaseNotesPage;
		private string exeDownloadUrlFormat;
		private string msiDownloadUrlFormat;
		private ColdFusionFixLevel coldFusionFixLevel;
		private string messageFormat;
		private Maybe<Uri> upgradeProtectionInfoPage;

		private List<ProductInfoCriticalRelease> criticalReleases;

		private Maybe<DateTime> considerStableDate;

		public ProductInfoReleaseType Type { get { return type; } }
		public Version InternalVersion { get { return internalVersion; } }
		public string DisplayVersion { get { return displayVersion; } }
		public DateTime ReleaseDate { get { return releaseDate; } }
		public Uri ReleaseNotesPage { get { return releaseNotesPage; } }
		public string ExeDownloadUrlFormat { get { return exeDownloadUrlFormat; } set { exeDownloadUrlFormat = value; } }
		public string MSIDownloadUrlFormat { get { return msiDownloadUrlFormat; } set { msiDownloadUrlFormat = value; } }
		public string MessageFormat { get { return messageFormat; } set { messageFormat = value; } }
		public Maybe<Uri> UpgradeProtectionInfoPage { get { return upgradeProtectionInfoPage; } set { upgradeProtectionInfoPage = value; } }

		public Uri GetExeDownloadUrl() {
			return GetUrl(exeDownloadUrlFormat);
		}
		public Uri GetMSIDownloadUrl() {
			return GetUrl(msiDownloadUrlFormat);
		}

		/// <summary>
		/// Any critical entry covering the current version switches to the product-wide critical
		/// text passed in; with display version "5.2", "Version [[display_version]]" becomes
		/// "Version 5.2". The product name comes from the running Software instance, not from the
		/// feed.
		/// </summary>
		public string GetMessage(Version current, string criticalMessageFormat) {
			string format = MessageFormat;
			if (IsCriticalUpdate(current)) format = criticalMessageFormat;
			return format.Replace("[[display_version]]", DisplayVersion).Replace("[[product_name]]", Software.Software.Instance.ProductName);
		}

		public void ConsiderStableAt(DateTime considerStableDate) {

			this.considerStableDate = considerStableDate;

		}

		/// <summary>
		/// True once DateTimeEx.Now is past the date given to ConsiderStableAt.
		/// </summary>
		public bool IsConsideredStable() {

			return this.considerStableDate.Select(d => DateTimeEx.Now > d).OrDefault();

		}

		/// <summary>
		/// Substitutes the display version, so with "5.2" a template ending
		/// setup_[[display_version]].exe yields setup_5.2.exe, then passes the Uri to
		/// WebAddress.FixForColdFusion with this release's fix level; a template that is not an
		/// absolute URI makes the Uri constructor throw.
		/// </summary>
		public Uri GetUrl(string urlFormat) {
			return WebAddress.FixForColdFusion(coldFusionFixLevel, new Uri(urlFormat.Replace("[[display_version]]", DisplayVersion)));
		}

		public void AddCriticalRelease(ProductInfoCriticalRelease criticalRelease) {
			criticalReleases.Add(criticalRelease);
		}

		/// <summary>
		/// True if any attached critical entry reports that the given version needs its fix; with
		/// no entries attached, false.
		/// </summary>
		public bool IsCriticalUpdate(Version current) {
			return criticalReleases.Exists(cr => cr.IsCriticalUpdate(current));
		}

		/// <summary>
		/// Uses Version ordering: 5.1 against an internal 5.2 is an update, and an equal version is
		/// not; 5.2 counts as lower than 5.2.0 because missing components compare as -1.
		/// </summary>
		public bool IsUpdate(Version current) {
			return current < InternalVersion;
		}

		public ProductInfoRelease(ProductInfoReleaseType type,
			Version internalVersion,
			string displayVersion,
			DateTime releaseDate,
			Uri releaseNotesPage,
			ColdFusionFixLevel coldFusionFixLevel,
			string defaultMessageFormat,
			string defaultExeDownloadString,
			string defaultMsiDownloadString) {

			this.type = type;
			this.internalVersion = internalVersion;
			this.displayVersion = displayVersion;
			this.releaseDate = releaseDate;
			this.releaseNotesPage = releaseNotesPage;
			this.coldFusionFixLevel = coldFusionFixLevel;
			this.messageFormat = defaultMessageFormat;
			this.exeDownloadUrlFormat = defaultExeDownloadString;
			this.msiDownloadUrlFormat = defaultMsiDownloadString;

			// Created empty here so AddCriticalRelease and IsCriticalUpdate work on releases with
			// no critical entries.
			this.criticalReleases = new List<ProductInfoCriticalRelease>();

		}

	}
}
