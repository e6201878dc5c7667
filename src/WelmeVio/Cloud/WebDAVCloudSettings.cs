/*
 * Gives WebDAV targets the shared CloudSettings speed limits, while the connection limit and
 * deletion settings come from registry values with their own defaults.
 */
using WelmeVio.Config;

namespace WelmeVio.Cloud
{
	internal class WebDAVCloudSettings
		: ICloudSettings, ICanGetCloudThrottleSettings
	{
		readonly CloudSettings cloudSettings = new CloudSettings();

		public WebDAVCloudSettings()
		{
			LoadSettings();
		}

		#region Public methods
		public void LoadSettings()
		{
			cloudSettings.LoadSettings();
		}
		#endregion

		#region Public properties

		public bool UploadSpeedLimitEnabled { get { return cloudSettings.UploadSpeedLimitEnabled; } }
		public bool DownloadSpeedLimitEnabled { get { return cloudSettings.DownloadSpeedLimitEnabled; } }
		public int UploadSpeedLimit_BytesPerSecond { get { return cloudSettings.UploadSpeedLimit_BytesPerSecond; } }
		public int DownloadSpeedLimit_BytesPerSecond { get { return cloudSettings.DownloadSpeedLimit_BytesPerSecond; } }
		/// <summary>
		/// Unlike the Azure and local-directory settings, this ignores the shared value: it is read
		/// from the registry on each access and defaults to 2 connections, so it is never null.
		/// </summary>
		public int? TcpConnectionLimitForBackup { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WebDAVCloudSettingsTcpConnectionLimitForBackup", 2); } }
		/// <summary>
		/// The defaults of 20 per batch and 5 parallel deletions are lower than the local-directory
		/// defaults of 100 and 10.
		/// </summary>
		public int DeleteObjectsBatchSize { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WebDAVCloudSettingsDeleteObjectsBatchSize", 20); } }
		public int MaxParallelChunkDeletions { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "WebDAVCloudSettingsMaxParallelChunkDeletions", 5); } }
		#endregion
	}
}
