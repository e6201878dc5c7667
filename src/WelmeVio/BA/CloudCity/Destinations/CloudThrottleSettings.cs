/*
 * Stores the upload and download bandwidth limits for cloud transfers: an on/off flag and a
 * bytes-per-second value for each direction. Instances are filled either from the global cloud
 * settings through CreateFromGlobalSettings or from another settings source through Assign. The
 * properties are plain fields with no validation, so the flags and rates are stored independently
 * of each other.
 */
using WelmeVio.Cloud;
using WelmeVio.Settings;
using System;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [Serializable]
    public class CloudThrottleSettings : ICloudThrottleSettings
    {
        private bool _uploadSpeedLimitEnabled;
        private bool _downloadSpeedLimitEnabled;
        private int _uploadSpeedLimit_BytesPerSecond;
        private int _downloadSpeedLimit_BytesPerSecond;

        public bool UploadSpeedLimitEnabled
        {
            get
            {
                return _uploadSpeedLimitEnabled;
            }
            set
            {
                _uploadSpeedLimitEnabled = value;
            }
        }

        public bool DownloadSpeedLimitEnabled
        {
            get
            {
                return _downloadSpeedLimitEnabled;
            }
            set
            {
                _downloadSpeedLimitEnabled = value;
            }
        }

        public int UploadSpeedLimit_BytesPerSecond
        {
            get
            {
                return _uploadSpeedLimit_BytesPerSecond;
            }
            set
            {
                _uploadSpeedLimit_BytesPerSecond = value;
            }
        }

        public int DownloadSpeedLimit_BytesPerSecond
        {
            get
            {
                return _downloadSpeedLimit_BytesPerSecond;
            }
            set
            {
                _downloadSpeedLimit_BytesPerSecond = value;
            }
        }

        /// <summary>
        /// Reads a fresh CloudSettings and copies its four values into a new object. The result is
        /// a snapshot, and changing it does not write back to the global settings.
        /// </summary>
        public static CloudThrottleSettings CreateFromGlobalSettings()
        {
            ICloudSettings _settings = new CloudSettings();
            return new CloudThrottleSettings
            {
                DownloadSpeedLimitEnabled = _settings.DownloadSpeedLimitEnabled,
                DownloadSpeedLimit_BytesPerSecond = _settings.DownloadSpeedLimit_BytesPerSecond,
                UploadSpeedLimitEnabled = _settings.UploadSpeedLimitEnabled,
                UploadSpeedLimit_BytesPerSecond = _settings.UploadSpeedLimit_BytesPerSecond
            };
        }

        /// <summary>
        /// A null source leaves the current values unchanged. Otherwise all four values are
        /// overwritten, including a rate whose limit is disabled, so the object fully mirrors the
        /// source.
        /// </summary>
        public void Assign(ICanGetCloudThrottleSettings otherSettings)
        {
            if (otherSettings == null)
            {
                return;
            }

            this.UploadSpeedLimitEnabled = otherSettings.UploadSpeedLimitEnabled;
            this.DownloadSpeedLimitEnabled = otherSettings.DownloadSpeedLimitEnabled;
            this.UploadSpeedLimit_BytesPerSecond = otherSettings.UploadSpeedLimit_BytesPerSecond;
            this.DownloadSpeedLimit_BytesPerSecond = otherSettings.DownloadSpeedLimit_BytesPerSecond;
        }
    }
}
