/*
 * Supplies Amazon cloud throttle and deletion settings. Speed limits and the TCP connection limit
 * are forwarded from a CloudSettings instance that is loaded in the constructor and reloaded on
 * each LoadSettings call. The two deletion values are looked up in the registry-only config on
 * every property access, with 1000 and 20 passed as defaults.
 */
using WelmeVio.Config;
namespace WelmeVio.Cloud;

class AmazonCloudSettings : ICloudSettings, ICanGetCloudThrottleSettings
{
    readonly CloudSettings cloudSettings = new CloudSettings();

    public AmazonCloudSettings()
    {
        LoadSettings();
    }

    public void LoadSettings()
    {
        this.cloudSettings.LoadSettings();
    }

    public bool UploadSpeedLimitEnabled => this.cloudSettings.UploadSpeedLimitEnabled;

    public bool DownloadSpeedLimitEnabled => this.cloudSettings.DownloadSpeedLimitEnabled;

    public int UploadSpeedLimit_BytesPerSecond => this.cloudSettings.UploadSpeedLimit_BytesPerSecond;

    public int DownloadSpeedLimit_BytesPerSecond => this.cloudSettings.DownloadSpeedLimit_BytesPerSecond;

    public int? TcpConnectionLimitForBackup => this.cloudSettings.TcpConnectionLimitForBackup;

    public int DeleteObjectsBatchSize =>
        ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("",
            "AmazonCloudSettingsDeleteObjectsBatchSize", 1000);

    public int MaxParallelChunkDeletions =>
        ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("",
            "AmazonCloudSettingsMaxParallelChunkDeletions", 20);
}
