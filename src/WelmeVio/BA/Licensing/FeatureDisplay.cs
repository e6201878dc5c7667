/*
 * Maps a licensing capability and a display flag to a display mode, from which callers read
 * whether a feature is visible, enabled and whether it carries a warning text. Each query
 * recomputes the mode from live license, edition, MSP and custom-build state, so no result is
 * cached on the instance. Most static features build a new instance on every get. Rsync and WebDAV
 * use nested subclasses that override IsConfiguredInProduct, so a preference switch can hide them
 * entirely. Their ForBackup instance is built once and shared.
 */
using WelmeVio.Custom;
using WelmeVio.Globalization;
using WelmeVio.Preferences;

namespace WelmeVio.BA.Licensing
{
    /// <summary>
    /// Restore variants carry FreeOnClassic, which yields LicensedNoMessage whenever no edition
    /// restriction applies. Backup variants mostly carry ChargedWithMBCMonthly, which only matters
    /// once the capability is fully licensed.
    /// </summary>
    public class FeatureDisplay
    {
        #region Static features

        public static FeatureDisplay CloudBackup
        {
            get { return new FeatureDisplay(BACapabilities.Cloud, LicenseDisplayFlag.ChargedWithMBCMonthly); }
        }

        public static FeatureDisplay CloudRestore
        {
            get { return new FeatureDisplay(BACapabilities.Cloud, LicenseDisplayFlag.FreeOnClassic); }
        }

        public static FeatureDisplay ZipBackup
        {
            get { return new FeatureDisplay(BACapabilities.Zip); }
        }

        public static FeatureDisplay RsyncBackup
        {
            get { return RsyncFeature.ForBackup; }
        }

        public static FeatureDisplay WebDAVBackup
        {
            get { return WebDAVFeature.ForBackup; }
        }

        public static FeatureDisplay SQLAdvancedBackup
        {
            get { return new FeatureDisplay(BACapabilities.SQL, LicenseDisplayFlag.ChargedWithMBCMonthly); }
        }

        public static FeatureDisplay SQLAdvancedRestore
        {
            get { return new FeatureDisplay(BACapabilities.SQL, LicenseDisplayFlag.FreeOnClassic); }
        }

        public static FeatureDisplay ExchangeVSSBackup
        {
            get { return new FeatureDisplay(BACapabilities.ExchangeVSS, LicenseDisplayFlag.ChargedWithMBCMonthly); }
        }

        public static FeatureDisplay ExchangeVSSRestore
        {
            get { return new FeatureDisplay(BACapabilities.ExchangeVSS, LicenseDisplayFlag.FreeOnClassic); }
        }

        public static FeatureDisplay HyperVVSSBackup
        {
            get { return new FeatureDisplay(BACapabilities.HyperVVSS, LicenseDisplayFlag.ChargedWithMBCMonthly); }
        }

        public static FeatureDisplay HyperVVSSRestore
        {
            get { return new FeatureDisplay(BACapabilities.HyperVVSS, LicenseDisplayFlag.FreeOnClassic); }
        }

        public static FeatureDisplay HyperVGranular
        {
            get { return new FeatureDisplay(BACapabilities.HyperVRestoreConsole); }
        }

        public static FeatureDisplay OtherVSSBackup
        {
            get { return new FeatureDisplay(BACapabilities.OtherVSS); }
        }

        public static FeatureDisplay OtherVSSRestore
        {
            get { return new FeatureDisplay(BACapabilities.OtherVSS, LicenseDisplayFlag.FreeOnClassic); }
        }

        public static FeatureDisplay ZipToTapeBackup
        {
            get { return new FeatureDisplay(BACapabilities.ZipToTape, LicenseDisplayFlag.ChargedWithMBCMonthly); }
        }

        public static FeatureDisplay ZipToTapeRestore
        {
            get { return new FeatureDisplay(BACapabilities.ZipToTape, LicenseDisplayFlag.FreeOnClassic); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The capability passed to BALicenseManager.HasCapability by both IsLicensed and
        /// IsFullyLicensed.
        /// </summary>
        public BACapabilities FeatureCapability { get; private set; }
        public LicenseDisplayFlag Flags { get; private set; }

        #endregion

        #region Functions

        /// <summary>
        /// The base returns true, so only a subclass can make GetDisplayMode return
        /// NotPartOfProduct before any license check runs.
        /// </summary>
        public virtual bool IsConfiguredInProduct()
        {
            return true;
        }

        /// <summary>
        /// GetDisplayMode never calls this; it is reached only through a subclass's
        /// IsConfiguredInProduct.
        /// </summary>
        public virtual bool IsPartOfProduct()
        {
            return true;
        }

        /// <summary>
        /// LicenseDisplayMode is tested with bitwise masks here, so one mode can set the Hidden,
        /// Available and WarningMessage bits in any combination.
        /// </summary>
        public bool IsVisible()
        {
            return (GetDisplayMode() & LicenseDisplayMode.Hidden) == 0;
        }

        public bool IsEnabled()
        {
            return (GetDisplayMode() & LicenseDisplayMode.Available) !=  0;
        }

        public bool IsShowMessage()
        {
            return (GetDisplayMode() & LicenseDisplayMode.WarningMessage) != 0;
        }

        /// <summary>
        /// Returns the empty string when the mode has no WarningMessage bit. Otherwise it returns
        /// the localized text of the whole mode, not of the single bit.
        /// </summary>
        public string WarningMessage()
        {
            if (!IsShowMessage())
            {
                return "";
            }

            return LocalizedEnums.ToString(GetDisplayMode());
        }

        public bool IsLicensed()
        {
            return BALicenseManager.GetInstance().HasCapability(true, FeatureCapability);//full OR trial license
        }

        public bool IsFullyLicensed()
        {
            return BALicenseManager.GetInstance().HasCapability(false, FeatureCapability);//full license ONLY
        }

        #endregion

        #region Constructor

        public FeatureDisplay(BACapabilities capability, LicenseDisplayFlag flags = LicenseDisplayFlag.None)
        {
            FeatureCapability = capability;
            Flags = flags;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Checks run in a fixed order and the first match wins. An unconfigured feature is settled
        /// before any license lookup. With no license at all, the act-as-specific-edition check
        /// comes before FreeOnClassic, so a restore feature is still blocked in that edition. When
        /// licensed, FreeOnClassic comes before trial. For example, a trial-licensed CloudRestore
        /// gives LicensedNoMessage, while a trial-licensed CloudBackup gives
        /// RequiresAdditionalLicenseAfterTrial.
        /// </summary>
        private LicenseDisplayMode GetDisplayMode()
        {
            if (!IsConfiguredInProduct())
            {
                return LicenseDisplayMode.NotPartOfProduct;
            }

            var actingAsSpecificEdition = EditionManager.ActAsSpecificEdition;

            var mspInfo = MSPHelper.GetInfo();

            // True only for an MSP that also holds a full UsageBasedLicense capability. It is used
            // only to choose the monthly-charge message.
            var capSetNonMSP = mspInfo.IsMSP &&
                BALicenseManager.GetInstance().HasCapability(false, BACapabilities.UsageBasedLicense);
            var capSetFull = IsFullyLicensed();
            // Trial is counted only when there is no full license, so the two flags are never both
            // true.
            var capSetTrial = !capSetFull && IsLicensed();

            if (!capSetFull && !capSetTrial)
            {
                if (actingAsSpecificEdition)
                {
                    // The custom build decides whether an edition-blocked feature disappears
                    // (NotPartOfProduct) or is shown as unavailable in desktop.
                    return CustomBuild.Instance.NonDesktopFeaturesHandling == FeatureAvailability.Hidden
                        ? LicenseDisplayMode.NotPartOfProduct
                        : LicenseDisplayMode.NotAvailableInDesktop;
                }

                if (Flags == LicenseDisplayFlag.FreeOnClassic)
                {
                    return LicenseDisplayMode.LicensedNoMessage;
                }

                if (mspInfo.IsMSP)
                {
                    return LicenseDisplayMode.RequiresAdditionalSubscription;
                }

                return CustomBuild.Instance.UnlicensedAddOnFeaturesHandling == FeatureAvailability.Hidden
                    ? LicenseDisplayMode.NotPartOfProduct
                    : LicenseDisplayMode.RequiresAdditionalLicense;
            }

            if (Flags == LicenseDisplayFlag.FreeOnClassic)
            {
                return LicenseDisplayMode.LicensedNoMessage;
            }

            if (capSetTrial)
            {
                return LicenseDisplayMode.RequiresAdditionalLicenseAfterTrial;
            }

            // Reached only with a full license, since the trial case returned above.
            if (capSetNonMSP && Flags == LicenseDisplayFlag.ChargedWithMBCMonthly)
            {
                return LicenseDisplayMode.AdditionalMonthlyCharge;
            }

            return LicenseDisplayMode.LicensedNoMessage;
        }

        #endregion

        #region Subtypes

        /// <summary>
        /// Reports RSync, but GetDisplayMode treats it as not part of the product whenever the
        /// ShowRsyncDestination preference is off.
        /// </summary>
        public class RsyncFeature : FeatureDisplay
        {
            private const BACapabilities CAPABILITY = BACapabilities.RSync;

            #region Functions

            public override bool IsConfiguredInProduct()
            {
                return IsPartOfProduct() && BasicPreferences.GetInstance().ShowRsyncDestination;
            }

            public override bool IsPartOfProduct()
            {
                return true;
            }

            #endregion

            #region Constructor

            private RsyncFeature(LicenseDisplayFlag flags = LicenseDisplayFlag.None) : base(CAPABILITY, flags) {}

            #endregion

            #region Static Features

            /// <summary>
            /// A single instance built once; every RsyncBackup get returns it. Its display mode is
            /// still computed on each call.
            /// </summary>
            public new static readonly FeatureDisplay ForBackup = new RsyncFeature(LicenseDisplayFlag.ChargedWithMBCMonthly);

            #endregion
        }

        /// <summary>
        /// Shares the Cloud capability with CloudBackup, so both follow the same license state.
        /// Only WebDAV adds the product-config, edition and preference gates.
        /// </summary>
        public class WebDAVFeature : FeatureDisplay
        {
            private const BACapabilities CAPABILITY = BACapabilities.Cloud;

            #region Functions

            public override bool IsConfiguredInProduct()
            {
                return IsPartOfProduct() && BasicPreferences.GetInstance().ShowWebDAVDestination;
            }

            public override bool IsPartOfProduct()
            {
                // Both the product config and the edition must enable WebDAV.
                // IsConfiguredInProduct also requires ShowWebDAVDestination.
                return WelmeVio.Config.ProductConfig.IsWebDAVCloudBackupEnabled &&
                       EditionManager.IsWebDAVEnabled;
            }

            #endregion

            #region Constructor

            private WebDAVFeature(LicenseDisplayFlag flags = LicenseDisplayFlag.None) : base(CAPABILITY, flags) {}

            #endregion

            #region Static Features

            public new static readonly FeatureDisplay ForBackup = new WebDAVFeature(LicenseDisplayFlag.ChargedWithMBCMonthly);

            #endregion
        }

        #endregion
    }
}
