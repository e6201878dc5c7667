/*
 * Holds the upload and download speed limits for cloud transfers, read from and written to the
 * registry-only config store, plus helpers that convert between bit rates and byte rates. The
 * constructor loads the four stored limits at once, so callers change the properties and then call
 * SaveSettings to persist them.
 */
using WelmeVio.Config;

namespace WelmeVio.Cloud;

public class CloudSettings : ICloudSettings, ICanGetCloudThrottleSettings
{
	public bool UploadSpeedLimitEnabled { get; set; }

	public bool DownloadSpeedLimitEnabled { get; set; }

	public int UploadSpeedLimit_BytesPerSecond { get; set; }

	public int DownloadSpeedLimit_BytesPerSecond { get; set; }

	public int? TcpConnectionLimitForBackup => null;

	/// <summary>
	/// Read from the store on every access rather than cached, defaulting to 10.
	/// MaxParallelChunkDeletions below works the same way with a default of 5, and SaveSettings
	/// writes neither value.
	/// </summary>
	public int DeleteObjectsBatchSize => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "CloudSettingsDeleteObjectsBatchSize", 10);

	public int MaxParallelChunkDeletions => ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "CloudSettingsMaxParallelChunkDeletions", 5);

	public CloudSettings()
	{
		LoadSettings();
	}

	public void SaveSettings()
	{
		ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", UploadSpeedLimitEnabled);
		ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", DownloadSpeedLimitEnabled);
		ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", UploadSpeedLimit_BytesPerSecond);
		ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", DownloadSpeedLimit_BytesPerSecond);
	}

	public void LoadSettings()
	{
		UploadSpeedLimitEnabled = ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool("", "CloudSettingsUploadSpeedLimitEnabled");
		DownloadSpeedLimitEnabled = ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool("", "CloudSettingsDownloadSpeedLimitEnabled");
		UploadSpeedLimit_BytesPerSecond = ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "CloudSettingsUploadSpeedLimit_BytesPerSecond");
		DownloadSpeedLimit_BytesPerSecond = ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond");
	}

	public static decimal ToBytesPerSecondFromBitsPS(decimal bps)
	{
		return bps / 8m;
	}

	public static decimal ToKbpsFromBytesPerSecond(decimal Bps)
	{
		return Bps * 8m / 1000m;
	}

	public static decimal ToMbpsFromBytesPerSecond(decimal Bps)
	{
		return Bps * 8m / 1000000m;
	}

	public static decimal ToBytesPerSecondFromKbps(decimal Kbps)
	{
		// Uses decimal, 1000-based kilobits: 1 Kbps is 1000 bits, or 125 bytes, per second.
		// ToBytesPerSecondFromMbps likewise turns 8 Mbps into 1,000,000 bytes per second.
		return Kbps * 125m;
	}

	public static decimal ToBytesPerSecondFromMbps(decimal Mbps)
	{
		return Mbps * 125000m;
	}
}
