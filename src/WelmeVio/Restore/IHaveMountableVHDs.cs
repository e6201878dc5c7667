/*
 * Contract for mounting and unmounting VHDs with force flags and a mounted-state query.
 */
namespace WelmeVio.Restore
{
    public interface IHaveMountableVHDs
    {
        void Mount(bool forceMountVHDs);
        void Unmount(bool forceUnmountVHDs);
        bool IsMounted { get; }
        bool MountAllVHDsRegardlessOfSelections { get; set; }
    }
}
