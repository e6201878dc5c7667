/*
 * Builds an S3-compatible destination whose name, descriptions, icons, capability flags, regions
 * and URL template are read from an XML element by CreateFromXml and kept in setting fields. The
 * overridden Get hooks answer the base class's configuration queries from these fields, so the
 * customization decides whether custom URLs, forced versioning, period characters and regions
 * apply. The URL is kept current through UpdateURL, which runs when the template, the region or
 * the default region is set and whenever the URL is read. UpdateURL fills the template with the
 * chosen region, or with the default region's code when no region is chosen.
 */
namespace WelmeVio.BA.CloudCity.Destinations {
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Runtime.Serialization;
    using System.Linq;
    using WelmeVio.BA.BackupDestinations;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.Functional;
    using WelmeVio.Globalization;
    using WelmeVio.Text;
    using WelmeVio.Settings;
    using System.IO;

    /// <summary>
    /// Represents an S3-compatible destination customized from an xml element, see <see cref="CreateFromXml"/>.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Enhanced|ClassSectionType.SmartStorage)]
    public class CustomizedS3CompatibleDestination : AmazonS3CompatibleDestination {
        #region Localized
        /// <summary>
        /// The generic name of this kind of destination
        /// </summary>
        [LocalizedSetting]
        static string lsGenericName = "S3-compatible";
        #endregion Localized
        #region Constants
        /// <summary>
        /// These are the element and attribute names that CreateFromXml looks up. tagNAME and
        /// tagREGION_NAME hold the same text but are read at different levels: the root and each
        /// REGION.
        /// </summary>
        public static string tagS3COMPATIBLE = "S3COMPATIBLE";
        public static string tagVERSION = "VERSION";
        public static string tagNAME = "NAME";
        public static string tagDESCRIPTION_SHORT = "DESCRIPTION_SHORT";
        public static string tagDESCRIPTION_LONG = "DESCRIPTION_LONG";
        public static string tagIMAGE16 = "IMAGE16";
        public static string tagIMAGE48 = "IMAGE48";
        public static string tagREGIONS = "REGIONS";
        public static string tagURITEMPLATE = "URITEMPLATE";
        public static string tagREGION = "REGION";
        public static string tagREGION_CODE = "CODE";
        public static string tagREGION_NAME = "NAME";
        public static string tagDEFAULT_ATTRIBUTE = "DEFAULT";
        public static string attrCUSTOMIZATION_ID = "CustomizationId";
        public static string attrSUPPORTS_CUSTOM_URL = "SupportsCustomURL";
        public static string attrVERSIONING_FORCED = "IsVersioningForced";
        public static string attrPERIOD_CHAR_NOT_SUPPORTED = "IsPeriodCharNotSupported";
        #endregion Constants
        #region Instance data
        /// <summary>
        /// Comes from the optional CustomizationId attribute on the root element. When it is set,
        /// GetUIId returns an id specific to the customization.
        /// </summary>
        [Setting]
        string customizationId;
        [Setting]
        string uiName = "";
        [Setting]
        string uiDescriptionShort = "";
        [Setting]
        string uiDescriptionLong = "";
        [Setting]
        bool supportsCustomURL;
        [Setting]
        bool versioningForced;
        [Setting]
        bool periodCharNotSupported;
        /// <summary>
        /// Starts as an empty array, not null, so GetRegions yields an empty sequence when the XML
        /// has no REGIONS element.
        /// </summary>
        [Setting]
        CloudRegion[] regions = new CloudRegion[0];
        /// <summary>
        /// Stays null unless a REGION is marked DEFAULT, and GetSupportsDefaultRegion reports
        /// exactly whether it is set.
        /// </summary>
        [Setting]
        CloudRegion defaultRegion;
        [Setting]
        string uriTemplateForSelectedRegion = "";
        /// <summary>
        /// CreateFromXml sets this to empty. It is exposed through the protected
        /// CreatedFromXmlVersion property.
        /// </summary>
        [Setting]
        string createdFromXmlVersion = "";
        /// <summary>
        /// Parsed from VERSION. It stays 0 when the element is missing or is not an integer.
        /// </summary>
        [Setting]
        int customizationVersion;
        /// <summary>
        /// Holds the base64 text of the icon, kept as a string in a Setting field and decoded again
        /// on every read of Image16 or Image48.
        /// </summary>
        [Setting]
        string image48AsString = "";
        [Setting]
        string image16AsString = "";
        #endregion Instance data
        #region Constructors
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="capabilities">The host capabilities</param>
        public CustomizedS3CompatibleDestination(EngineCapabilities capabilities) : base(capabilities) {
            // Passes the runtime type, so a subclass instance loads localized settings for its own
            // type rather than for this class.
            LocalizedSettings.Load(GetType());
        }
        /// <summary>
        /// ctor used during deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public CustomizedS3CompatibleDestination(SerializationInfo info, StreamingContext context)
          : base(info, context) {
            LocalizedSettings.Load(GetType());
        }
        #endregion Constructors
        #region Factory
        /// <summary>
        /// Reads an XElement with a specific structure, used for the creation 
        /// of destinations
        /// <example>
        /// <![CDATA[
        ///   <S3COMPATIBLE>
        ///     <VERSION>10</VERSION>
        ///     <NAME>DigitalOcean.com</NAME>
        ///     <DESCRIPTION_SHORT>
        ///       This is a good option to receive extra GB of backup space - check it out!
        ///     </DESCRIPTION_SHORT>
        ///     <DESCRIPTION_LONG>
        ///       Get 10GB of backup space for $0.99 per month with 1TB bandwidth per month. Get 100GB of backup space on this offer ($9.99)!
        ///     </DESCRIPTION_LONG>
        ///     <IMAGE16>
        ///        ...base64 image 16 bits
        ///     </IMAGE16>
        ///     <IMAGE48>
        ///        ...base64 image 48 bits
        ///     </IMAGE48>
        ///     <REGIONS>
        ///       <URITEMPLATE>
        ///         s3-(.*){0}.{0}.digitaloceanspaces.com
        ///       </URITEMPLATE>
        ///       <REGION NAME="New York" CODE="nyc3" />
        ///       <REGION NAME="San Francisco" CODE="sfo2" />
        ///       <REGION NAME="Amsterdam" CODE="ams3" DEFAULT="True"/>
        ///     </REGIONS>
        ///   </S3COMPATIBLE>
        /// ]]>
        /// </example>
        /// </summary>
        /// <param name="capabilities">The host capabilities</param>
        /// <param name="s3Element">The xml element</param>
        /// <returns>A new instance created from an xml element</returns>
        public static CustomizedS3CompatibleDestination CreateFromXml(EngineCapabilities capabilities, XElement s3Element) {
            // Builds the instance through the public constructor, then fills its private fields
            // directly. A missing flag attribute reads as false, and a missing name reads as
            // empty.
            CustomizedS3CompatibleDestination instance = new CustomizedS3CompatibleDestination(capabilities);
            // A missing VERSION becomes "0". int.TryParse sets version to 0 when the text is not
            // an integer, so "abc" also yields 0.
            var versionText = s3Element.Element(tagVERSION)?.Value ?? "0";
            int.TryParse(versionText, out var version);
            instance.customizationVersion = version;
            instance.CreatedFromXmlVersion = string.Empty;
            XAttribute attributeId = s3Element.Attribute(attrCUSTOMIZATION_ID);
            instance.customizationId = attributeId?.Value;
            XAttribute attributeSupportsCustomURL = s3Element.Attribute(attrSUPPORTS_CUSTOM_URL);
            // An absent attribute becomes "False". A present one goes through Convert.ToBoolean,
            // which accepts "true" or "false" in any case and throws FormatException for other
            // text such as "yes".
            instance.supportsCustomURL = Convert.ToBoolean(attributeSupportsCustomURL?.Value ?? bool.FalseString);
            XAttribute attributeVersioningForced = s3Element.Attribute(attrVERSIONING_FORCED);
            instance.versioningForced = Convert.ToBoolean(attributeVersioningForced?.Value ?? bool.FalseString);
            XAttribute attributePeriodCharNotSupported = s3Element.Attribute(attrPERIOD_CHAR_NOT_SUPPORTED);
            instance.periodCharNotSupported = Convert.ToBoolean(attributePeriodCharNotSupported?.Value ?? bool.FalseString);
            // The name must be set before the descriptions, because their fallbacks read UI_Name.
            // With NAME "Acme" and no DESCRIPTION_SHORT, the short description becomes "Acme".
            // With no NAME either, the fallback is base.UI_Name, because uiName is empty.
            instance.SetUI_Name(s3Element.Element(tagNAME)?.Value ?? "");
            instance.SetUI_DescriptionShort(s3Element.Element(tagDESCRIPTION_SHORT)?.Value ?? instance.UI_Name);
            instance.SetUI_DescriptionLong(s3Element.Element(tagDESCRIPTION_LONG)?.Value ?? instance.UI_Name);
            var image16Element = s3Element.Element(tagIMAGE16);
            // An icon is stored only when its element is present. Otherwise the field keeps its
            // initial empty string.
            if (image16Element != null) {
                instance.SetImage16(image16Element.Value);
            }
            var image48Element = s3Element.Element(tagIMAGE48);
            if (image48Element != null) {
                instance.SetImage48(image48Element.Value);
            }
            #region Set regions
            var regionsElement = s3Element.Element(tagREGIONS);
            if(regionsElement != null) {
                var uriTemplateElement = regionsElement.Element(tagURITEMPLATE);
                if(uriTemplateElement != null) {
                    // The template is stored before the regions are read. So the URL refresh
                    // inside SetURLTemplate runs while defaultRegion is still null.
                    instance.SetURLTemplate(uriTemplateElement.Value);
                }
                var regions = new List<CloudRegion>();
                foreach (var regionElement in regionsElement.Elements(tagREGION)) {
                    // Each REGION is read from its CODE and NAME child elements through
                    // Element(...).Value.
                    var region = new CloudRegion(regionElement.Element(tagREGION_CODE).Value, regionElement.Element(tagREGION_NAME).Value);
                    regions.Add(region);
                    var defaultAttribute = regionElement.Attribute(tagDEFAULT_ATTRIBUTE);
                    // DEFAULT is compared with "True" ignoring case. When several regions carry
                    // it, the last one in document order wins, because each match overwrites
                    // defaultRegion.
                    if (defaultAttribute != null && string.Compare(defaultAttribute.Value, "True", StringComparison.CurrentCultureIgnoreCase) == 0) {
                        instance.defaultRegion = region;
                    }
                }
                // The regions are replaced only when a REGIONS element exists. Otherwise the empty
                // initial array stays.
                instance.regions = regions.ToArray();
            }
            #endregion Set regions
            return instance;
        }
        #endregion Factory
        #region BackupDestination Members
        /// <summary>
        /// <see cref="CloudDestination.DestinationType"/>
        /// </summary>
        public override DestinationType DestinationType => DestinationType.Cloud_CustomizedS3Compatible;
        /// <summary>
        /// <see cref="BackupDestinations.UI_DestinationName"/>
        /// </summary>
        public override string DestinationName {
            get {
                // Uses the customization's name when one was given, and otherwise the base
                // destination name.
                return
                    StringHelper.IsNullOrEmpty(uiName) ?
                        base.DestinationName :
                        uiName;
            }
        }

        /// <summary>
        /// <see cref="BackupDestinations.UI_Name"/> - taken from the customization.
        /// Falls back to the base name if nothing is set
        /// </summary>
        public override string UI_Name {
            get {
                return 
                    StringHelper.IsNullOrEmpty(uiName) ?
                        base.UI_Name :
                        uiName;
            }
        }
        /// <summary>
        /// <see cref="IBackupDestination.UI_DescriptionLong"/>
        ///   <BR />
        /// Taken from the customization
        /// </summary>
        public override string UI_DescriptionLong {
            get { return uiDescriptionLong; }
        }

        /// <summary>
        /// <see cref="BackupDestinations.UI_DescriptionShort"/>
        /// Taken from the customization
        /// </summary>
        public override string UI_DescriptionShort {
            get { return uiDescriptionShort; }
        }
        /// <summary>
        /// Provides a squared image for 16/48, taken from the customization
        /// </summary>
        /// <param name="size">16/48</param>
        /// <returns>A squared image</returns>
        public override Image UI_GetImage(int size) {
            // Only a size of exactly 16 picks the small icon. Every other size returns Image48,
            // not just 48.
            return size == 16 ? Image16 : Image48;
        }

        /// <summary>
        /// Each read decodes the base64 text again and returns a new Image, so every call hands the
        /// caller a separate object.
        /// </summary>
        public Image Image16 => ImageFromBase64(image16AsString);
        public Image Image48 => ImageFromBase64(image48AsString);

        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Puts the localized generic name in front, giving "S3-compatible: " followed by the
            // base text.
            return string.Format("{0}: {1}", lsGenericName, base.ToString());
        }
        #endregion BackupDestination Members
        #region ICloudBackupDestination Members
        /// <summary>
        /// Creates a URL from <see cref="UriTemplateForSelectedRegion"/> for the given region
        /// </summary>
        /// <param name="regionCode">The selected <see cref="CloudDestination.Region"/></param>
        public string CreateUrlFromTemplate(string regionCode) {
            return UriTemplateForSelectedRegion.FormatWith(regionCode);
        }
        public override string GetUIId() {
            // Without a customization id, the base identifier is used. With id "acme" the result
            // is "Cloud_CustomizedS3Compatible_acme", which tells apart customizations that share
            // one DestinationType.
            if (customizationId.IsNullOrWhiteSpace()) {
                return base.GetUIId();
            }
            return $@"{DestinationType}_{customizationId}";
        }
        #endregion ICloudBackupDestination Members
        #region Protected properties

        /// <summary>
        /// The identifier of the customization, favors <see cref="GetUIId"/> over <see cref="BackupDestination.DestinationType"/> for identification
        /// </summary>
        protected string CustomizationId => customizationId;

        /// <summary>
        /// The version of the customization
        /// </summary>
        protected int CustomizationVersion => customizationVersion;

        #endregion Protected properties

        #region Namesetters
        protected void SetUI_Name(
            string value) {
            uiName = value;
        }
        protected void SetUI_DescriptionShort(
            string value) {
            uiDescriptionShort = value;
        }
        protected void SetUI_DescriptionLong(
            string value) {
            uiDescriptionLong = value;
        }
        protected void SetImage16(
            string base64String) {
            image16AsString = base64String;
        }
        protected void SetImage48(
            string base64String) {
            image48AsString = base64String;
        }
        #endregion Customizers
        #region Protected URI handling members

        /// <summary>
        /// String template that must include {0}
        /// </summary>
        protected string UriTemplateForSelectedRegion 
            { get => uriTemplateForSelectedRegion; set => uriTemplateForSelectedRegion = value; }
        protected string CreatedFromXmlVersion 
            { get => createdFromXmlVersion; set => createdFromXmlVersion = value; }
        protected override string GetURL() {
            // Refreshes the URL from the template and region before returning the base value, so a
            // read reflects the current region and template.
            UpdateURL();
            return base.GetURL();
        }
        #endregion Protected URI handling members
        #region Protected configuration members

        /// <summary>
        /// These flags come from the root attributes read by CreateFromXml. URL templates are
        /// reported as supported for every instance of this type.
        /// </summary>
        protected override bool GetSupportsCustomURL() => supportsCustomURL;
        protected override bool GetVersioningForced() => versioningForced;
        protected override bool GetPeriodCharNotSupported() => periodCharNotSupported;
        protected override bool GetSupportsURLTemplate() => true;
        protected override string GetURLTemplate() => uriTemplateForSelectedRegion;
        // it's nolonger abstract so we have to override all that we intend to be customizable while
        // allowing non-customized instances to revert to the default setup
        protected override void SetURLTemplate(string value) {
            // The template is stored before UpdateURL runs, so the refresh formats the URL from
            // the new value.
            uriTemplateForSelectedRegion = value;
            UpdateURL();
        }
        /// <summary>
        /// Regions count as supported only when the Regions list seen through
        /// ThisCloudDestinationBase is not empty.
        /// </summary>
        protected override bool GetSupportsRegions() => !ThisCloudDestinationBase.Regions.IsNullOrEmpty();
        protected override void SetRegion(string value) {
            // The URL refresh comes after the base call, so it works from the region as the base
            // has just set it.
            base.SetRegion(value);
            UpdateURL();
        }
        protected override IEnumerable<CloudRegion> GetRegions() {
            return regions;
        }
        protected void SetRegions(IEnumerable<CloudRegion> value) {
            // A null sequence becomes an empty array. ToArray copies the input, so later changes
            // to the caller's sequence do not reach this instance. Unlike the neighbouring
            // setters, this one does not refresh the URL.
            regions = (value ?? Enumerable.Empty<CloudRegion>()).ToArray();
        }
        protected override bool GetSupportsDefaultRegion() {
            return defaultRegion != null;
        }
        protected override CloudRegion GetDefaultRegion() {
            return defaultRegion;
        }
        protected void SetDefaultRegion(CloudRegion value) {
            defaultRegion = value;
            // The URL is refreshed here because a newly set default can fill in a region that is
            // still blank.
            UpdateURL();
        }
        /// <summary>
        /// The customization offers no SSL-warning override and shows no backup destination note.
        /// </summary>
        protected override bool GetSupportsIgnoreSslWarnings() => false;
        protected override bool GetShowBackupDestinationNote() => false;
        #endregion Protected configuration members
        #region Helper methods
        protected override void UpdateURL() {
            // When the default region is supported and no region is chosen, the region is filled
            // with the default region's code. The URL is then rebuilt only when a region is set,
            // otherwise it stays as it was. For example, template "{0}.host", no region and
            // default "ams3" give Region "ams3" and URL "ams3.host".
            if (ThisCloudDestinationBase.SupportsURLTemplate) {
                if (ThisCloudDestinationBase.SupportsDefaultRegion && ThisCloudDestinationBase.Region.IsNullOrWhiteSpace()) {
                    ThisCloudDestinationBase.Region = defaultRegion.Code;
                }
                if (!ThisCloudDestinationBase.Region.IsNullOrWhiteSpace()) {
                    ThisCloudDestinationBase.URL = ThisCloudDestinationBase.URLTemplate.FormatWith(ThisCloudDestinationBase.Region);
                }
            }
        }
        private static Image ImageFromBase64(
            string base64String) {
            // Decodes the stored text to bytes and loads the image from a memory stream over them.
            // The true argument turns on embedded color management.
            byte[] bytes = Convert.FromBase64String(base64String);
            using (var ms = new MemoryStream(bytes, 0, bytes.Length)) {
                return Image.FromStream(ms, true);
            }
        }
        #endregion Helper methods
    }
}
