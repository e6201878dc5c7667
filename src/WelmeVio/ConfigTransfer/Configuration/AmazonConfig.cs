/*
 * Maps Amazon S3 destination settings between a serializable transfer form and the shared
 * ImportedAmazonS3Destination singleton, which Import overwrites and saves.
 */
using WelmeVio.Cloud.Imported;
using System;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class AmazonConfig : CloudConfig
    {
        public string BucketName { get; set; } = string.Empty;

        public string Region { get; set; } = string.Empty;
        public string AccessKeyId { get; set; } = string.Empty;
        public string SecretAccessKey { get; set; } = string.Empty;
        public string EncryptionPassword { get; set; } = string.Empty;

        /// <summary>
        /// Copies the five fields onto the singleton and persists them. A default-constructed
        /// instance writes empty strings, which is how ConfigImportService resets this destination.
        /// URL on the same singleton is left untouched.
        /// </summary>
        public override void Import()
        {
            var amazonDestination = ImportedAmazonS3Destination.Instance;
            amazonDestination.BucketName = this.BucketName;
            amazonDestination.Region = this.Region;
            amazonDestination.AccessKeyId = this.AccessKeyId;
            amazonDestination.SecretAccessKey = this.SecretAccessKey;
            amazonDestination.EncryptionPassword = this.EncryptionPassword;
            amazonDestination.Save();
        }

        public override ImportedCloudDestinationType CloudDestinationType
        {
            get
            {
                return ImportedCloudDestinationType.Amazon;
            }
        }
    }
}
