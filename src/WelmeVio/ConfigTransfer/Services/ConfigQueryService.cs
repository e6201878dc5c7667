/*
 * Reads the imported cloud destination settings out of their singletons into new config objects
 * for callers. Each getter builds a fresh object on every access, so changing a returned object
 * alters nothing stored until its Import is called. ImportedCloudDestinationType, written by
 * ConfigImportService, tells which destination was last imported and is None after a clear.
 */
using WelmeVio.Cloud.Imported;
using WelmeVio.ConfigTransfer.Configuration;
using WelmeVio.ConfigTransfer.Services;

namespace WelmeVio.ConfigTransfer.Services
{
    public class ConfigQueryService : IConfigQueryService
    {
        public ImportedCloudDestinationType ImportedCloudDestinationType
        {
            get
            {
                return ImportedCloudDestinationSettings.Instance.ImportedCloudDestinationType;
            }
        }

        /// <summary>
        /// Reads the same ImportedAmazonS3Destination singleton as AmazonConfig, taking URL where
        /// AmazonConfig takes Region. The other four values are shared between the two.
        /// </summary>
        public S3CompatibleConfig S3CompatibleConfig
        {
            get
            {
                var s3CompatibleDestination = ImportedAmazonS3Destination.Instance;
                return new S3CompatibleConfig()
                {
                    BucketName = s3CompatibleDestination.BucketName,
                    URL = s3CompatibleDestination.URL,
                    AccessKeyId = s3CompatibleDestination.AccessKeyId,
                    SecretAccessKey = s3CompatibleDestination.SecretAccessKey,
                    EncryptionPassword = s3CompatibleDestination.EncryptionPassword
                };
            }
        }

        /// <summary>
        /// These are the five values AmazonConfig.Import writes back, so the returned object
        /// round-trips through Import.
        /// </summary>
        public AmazonConfig AmazonConfig
        {
            get
            {
                var amazonDestination = ImportedAmazonS3Destination.Instance;
                return new AmazonConfig()
                {
                    BucketName = amazonDestination.BucketName,
                    Region = amazonDestination.Region,
                    AccessKeyId = amazonDestination.AccessKeyId,
                    SecretAccessKey = amazonDestination.SecretAccessKey,
                    EncryptionPassword = amazonDestination.EncryptionPassword
                };
            }
        }

        /// <summary>
        /// Three values, matching what AzureConfig.Import writes.
        /// </summary>
        public AzureConfig AzureConfig
        {
            get
            {
                var azureDestination = ImportedAzureBlobStorageDestination.Instance;
                return new AzureConfig()
                {
                    ContainerName = azureDestination.ContainerName,
                    ConnectionString = azureDestination.ConnectionString,
                    EncryptionPassword = azureDestination.EncryptionPassword
                };
            }
        }

        /// <summary>
        /// Copies all six stored values from the ImportedWebDAVDestination singleton, including
        /// IgnoreSslWarnings and both passwords.
        /// </summary>
        public WebDAVConfig WebDAVConfig
        {
            get
            {
                var webDavDestination = ImportedWebDAVDestination.Instance;
                return new WebDAVConfig()
                {
                    ContainerName = webDavDestination.ContainerName,
                    ServerUrl = webDavDestination.ServerUrl,
                    IgnoreSslWarnings = webDavDestination.IgnoreSslWarnings,
                    UserName = webDavDestination.UserName,
                    Password = webDavDestination.Password,
                    EncryptionPassword = webDavDestination.EncryptionPassword
                };
            }
        }
    }
}
