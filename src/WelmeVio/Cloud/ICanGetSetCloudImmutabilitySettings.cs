/*
 * Splits immutability settings into a read-only and a write-only interface; retention days are
 * nullable, so the value may be absent.
 */
namespace WelmeVio.Cloud
{
    public interface ICanGetCloudImmutabilitySettings
    {
        bool IsImmutabilityEnabled { get; }

        uint? ImmutabilityRetentionDays { get; }
    }

    public interface ICanSetCloudImmutabilitySettings
    {
        bool IsImmutabilityEnabled { set; }

        uint? ImmutabilityRetentionDays { set; }
    }
}
