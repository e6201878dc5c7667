/*
 * Settings for a WebDAV destination: URL, user credentials, container, whether SSL warnings are
 * ignored, and upload and download speed limits in bytes per second. Clearing secrets sets the
 * user password to null and then lets the base class clear the encryption password.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class WebDAVDestination : EncryptedBackupDestination
    {
        public string Url { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public bool IgnoreSSLWarnings { get; set; }
        public string ContainerName { get; set; }
        public bool UploadSpeedLimitEnabled { get; set; }
        public bool DownloadSpeedLimitEnabled { get; set; }

        public int UploadSpeedLimit_BytesPerSecond { get; set; }
        public int DownloadSpeedLimit_BytesPerSecond { get; set; }

        public override void Obfuscate()
        {
            UserPassword = null;
            base.Obfuscate();
        }
    }
}
