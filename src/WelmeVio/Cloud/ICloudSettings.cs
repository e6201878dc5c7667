/*
 * Provider settings: inherited throttle getters, optional TCP connection limit, deletion batching
 * limits.
 */
namespace WelmeVio.Cloud
{
    public interface ICloudSettings : ICanGetCloudThrottleSettings
    {
        int? TcpConnectionLimitForBackup { get; }

        int DeleteObjectsBatchSize { get; }

        int MaxParallelChunkDeletions { get; }

        void LoadSettings();
    }
}
