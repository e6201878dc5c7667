/*
 * Configures an S3-compatible backup destination where the user supplies the endpoint URL and may
 * choose to ignore SSL warnings. It reuses the AmazonS3Destination behaviour and overrides only
 * the endpoint, region and SSL hooks and the UI text. The URL and SSL flag live in two
 * SettingAttribute fields, and GetCloudProvider passes them, with the API key and container name,
 * to the provider factory. Regions are switched off, so the list of regions is always empty.
 */
using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Cloud;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using System.Linq;
using System.Collections.Generic;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [Serializable, ClassSettingAttribute(ClassSectionType.Medium)]
    public class AmazonS3CompatibleDestination : AmazonS3Destination
    {
        [SettingAttribute]
        private string _URL = "";

        [SettingAttribute]
        private bool ignoreSslWarnings;

        /// <summary>
        /// Both constructors load localized settings for the runtime type after the base
        /// constructor has run, so subclasses get their own localized text.
        /// </summary>
        public AmazonS3CompatibleDestination(EngineCapabilities capabilities)
            : base(capabilities)
        {
            LocalizedSettings.Load(this.GetType());
        }

        public AmazonS3CompatibleDestination(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            LocalizedSettings.Load(this.GetType());
        }

        public override string UI_DescriptionLong
        {
            get { return CloudDestinationStrings.lsAmazonS3CompatibleDestination_UI_DescriptionLong; }
        }

        public override string UI_DescriptionShort
        {
            get { return CloudDestinationStrings.lsAmazonS3CompatibleDestination_UI_DescriptionShort; }
        }

        public override string UI_Name
        {
            get { return CloudDestinationStrings.lsAmazonS3CompatibleDestination_UI_Name; }
        }

        public override DestinationType DestinationType
        {
            get { return DestinationType.Cloud_AmazonS3Compatible; }
        }

        /// <summary>
        /// Builds a new provider on each call from the values the destination holds at that moment.
        /// A URL or SSL change made later affects only providers created after it.
        /// </summary>
        protected override ICloudFileProviderAsync GetCloudProvider()
        {
            return CloudFileProviderFactory.CreateAmazonS3CompatibleProviderAsync(this.Id, this.ApiKey, this.ThisCloudDestinationBase.URL, this.ThisCloudDestinationBase.ContainerName, this.ThisCloudDestinationBase.IgnoreSslWarnings);
        }

        protected override bool GetSupportsCustomURL()
        {
            return true;
        }

        protected override string GetURL()
        {
            return this._URL;
        }

        protected override void SetURL(string value)
        {
            // The guard makes setting the same URL again a no-op, so the limiter defaults are
            // rebuilt only when the endpoint really changes. SetIgnoreSslWarnings has no such side
            // effect.
            if (value != this._URL)
            {
                this._URL = value;
                UpdateDefaultLimiterSettings(true);
            }
        }

        protected override bool GetSupportsRegions()
        {
            return false;
        }

        /// <summary>
        /// Matches GetSupportsRegions returning false: no regions are offered for a custom
        /// endpoint.
        /// </summary>
        protected override IEnumerable<CloudRegion> GetRegions()
        {
            return Enumerable.Empty<CloudRegion>();
        }

        protected override bool GetSupportsIgnoreSslWarnings()
        {
            return true;
        }

        protected override bool GetIgnoreSslWarnings()
        {
            return this.ignoreSslWarnings;
        }

        protected override void SetIgnoreSslWarnings(bool value)
        {
            this.ignoreSslWarnings = value;
        }

        protected override bool GetShowBackupDestinationNote()
        {
            return true;
        }
    }
}
