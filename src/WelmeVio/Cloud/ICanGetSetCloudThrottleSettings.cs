/*
 * Separates throttle settings into getter-only and setter-only interfaces, each pairing an upload
 * and download enable flag with an integer limit in bytes per second; ICloudSettings extends the
 * getter side.
 */
namespace WelmeVio.Cloud
{
    public interface ICanGetCloudThrottleSettings
    {
        bool UploadSpeedLimitEnabled { get; }
        bool DownloadSpeedLimitEnabled { get; }

        int UploadSpeedLimit_BytesPerSecond { get; }
        int DownloadSpeedLimit_BytesPerSecond { get; }
    }

    public interface ICanSetCloudThrottleSettings
    {
        bool UploadSpeedLimitEnabled { set; }
        bool DownloadSpeedLimitEnabled { set; }

        int UploadSpeedLimit_BytesPerSecond { set; }
        int DownloadSpeedLimit_BytesPerSecond { set; }
    }
}
