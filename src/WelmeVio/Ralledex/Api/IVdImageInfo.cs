/*
 * Read-only view of one virtual disk image: its owning file system, size, sector size, connection,
 * access and Windows disk details.
 */
namespace WelmeVio.Ralledex.Api
{
    public interface IVdImageInfo
    {
        IFsId FsId { get; }
        string Name { get; }
        ulong Capacity { get; }
        VdSectorSize SectorSize { get; }
        bool IsConnected { get; }
        AccessMode AccessMode { get; }
        bool IsRemovable { get; }

        string WindowsDiskName { get; }

        string VolumeId { get; }

        int WindowsDiskNumber { get; }

        
    }
}
