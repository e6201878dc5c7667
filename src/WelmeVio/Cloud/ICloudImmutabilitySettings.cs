namespace WelmeVio.Cloud
{
    /// <summary>
    /// Immutability settings a destination both reads and writes.
    /// </summary>
    public interface ICloudImmutabilitySettings : ICanGetCloudImmutabilitySettings, ICanSetCloudImmutabilitySettings
    {
        new bool IsImmutabilityEnabled { get; set; }
        new uint? ImmutabilityRetentionDays { get; set; }
    }
}
