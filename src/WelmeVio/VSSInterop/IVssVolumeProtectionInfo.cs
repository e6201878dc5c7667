/*
 * A volume's protection state: its level, whether it is offline for protection, any fault and its
 * failure status, and whether it has an unused diff area.
 */
namespace WelmeVio.VSSInterop
{
    public interface IVssVolumeProtectionInfo
    {
        VSS_PROTECTION_LEVEL ProtectionLevel { get; }

        bool VolumeIsOfflineForProtection { get; }

        VSS_PROTECTION_FAULT ProtectionFault { get; }

        long FailureStatus { get; }

        bool VolumeHasUnusedDiffArea { get; }

        ulong Reserved { get; }
    }
}
