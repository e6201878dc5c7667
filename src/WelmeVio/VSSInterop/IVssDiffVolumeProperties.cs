/*
 * Describes a volume that can host diff areas, with its name, display name, and free and total
 * space.
 */
namespace WelmeVio.VSSInterop
{
    public interface IVssDiffVolumeProperties
    {
        string VolumeName { get; }

        string VolumeDisplayName { get; }

        long VolumeFreeSpace { get; }

        long VolumeTotalSpace { get; }
    }
}
