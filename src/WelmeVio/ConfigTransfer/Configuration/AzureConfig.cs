/*
 * Carries Azure Blob Storage destination settings and writes them to the shared
 * ImportedAzureBlobStorageDestination singleton on Import.
 */
using WelmeVio.Cloud.Imported;
using System;

namespace WelmeVio.ConfigTransfer.Configuration
{
    [Serializable]
    public class AzureConfig : CloudConfig
    {
        public string ContainerName { get; set; } = string.Empty;
        public string ConnectionString { get; set; } = string.Empty;
        public string EncryptionPassword { get; set; } = string.Empty;

        /// <summary>
        /// Overwrites all three stored values and then saves. The empty defaults on a new instance
        /// reset the destination when ConfigImportService clears imported settings.
        /// </summary>
        public override void Import()
        {
            var azureDestination = ImportedAzureBlobStorageDestination.Instance;
            azureDestination.ContainerName = this.ContainerName;
            azureDestination.ConnectionString = this.ConnectionString;
            azureDestination.EncryptionPassword = this.EncryptionPassword;
            azureDestination.Save();
        }

        public override ImportedCloudDestinationType CloudDestinationType
        {
            get
            {
                return ImportedCloudDestinationType.Azure;
            }
        }
    }
}
