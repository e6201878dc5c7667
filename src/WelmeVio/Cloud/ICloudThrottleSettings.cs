namespace WelmeVio.Cloud
{
    /// <summary>
    /// Throttle settings a destination both reads and writes (its settings page sets them, the
    /// uploads read them).
    /// </summary>
    public interface ICloudThrottleSettings : ICanGetCloudThrottleSettings, ICanSetCloudThrottleSettings
    {
        new bool UploadSpeedLimitEnabled { get; set; }
        new bool DownloadSpeedLimitEnabled { get; set; }
        new int UploadSpeedLimit_BytesPerSecond { get; set; }
        new int DownloadSpeedLimit_BytesPerSecond { get; set; }
    }
}
