using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using WelmeVio.Functional;
using WelmeVio.SoftwareInfo;
using Microsoft.Win32;
using WelmeVio.Software;

namespace WelmeVio.Custom
{
    /// <summary>
    /// Builds a custom build.  Singleton pattern.
    /// </summary>
    public abstract class CustomBuild : ICustomBuild
    {
        #region Overridable Properties

        /// <summary>
        /// Name given to this build if installed as a normal build, not as a
        /// custom build.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// URI shown on the splash screen.
        /// </summary>
        public abstract string SplashURI { get; }

        /// <summary>
        /// URL for main-logo-click-url.
        /// Default to Workstation Integration (RPM) value.
        /// </summary>
        public virtual string SiteUrl
        {
            // Default brand site; brands that keep this value share it.
            get { return "https://www.prinerex.example/"; }
        }

        /// <summary>
        /// Product Instruction URL.
        /// </summary>
        public virtual string ProductUrl
        {
            get 
            { 
                return "https://www.prinerex.example/PrineRex/tour_Exchange.html";
            }
        }

        /// <summary>
        /// NDR URL.
        /// </summary>
        public virtual string NdrUrl { get; }

        /// <summary>
        /// Support URL - displayed in all web requests made via product.
        /// </summary>
        public virtual string SupportUrl 
        {
            get
            {
                return "https://www.prinerex.example/support/";
            }
        }

        /// <summary>
        /// Name to be show in user interface
        /// </summary>
        public virtual string Name_UI
        {
            get 
            {
                return Name;
            }
        }

        /// <summary>
        /// Whether or not the new feature - 'Chat with support' can be enabled in this build or not.
        /// Appropriate support team should to be available to allow 'Chat with Support'.
        /// </summary>
        public virtual bool CanChatWithSupport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Email address for Support Request window to pre-populate and use as the send-to address.
        /// </summary>
        public abstract string SupportEmailAddress { get; }

        /// <summary>
        /// Name to appear in 'From' section of a support request email.
        /// </summary>
        public abstract string SupportEmailDescription { get; }

        /// <summary>
        /// Company name linked to the support provider when viewing a support request.
        /// </summary>
        public abstract string SupportCompany { get; }

        /// <summary>
        /// Company name to be shown in registration window
        /// </summary>
        public virtual string SupportCompany_UI
        {
            get
            {
                return SupportCompany;
            }
        }

        /// <summary>
        /// True if use parameterised purchase url
        /// </summary>
        public virtual bool UseParameterisedPurchaseURL
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// ParaterisedPurchaseURL.  Only valid if UseParameterisedPurchaseURL is true.
        /// Tokens [[BUILD]] [[LICENSING]] [[IPM]] will contain to replace by the caller.
        /// </summary>
        public virtual string ParameterisedPurchaseURL
        {
            get 
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the parameterised purchase URL.
        /// </summary>
        /// <param name="licensing">Type of the licensing.</param>
        /// <param name="ipm">Whether enable IP Manager.</param>
        /// <returns>The parameterised purchase URL.</returns>
        public string GetParameterisedPurchaseURL(
            string licensing, string ipm)
        {
            // Swaps each token for plain text with no URL escaping. Example: with
            // ParameterisedPurchaseURL "...?build=[[BUILD]]&licensing=[[LICENSING]]&ipm=[[IPM]]",
            // Name "Reseller" and arguments "Sub" and "1", the result ends
            // "?build=Reseller&licensing=Sub&ipm=1". If the template is empty, the result is empty
            // too.
            return ParameterisedPurchaseURL
                .Replace("[[BUILD]]", Name)
                .Replace("[[LICENSING]]", licensing)
                .Replace("[[IPM]]", ipm);
        }
        /// <summary>
        /// URL to the web purchase page. Workstation Integration (RPM) value.
        /// </summary>
        public abstract string PurchaseLinkDuringTrial { get; }

        /// <summary>
        /// URL to the web purchase page, when the trial is expired. 
        /// </summary>
        public virtual string PurchaseLinkTrialExpired 
        {
            get 
            {
                // Falls back to the trial link so that a brand only has to override
                // PurchaseLinkDuringTrial.
                return PurchaseLinkDuringTrial;
            }
        }

        /// <summary>
        /// URL to the web purchase page, after switching build. 
        /// </summary>
        public virtual string PurchaseLinkAdditional
        {
            get 
            {
                return PurchaseLinkDuringTrial;
            }
        }

        /// <summary>
        /// URL to the web purchase page, when IP Manager is enabled or trial. 
        /// </summary>
        public virtual string PurchaseLinkDuringTrial_IPM
        {
            get 
            {
                return PurchaseLinkDuringTrial;
            }
        }

        /// <summary>
        /// URL to the web purchase page, when IP Manager is enabled and the trial is expired. 
        /// </summary>
        public virtual string PurchaseLinkTrialExpired_IPM 
        {
            get 
            {
                // The IPM links fall back to their non-IPM counterparts, which in turn fall back
                // to PurchaseLinkDuringTrial.
                return PurchaseLinkTrialExpired;
            }
        }

        /// <summary>
        /// URL to the web purchase page, when IP Manager is enabled and after switching build.  
        /// </summary>
        public virtual string PurchaseLinkAdditional_IPM 
        {
            get
            {
                return PurchaseLinkAdditional;
            }
        }

        /// <summary>
        /// WelmeVio splash image.
        /// </summary>
        public virtual Maybe<Image> SubSplashImage
        {
            get
            {
                // Wraps whatever LoadCustomizedImages found at construction, which may be null.
                return new Maybe<Image>(subSplashImage);
            }
        }

        /// <summary>
        /// RPM main-logo-image replacement.
        /// </summary>
        public virtual Maybe<Image> MainLogo
        {
            get
            {
                return new Maybe<Image>(mainLogo);
            }
        }

        /// <summary>
        /// Restore Console welcome screen image
        /// </summary>
        public virtual Maybe<Image> RestoreConsoleSlpashImage
        {
            get
            {
                // No welcome image unless a brand overrides this.
                return Maybe<Image>.Nothing;
            }
        }

        /// <summary>
        /// A flag with a limited set of defined values, defining how addon features are handled. 
        /// If the flag is FeatureAvailability.Hidden, the features are not displayed at all in the user interface.
        /// If the flag is FeatureAvailability.Unlicensed, the features are displayed in the user interface and 
        ///                    subscription activation is not allowed regardless of a user input request, 
        ///                    displaying a message the features are not licensed and prompting the user for a new license.
        /// If the flag is FeatureAvailability.Enabled, the features are displayed in the user interface as normal.
        /// </summary>
        public virtual FeatureAvailability UnlicensedAddOnFeaturesHandling 
        {
            get 
            {
                return FeatureAvailability.Enabled;
            }
        }

        /// <summary>
        /// A flag with a limited set of defined values, defining how non desktop features are handled.
        /// If the flag is FeatureAvailability.Hidden, the features are not displayed at all in the user interface.
        /// If the flag is FeatureAvailability.Disabled, the features are displayed in the user interface in a disabled state.
        /// If the flag is FeatureAvailability.Enabled, the features are displayed in the user interface as normal.
        /// </summary>
        public virtual FeatureAvailability NonDesktopFeaturesHandling
        {
            get 
            {
                return FeatureAvailability.Enabled;
            }
        }

        /// <summary>
        /// Marketing events update URI or an empty string if the build does not deliver marketing events.
        /// </summary>
        public virtual string MarketingEventsUpdateURI
        {
            get 
            {
                return string.Empty; 
            }
        }

        /// <summary>
        /// Release nodes URI or an empty string if the build has release notes.
        /// </summary>
        public virtual string ReleaseNotesURI
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether release notes is available or not.
        /// </summary>
        public virtual bool ShowReleaseNotes
        {
            get
            {
                // Derived from ReleaseNotesURI, so a brand turns release notes on just by
                // overriding the URI.
                return !string.IsNullOrWhiteSpace(ReleaseNotesURI);
            }
        }

        /// <summary>
        /// Privacy policy uri
        /// </summary>
        public virtual string PrivacyPolicyLink 
        {
            get 
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether IPM marketing events (add cloud/monitor etc) are enabled in this build or not.
        /// </summary>
        public virtual bool BAMMMarketingEventsEnabled 
        {
            get 
            {
                // Follows MarketingEventsEnabled unless a brand overrides it separately.
                return MarketingEventsEnabled;
            }
        }

        /// <summary>
        /// Get/Set whether this build supports IP Manager Marketing Events in the General product.
        /// </summary>
        public abstract bool MarketingEventsEnabled { get; }

        /// <summary>
        /// Whether switching the software is enabled in this build or not.
        /// </summary>
        public abstract bool SoftwareSwitchingEnabled { get; }

        /// <summary>
        /// Whether this build uses the legacy welcome page.
        /// </summary>
        public abstract bool UseLegacyWelcome { get; }

        /// <summary>
        /// IP Manager portal open link to customers' subscription page.
        /// </summary>
        public virtual string BAMMBuySubscriptionLink
        {
            get 
            {
                // Link chain: BuySubscription falls back to PurchaseLinkDuringTrial. The InTrial,
                // Renew and BuySiteLicense links fall back to BuySubscription, and
                // RenewSiteLicense falls back to RenewSubscription. Blanking BuySubscription
                // therefore blanks every link that does not override it.
                return PurchaseLinkDuringTrial;
            }
        }

        /// <summary>
        /// IP Manager portal open link to customers' subscription page when is on trial.
        /// </summary>
        public virtual string BAMMBuySubscriptionInTrialLink
        {
            get
            {
                return BAMMBuySubscriptionLink;
            }
        }

        /// <summary>
        /// IP Manager AccountManager open link to subscription renew page.
        /// </summary>
        public virtual string BAMMRenewSubscriptionLink
        {
            get 
            {
                return BAMMBuySubscriptionLink;
            }
        }

        /// <summary>
        /// IP Manager AccountManager open link to new site license page.
        /// </summary>
        public virtual string BAMMBuySiteLicenseLink
        {
            get
            {
                return BAMMBuySubscriptionLink;
            }
        }

        /// <summary>
        /// IP Manager AccountManager open link to site license renew page.
        /// </summary>
        public virtual string BAMMRenewSiteLicenseLink
        {
            get 
            {
                return BAMMRenewSubscriptionLink;
            }
        }

        #region Preferred in Edition

        /// <summary>
        /// Indicate whether remote setup functionality is switched on in desktop edition.
        /// When this value is true it enables the view of remote setup and its functionality;
        /// when we switch this value to false, remote setup and associated functionality will be lost, though 
        /// it does not impact on remote setup when the license becomes IPAM; in oter words,
        /// when the value is false, the remote setup will slowly be removed when the days periods in trial end. 
        /// </summary>
        public virtual bool IsRemoteEnabledInDesktopEdition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicate whether cloud functionality is switched on in desktop trial.
        /// </summary>
        public virtual bool IsCloudEnabledInDesktopTrial
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicate whether rsync functionality is switched on in desktop trial.
        /// </summary>
        public virtual bool IsRsyncEnabledInDesktopTrial
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicaet whether WebDAV is switched on in desktop edition.
        /// </summary>
        public virtual bool IsWebDAVEnabledInDesktopEdition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicate whether file archiving is switched on in desktor edition.
        /// </summary>
        public virtual bool IsFileArchivingEnabledInDesktopEdition
        {
            get
            {
                return true;
            }
        }
        #endregion Preferred in Edition


        /// <summary>
        /// Get whether MSP is enabled in this build or not.
        /// </summary>
        public virtual bool MSPEnabled
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Get/Set whether MBC is enabled in this build or not.
        /// </summary>
        public virtual bool MBCEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// MOP links given endpoint types should we enable MOP
        /// </summary>
        public virtual bool MOPEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// MOP link build name
        /// </summary>
        public virtual string MOPBuildName
        {
            get 
            {
                // The value depends on the running software, so it is read on every access rather
                // than fixed per brand.
                return (Software.Software.Instance.IsKamino) ? "BA.NG" : "BA.Classic";
            }
        }

        /// <summary>
        /// MOP URL region. Brands that do not override this get EU.
        /// </summary>
        public virtual MopUrlType MOPUrlType
        {
            get 
            {
                return MopUrlType.EU;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current edition only for the end user.
        /// Note it will suppress all existing Trust-Key features including:
        ///   - System Loss Protection[SLO]
        ///   - Backup Policy Configuration [BPC]
        ///   - BAMM Concierge
        ///   - BAMM Liability Protection [BLP]
        ///   - BAMM Client Communication [BCC]
        ///   - Comprehensive Email Backup/Export
        ///   - LiveChat
        /// Also decide whether:
        ///   - Show marketing emails
        ///   - Use Legacy Welcome Page
        ///   - Show Trust-Key Checking Forms
        ///   - Limit file backups to non-tiny sets.
        /// </summary>
        /// <value><c>true</c> if this instance is end user build; otherwise, <c>false</c>.</value>
        public virtual bool IsEndUserBuild 
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether apply working from home edition could ever appear.
        /// </summary>
        /// <value>
        ///   <c>true</c> if apply working from home edition; otherwise, <c>false</c>.
        /// </value>
        public virtual bool ApplyWorkingFromHomeEdition
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set to true to hide CMC options on the pre-installation notification.
        /// </summary>
        public virtual bool HideCMCOptions
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the file name used to show the contents of Additional Cloud Destinations window.
        /// </summary>        
        /// <value>The additional cloud destinations file.</value>
        public virtual string AdditionalCloudDestinationsFile
        {
            get 
            {
                // Defaults to the build Name, so a brand that does not override this gets a file
                // name that matches its registry name.
                return Name;
            }
        }

        /// <summary>
        /// Whether show the check box to allow switch "Experience" in Splash.
        /// </summary>
        public virtual bool ExperienceSwitchingEnabled
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the software switch information link.
        /// </summary>
        public virtual string SoftwareSwitchInfoLink
        {
            get
            {
                return "https://www.prinerex.example/support/en/getting-started/about-prinerex-desktop.htm";
            }
        }
        #endregion

        #region Overridable Per-Build Detail Properties
        /// <summary>
        /// Culture used by this build, or an empty string for the default culture.
        /// </summary>
        protected abstract string CustomCulture { get; }

        /// <summary>
        /// License owners that select this build.
        /// </summary>
        protected abstract string[] Owners { get; }

        /// <summary>
        /// Reads the culture of the default build, not the culture of this instance.
        /// </summary>
        public string Culture
        {
            get { return defaultBuild.CustomCulture; }
        }

        public bool HaveCulture
        {
            get { return !string.IsNullOrEmpty(Culture); }
        }
        #endregion

        #region Other Properties
        public string DiagnosticsDesc
        {
            get
            {
                // Example: with Reseller active and PrineRex as the default, this gives "Reseller
                // (originally PrineRex)".
                if (defaultBuild == null || Name == defaultBuild.Name)
                    return Name;
                else
                    return string.Format("{0} (originally {1})", Name, defaultBuild.Name);
            }
        }
        #endregion

        #region Override-able Methods
        /// <summary>
        /// Every build instance loads the shared images, and the static constructor creates one
        /// instance of every subclass.
        /// </summary>
        protected CustomBuild()
        {
            LoadCustomizedImages();
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Keyed by lower-cased Name, so registry lookups ignore case.
        /// </summary>
        private static Dictionary<string, CustomBuild> builds;
        private static ISoftwareInfoProvider softwareInfoProvider;
        private static CustomBuild defaultBuild;

        // Product specific override for local application splash
        protected Image subSplashImage;

        // Support logo replacement
        protected Image mainLogo;
        #endregion

        #region Singleton Methods and Instantiation
        /// <summary>
        /// The default build is created first and separately from the dictionary. A static
        /// constructor that throws makes every later use of CustomBuild fail.
        /// </summary>
        static CustomBuild()
        {
            defaultBuild = new PrineRexCustomBuild();
            builds = new Dictionary<string, CustomBuild>();

            Type baseType = typeof(CustomBuild);
            // Every subclass in this assembly is registered, and each must have a public
            // parameterless constructor or the static constructor throws. Abstract subclasses
            // would also fail at Invoke.
            Type[] types;
            try { types = baseType.Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; } // types naming an assembly this machine lacks come back null
            foreach (Type t in types)
            {
                if (t != null && t.IsSubclassOf(baseType))
                {
                    CustomBuild build = (CustomBuild)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                    string index = build.Name.ToLower();
                    // When two builds share a Name ignoring case, the first one found wins.
                    // Reflection does not guarantee the order of GetTypes.
                    if (!builds.ContainsKey(index))
                    {
                        builds.Add(index, build);
                    }
                }
            }
        }


        /// <summary>
        /// Must be set before Instance, switching or InitializeTamperResistance can touch the
        /// registry. While it is null, Instance returns the default build.
        /// </summary>
        public static ISoftwareInfoProvider SoftwareInfoProvider
        {
            set { softwareInfoProvider = value; }
        }

        /// <summary>
        /// The registry is re-read on every access, so callers holding an earlier result can
        /// disagree with a later call after a switch.
        /// </summary>
        public static CustomBuild Instance
        {
            get
            {
                string build = GetBuildFromRegistry();
                if (!string.IsNullOrEmpty(build)
                    && builds.ContainsKey(build.ToLower()))
                {
                    return builds[build.ToLower()];
                }

                // Missing, rejected or unknown registry names all resolve to the default build.
                return defaultBuild;
            }
        }

        /// <summary>
        /// Returns the stored build name only when CustomBuildId matches the tamper-resistant value
        /// of that name, or the value for the empty string, which marks the default state. It
        /// returns null when the key is missing or the check fails.
        /// </summary>
        private static string GetBuildFromRegistry()
        {
            string customBuild = null;
            if (softwareInfoProvider != null)
            {
                try
                {
                    string customBuildId;
                    using (RegistryKey customBuildKey = Registry.LocalMachine.OpenSubKey(softwareInfoProvider.RegKeyPath))
                    {
                        if (customBuildKey == null)
                            return null;

                        customBuild = customBuildKey.GetValue("CustomBuild") as string;
                        customBuildId = customBuildKey.GetValue("CustomBuildId") as string;
                    }

                    // The default marker accepts any stored name. This is what lets
                    // SwitchBuildDuringTrial write only the name and still take effect while the
                    // marker remains.
                    bool isDefault = (customBuildId == softwareInfoProvider.GetTamperResistantValue(String.Empty));
                    bool isValid = (customBuildId == softwareInfoProvider.GetTamperResistantValue(customBuild));
                    if (!isDefault && !isValid)
                        return null;
                }
                catch
                {
                }
            }

            return customBuild;
        }

        /// <summary>
        /// Writes the default marker only when CustomBuildId is absent, so an existing forced id is
        /// never overwritten. It needs a writable HKLM key; a failure, including a null provider,
        /// is ignored.
        /// </summary>
        public static void InitializeTamperResistance()
        {
            try
            {
                using (RegistryKey customBuildKey = Registry.LocalMachine.OpenSubKey(
                    softwareInfoProvider.RegKeyPath, true))
                {
                    if (customBuildKey == null)
                        return;

                    object value = customBuildKey.GetValue("CustomBuildId");
                    if (value == null)
                    {
                        string customBuild = softwareInfoProvider.GetTamperResistantValue(String.Empty);
                        customBuildKey.SetValue("CustomBuildId", customBuild);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// With forced, the id is rewritten to match the new name. Without it, only the name
        /// changes, and that name is accepted only if the existing id is the default marker. It
        /// returns false on a missing key, a null provider or any exception.
        /// </summary>
        private static bool SetBuildToRegistry(string build, bool forced)
        {
            if (softwareInfoProvider != null)
            {
                try
                {
                    using (RegistryKey customBuildKey = Registry.LocalMachine.OpenSubKey(
                        softwareInfoProvider.RegKeyPath, true))
                    {
                        if (customBuildKey == null)
                            return false;

                        // The name is written before the id. If the id write fails, the name is
                        // already changed but the method returns false.
                        customBuildKey.SetValue("CustomBuild", build);
                        if (forced)
                        {
                            string customBuildTestCode = softwareInfoProvider.GetTamperResistantValue(build);
                            customBuildKey.SetValue("CustomBuildId", customBuildTestCode);
                        }
                    }
                    return true;
                }
                catch
                { }
            }

            return false;
        }

        /// <summary>
        /// Switchs build email license owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>true if succeeded.</returns>
        public static bool SwitchBuildByLicenseOwner(string owner)
        {
            // The first matching build in dictionary order wins. Owners should therefore stay
            // unique across brands.
            foreach (CustomBuild build in builds.Values)
            {
                if (build.MatchesOwner(owner))
                {
                    // Compares Names, not instances. It writes nothing when the owner's brand is
                    // already active and still returns true.
                    if (build.Name != Instance.Name) // not equal => switch needed
                    {
                        // looks like the customer changed his license while A) installing, B) upgrading or C) registering build from the software
                        // supress actions on level of the software (e.g., the software is already rendered or installed)
                        if (!SetBuildToRegistry(build.Name, true)) 
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            // Reached when no brand lists this owner; the registry is left unchanged.
            return false;
        }

        /// <summary>
        /// Non-forced write: the result is ignored, and the switch only holds while CustomBuildId
        /// is still the default marker.
        /// </summary>
        public static void SwitchBuildDuringTrial(string build)
        {
            SetBuildToRegistry(build, false);
        }

        /// <summary>
        /// Determines whether [matches email license owner] [the specified owner].
        /// </summary>
        /// <param name="owner">The email license owner.</param>
        /// <returns>
        ///   <c>true</c> if [matches email license owner] [the specified owner]; otherwise, <c>false</c>.
        /// </returns>
        private bool MatchesOwner(string owner)
        {
            // A null Owners array, or a null or blank owner, never matches.
            if (Owners == null || String.IsNullOrWhiteSpace(owner)) 
            {
                return false;
            }

            // Compared lower-cased on both sides, so "prinerex" matches "PRINEREX". Blank entries in
            // Owners are skipped.
            string ownerUpper = owner.ToLower();
            foreach (string name in Owners) 
            {
                if (!String.IsNullOrWhiteSpace(name))
                {
                    if (ownerUpper == name.ToLower())
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Other Private Members

        /// <summary>
        /// The paths are relative to the current working directory, not the assembly. Each image
        /// replaces the field only when the file loaded, so missing files leave the field as it
        /// was.
        /// </summary>
        protected void LoadCustomizedImages()
        {
            //MainLogo image.
            Image mainLogoTemp = LoadImage(@".\imgs\MainLogo.png");
            if (mainLogoTemp != null)
            {
                mainLogo = mainLogoTemp;
            }

            //Splash Image
            Image subSplashImageTemp = LoadImage(@".\imgs\SplashLogo.png");
            if (subSplashImageTemp != null)
            {
                subSplashImage = subSplashImageTemp;
            }
        }

        protected Image LoadImage(string file)
        {
            Image image = null;
            // A missing or unreadable file gives null instead of an exception. Image.FromFile
            // keeps the file locked while the image is alive.
            if (File.Exists(file))
            {
                try
                {
                    image = Image.FromFile(file);
                }
                catch { }
            }

            return image == null ? null : image;
        }

        #endregion
    }
}
