/*
 * Describes an Amazon S3 bucket as a backup destination. It supplies the destination type, display
 * strings, concurrency keys and a region list, and builds the S3 file provider from Id, ApiKey and
 * the base class's Region. It also maps S3, network and key-file exceptions to backup conditions.
 * The chosen region is stored in the persisted _awsRegion field, which the base class reaches
 * through the GetRegion and SetRegion overrides. Localized settings are loaded for this type in
 * the static constructor and again for the runtime type in each instance constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Traverser;

using WelmeVio.Async;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Custom;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Runtime.Serialization;
using WelmeVio.FileCatalogue;
using Newtonsoft.Json;
using WelmeVio.Software;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Help;
using System.Net;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.CloudDirectories;
using WelmeVio.Cloud;
using WelmeVio.BA.CloudCity.Destinations.Controls;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [WelmeVio.Settings.ClassSetting]
    [Serializable]
    public class AmazonS3Destination : CloudDestination
    {
        static AmazonS3Destination()
        {
            LocalizedSettings.Load(typeof(AmazonS3Destination));
        }
        #region Constructors

        /// <summary>
        /// Persisted region code, empty until one is chosen; AwsRegion and the GetRegion/SetRegion
        /// overrides all read and write this one field.
        /// </summary>
        [Setting]
        string _awsRegion = "";        

        public string AwsRegion
        {
            get { return _awsRegion; }
            set { _awsRegion = value; }
        }
         public AmazonS3Destination(EngineCapabilities capabilities)
            : base(capabilities)
        {
            // GetType gives the runtime type rather than this class, so a subclass also gets its
            // own localized settings loaded.
            LocalizedSettings.Load(this.GetType());
        }

        public AmazonS3Destination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The deserialization constructor does not go through the capabilities constructor, so
            // it loads localized settings itself.
            LocalizedSettings.Load(this.GetType());
        }
        #endregion

        #region PROT properties

        public override DestinationType DestinationType
        {
            get
            {
                return DestinationType.Cloud_AWS;
            }
        }

        /// <summary>
        /// Builds an S3 host name: container "backups" in region "eu-west-1" gives
        /// "backups.s3-eu-west-1.amazonaws.com". Jobs aimed at the same bucket and region therefore
        /// share one concurrency key.
        /// </summary>
        public override String ConcurrencyPath
        {
            get
            {
                //This path is used for access concurrency control
                return this.ContainerName + ".s3-" + ThisCloudDestinationBase.Region + ".amazonaws.com";
            }
        }
        public override String ConcurrencyIdentifier
        {
            get
            {
                return String.Format("{0} | {1} | {2}", this.GetUIId(), ContainerName, ThisCloudDestinationBase.Region);
            }
        }
        public virtual string SetupHelpLink
        {
            get
            {
                return HelpFactory.GetHelpDictionary().Get(Help.Keys.References.Main.setUpCloudDestination);
            }
        }

        public override string UI_DescriptionLong
        {
            get
            {
                return CloudDestinationStrings.lsAmazonS3Destination_UI_DescriptionLong;
            }
        }

        public override string UI_DescriptionShort
        {
            get
            {
                return CloudDestinationStrings.lsAmazonS3Destination_UI_DescriptionShort;
            }
        }

        public override string UI_Name
        {
            get
            {
                return CloudDestinationStrings.lsAmazonS3Destination_UI_Name;
            }
        }

        #endregion

        #region Overridded methods

        public override String ToString()
        {
            return this.ContainerName;
        }

        /// <summary>
        /// Default word used for the container; as a localized setting it can be replaced when the
        /// type's localized settings load.
        /// </summary>
        [LocalizedSetting]
        static string lsContainerEntityName = "bucket";
        public override string ContainerEntityName
        {
            get { return lsContainerEntityName; }
        }
        /// <summary>
        /// Returns a condition only for failures it recognises; null leaves the error unclassified.
        /// </summary>
        public override BackupConditionEnum? ExtractCloudError(Exception e)
        {
            // Walks the InnerException chain until it reaches an S3 exception, a WebException or a
            // KeyFileProtectionException. If the chain runs out first, null is returned.
            while (!WelmeVio.Cloud.Exceptions.CloudException.IsAmazonS3Exception(e) &&
                !(e is System.Net.WebException) &&
                !(e is WelmeVio.CloudDirectories.KeyFileProtectionException)
                )
            {
                e = e.InnerException;
                if (e == null)
                {
                    return null;
                }

            }
            if (WelmeVio.Cloud.Exceptions.CloudException.IsAmazonS3Exception(e))
            {
                // A bad key id or signature maps to invalid credentials, and a redirect maps to
                // the wrong region. Any other S3 code falls through to the null at the end.
                switch (WelmeVio.Cloud.Exceptions.CloudException.GetAmazonS3ExceptionErrorCode(e))
                {
                    case "InvalidAccessKeyId":
                    case "SignatureDoesNotMatch":
                        return BackupConditionEnum.CLOUD_CITY_INVALID_CREDENTIALS;
                    case "MovedPermanently":
                    case "PermanentRedirect":
                        return BackupConditionEnum.CLOUD_CITY_INCORRECT_REGION_SELECTED;
                }
            }
            else
            {
                WebException webException = e as WebException;
                if (webException != null)
                {
                    // Only DNS lookup failure is mapped; every other status falls through to null.
                    switch (webException.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                            return BackupConditionEnum.CLOUD_CITY_DESTINATION_UNREACHABLE;
                    }

                }
                else
                {
                    // Given the loop's exit condition, only a KeyFileProtectionException reaches
                    // this branch, and it is reported as a wrong password.
                    return BackupConditionEnum.CLOUD_CITY_WRONG_PASSWORD;
                }
            }
            return null;
        }

        public override bool ValidateContainerName(string containerName, out string errorDetails)
        {
            // The validator takes an allow-periods flag, so periods are accepted unless
            // IsPeriodCharNotSupported is true.
            return (new CloudContainerNameValidator()).Validate(containerName, !IsPeriodCharNotSupported, out errorDetails);
        }

        protected override string GetURL()
        {
            return "amazonaws.com";
        }

        protected override WelmeVio.Cloud.ICloudFileProviderAsync GetCloudProvider()
        {
            return CloudFileProviderFactory.CreateAmazonProviderAsync(this.Id, this.ApiKey, ThisCloudDestinationBase.Region);
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(WelmeVio.BA.BackupDestinations.GetDestinationControlsOptions options)
        {
            CloudDestinationControl amazonS3DestinationControl = new CloudDestinationControl(this, options.ConnectionTesterInfo);

            // The settings page gets a single control wrapped with an empty help path, while the
            // wizard below returns the same kind of control unwrapped.
            return new ExpandableSettingControl[] { amazonS3DestinationControl.ToExpandableControl(string.Empty) };
        }

        protected internal override SettingContainer UIGetWizardControl(WelmeVio.BA.BackupDestinations.GetWizardControlOptions options)
        {
            CloudDestinationControl wizardControl = new CloudDestinationControl(this, options.ConnectionTesterInfo);

            return wizardControl;
        }
        #endregion
        #region OVERRIDES - Regions

        protected override bool GetSupportsRegions()
        {
            return true;
        }
        protected override IEnumerable<CloudRegion> GetRegions()
        {
            // Region choices come from the shared AmazonS3Regions list, and GetSupportsRegions
            // returns true so that list is offered.
            return WelmeVio.BA.CloudCity.Destinations.AmazonS3Regions.Regions;
        }
        [ObsoleteSetting]
        SeedingProgress _seeding = null;

        #endregion

        protected override string GetRegion()
        {
            return _awsRegion;
        }

        protected override void SetRegion(string value)
        {
            _awsRegion = value;
        }
    }
    
}
