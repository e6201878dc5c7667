/*
 * Settings for an Azure Blob Storage destination: the container, either an access key pair or a
 * connection string, and the authentication scheme that picks between them. Upload and download
 * speed limits, in bytes per second, each have their own enable flag.
 */
using WelmeVio.BA.CloudCity.Destinations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class AzureBlobStorageDestination : EncryptedBackupDestination
    {
        public string ContainerName { get; set; }

        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// Serialized as the enum name rather than as its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CloudAuthenticationScheme AuthenticationScheme { get; set; }

        public bool UploadSpeedLimitEnabled { get; set; }
        public bool DownloadSpeedLimitEnabled { get; set; }

        public int UploadSpeedLimit_BytesPerSecond { get; set; }
        public int DownloadSpeedLimit_BytesPerSecond { get; set; }
    }
}
