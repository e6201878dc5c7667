/*
 * Identifies a Ralledex file system by numeric Id, storage location and mount point.
 */
namespace WelmeVio.Ralledex.Api
{
    public interface IFsId
    {
        int Id { get; set; }
        string Location { get; set; }

        string MountPoint { get; set; }

        bool IsValid { get; }

        bool SameId(IFsId other);
    }
}
