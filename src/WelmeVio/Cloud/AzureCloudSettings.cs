/*
 * Provides the Azure throttling and cleanup values. Most of them pass straight through from a
 * shared CloudSettings object. The upload limit gets a percentage boost on top, and the deletion
 * batch size and parallelism are read from the registry each time they are accessed.
 */
using System;
using WelmeVio.Config;

namespace WelmeVio.Cloud
{
	internal class AzureCloudSettings : ICloudSettings, ICanGetCloudThrottleSettings
	{
		readonly CloudSettings cloudSettings = new CloudSettings();
		int defaultBoostValue = 100;

		public AzureCloudSettings()
		{
			LoadSettings();
		}

		#region Public methods
		public void LoadSettings()
		{
			// The boost is read only here, so a registry change takes effect at the next
			// LoadSettings call. A missing value falls back to 100.
			this.BoostUploadSpeedLimitInPercents = ConfigHelper.RegistryOnly.GetPropertyAsInt("", "AzureCloudSettingsBoostUploadSpeedLimitInPercents", defaultBoostValue);
			cloudSettings.LoadSettings();
		}
		#endregion

		#region Public properties

		public bool UploadSpeedLimitEnabled { get { return cloudSettings.UploadSpeedLimitEnabled; } }
		public bool DownloadSpeedLimitEnabled { get { return cloudSettings.DownloadSpeedLimitEnabled; } }
		/// <summary>
		/// Adds the boost percentage of the base limit to the base. For example, a base of 1,000
		/// bytes per second with the default boost of 100 gives round(1,000 × 1.0) + 1,000 = 2,000,
		/// and a boost of 0 leaves the base unchanged.
		/// </summary>
		public int UploadSpeedLimit_BytesPerSecond { get { return (int)Math.Round(cloudSettings.UploadSpeedLimit_BytesPerSecond * (double)BoostUploadSpeedLimitInPercents / 100.0) + cloudSettings.UploadSpeedLimit_BytesPerSecond; } }
		public int DownloadSpeedLimit_BytesPerSecond { get { return cloudSettings.DownloadSpeedLimit_BytesPerSecond; } }
		public int? TcpConnectionLimitForBackup { get { return cloudSettings.TcpConnectionLimitForBackup; } }
		/// <summary>
		/// Read from the registry on every access, defaulting to 40 objects per batch. The next
		/// property defaults to 20 parallel deletions.
		/// </summary>
		public int DeleteObjectsBatchSize { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "AzureCloudSettingsDeleteObjectsBatchSize", 40); } }

		public int MaxParallelChunkDeletions { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "AzureCloudSettingsMaxParallelChunkDeletions", 20); }}
		#endregion

		#region Private properties
		private int BoostUploadSpeedLimitInPercents { get; set; }
		#endregion
	}
}
