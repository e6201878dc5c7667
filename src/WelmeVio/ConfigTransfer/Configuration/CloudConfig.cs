/*
 * Holds the cloud-destination settings carried in a transfer template and applies them to the
 * application's destination objects. The abstract CloudConfig fixes which destination type a
 * subclass stands for and requires an Import step. Each subclass shown here copies its properties
 * onto the shared Instance of the matching destination and then calls Save, so every assignment
 * must come before Save to be persisted.
 */
using System;
using System.Xml.Serialization;
using WelmeVio.Cloud.Imported;

namespace WelmeVio.ConfigTransfer.Configuration
{
    /// <summary>
    /// The XmlInclude list lets XmlSerializer write and read the concrete subclass through a
    /// property typed as CloudConfig, so a new subclass must be added to it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AmazonConfig)), XmlInclude(typeof(AzureConfig)), XmlInclude(typeof(WebDAVConfig)), XmlInclude(typeof(S3CompatibleConfig))]
    public abstract class CloudConfig : IImportableConfig
    {
        public abstract ImportedCloudDestinationType CloudDestinationType { get; }

        public abstract void Import();
    }

    [Serializable]
    public class S3CompatibleConfig : AmazonConfig
    {
        /// <summary>
        /// Defaults to an empty string, so a template that omits the URL imports an empty endpoint
        /// rather than null.
        /// </summary>
        public string URL { get; set; } = string.Empty;

        public override ImportedCloudDestinationType CloudDestinationType => ImportedCloudDestinationType.S3Compatible;

        public override void Import()
        {
            // The S3-compatible settings fill the same Amazon S3 destination object, with the
            // endpoint URL added.
            var importedS3Destination = ImportedAmazonS3Destination.Instance;
            importedS3Destination.BucketName = BucketName;
            importedS3Destination.URL = URL;
            importedS3Destination.AccessKeyId = AccessKeyId;
            importedS3Destination.SecretAccessKey = SecretAccessKey;
            importedS3Destination.EncryptionPassword = EncryptionPassword;
            importedS3Destination.Save();
        }
    }

    [Serializable]
    public class WebDAVConfig : CloudConfig
    {
        public string ContainerName { get; set; }

        public string ServerUrl { get; set; }

        public bool IgnoreSslWarnings { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string EncryptionPassword { get; set; }

        public override ImportedCloudDestinationType CloudDestinationType => ImportedCloudDestinationType.WebDAV;

        public override void Import()
        {
            var importedWebDAVDestination = ImportedWebDAVDestination.Instance;
            importedWebDAVDestination.ContainerName = ContainerName;
            importedWebDAVDestination.ServerUrl = ServerUrl;
            importedWebDAVDestination.IgnoreSslWarnings = IgnoreSslWarnings;
            importedWebDAVDestination.UserName = UserName;
            importedWebDAVDestination.Password = Password;
            importedWebDAVDestination.EncryptionPassword = EncryptionPassword;
            importedWebDAVDestination.Save();
        }
    }
}
