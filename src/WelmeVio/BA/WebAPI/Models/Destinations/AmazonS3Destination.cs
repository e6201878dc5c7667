/*
 * Settings for an Amazon S3 destination: the container, the selected region together with a map of
 * available regions, the access key pair, and optional upload and download speed limits given in
 * bytes per second.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class AmazonS3Destination : EncryptedBackupDestination
    {
        public string ContainerName { get; set; }

        public string Region { get; set; }
        public Dictionary<string,string> Regions { get; set; }

        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }

        public bool UploadSpeedLimitEnabled { get; set; }
        public bool DownloadSpeedLimitEnabled { get; set; }

        public int UploadSpeedLimit_BytesPerSecond { get; set; }
        public int DownloadSpeedLimit_BytesPerSecond { get; set; }
    }
}
