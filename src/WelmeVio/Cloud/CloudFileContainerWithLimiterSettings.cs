/*
 * Wraps another ICloudSettings, forwarding its speed limits, TCP connection limit and
 * LoadSettings. It supplies its own deletion batch size and parallelism from the registry-only
 * config under limiter-specific keys.
 */
using System;
using WelmeVio.Config;

namespace WelmeVio.Cloud
{
    class CloudFileContainerWithLimiterSettings : ICloudSettings, ICanGetCloudThrottleSettings
    {
        private readonly ICloudSettings _settings;

        /// <summary>
        /// A null inner settings object is rejected at construction, so the forwarding members
        /// never dereference null.
        /// </summary>
        public CloudFileContainerWithLimiterSettings(ICloudSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            _settings = settings;
        }

        public int? TcpConnectionLimitForBackup => _settings.TcpConnectionLimitForBackup;
        public int DeleteObjectsBatchSize => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("",
            "LimiterCloudSettingsDeleteObjectsBatchSize", 1000);

        /// <summary>
        /// The default scales with the machine's cores: with 8 logical processors it is 24,
        /// compared with the fixed 20 used by AmazonCloudSettings.
        /// </summary>
        public int MaxParallelChunkDeletions => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("",
            "LimiterCloudSettingsMaxParallelChunkDeletions", System.Environment.ProcessorCount * 3);

        public bool UploadSpeedLimitEnabled => _settings.UploadSpeedLimitEnabled;
        public bool DownloadSpeedLimitEnabled => _settings.DownloadSpeedLimitEnabled;
        public int UploadSpeedLimit_BytesPerSecond => _settings.UploadSpeedLimit_BytesPerSecond;
        public int DownloadSpeedLimit_BytesPerSecond => _settings.DownloadSpeedLimit_BytesPerSecond;
        public void LoadSettings()
        {
            _settings.LoadSettings();
        }
    }
}
