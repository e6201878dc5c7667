/*
 * Passes the shared CloudSettings throttle values through unchanged for local-directory targets,
 * and adds two registry-backed deletion settings.
 */
using WelmeVio.Config;

namespace WelmeVio.Cloud
{
	internal class LocalDirectoryCloudSettings
		: ICloudSettings, ICanGetCloudThrottleSettings
	{
		readonly CloudSettings cloudSettings = new CloudSettings();

		public LocalDirectoryCloudSettings()
		{
			LoadSettings();
		}

		#region Public methods
		public void LoadSettings()
		{
			// Only the shared settings need reloading, because the two deletion values below are
			// read fresh on every access.
			cloudSettings.LoadSettings();
		}
		#endregion

		#region Public properties

		public bool UploadSpeedLimitEnabled { get { return cloudSettings.UploadSpeedLimitEnabled; } }
		public bool DownloadSpeedLimitEnabled { get { return cloudSettings.DownloadSpeedLimitEnabled; } }
		public int UploadSpeedLimit_BytesPerSecond { get { return cloudSettings.UploadSpeedLimit_BytesPerSecond; } }
		public int DownloadSpeedLimit_BytesPerSecond { get { return cloudSettings.DownloadSpeedLimit_BytesPerSecond; } }
		public int? TcpConnectionLimitForBackup { get { return cloudSettings.TcpConnectionLimitForBackup; } }
		/// <summary>
		/// Defaults to 100 objects per batch when the registry has no value.
		/// MaxParallelChunkDeletions defaults to 10.
		/// </summary>
		public int DeleteObjectsBatchSize { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "LocalDirectoryCloudSettingsDeleteObjectsBatchSize", 100); } }
		public int MaxParallelChunkDeletions { get { return ConfigHelper.RegistryOnly.GetPropertyAsInt("", "LocalDirectoryCloudSettingsMaxParallelChunkDeletions", 10); } }
		#endregion
	}
}
