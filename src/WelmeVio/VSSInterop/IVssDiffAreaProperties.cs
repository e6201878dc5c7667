/*
 * Read-only view of a diff area: the volume it serves, the volume that hosts it, and its maximum,
 * allocated and used space as 64-bit values.
 */
namespace WelmeVio.VSSInterop
{
    public interface IVssDiffAreaProperties
    {
        string VolumeName { get; }

        string DiffAreaVolumeName { get; }

        long MaximumDiffSpace { get; }

        long AllocatedDiffSpace { get; }

        long UsedDiffSpace { get; }
    }
}
