/*
 * Describes reading a volume's file system name and turning on NTFS compression.
 */
namespace WelmeVio.Ransomware.Facades.Volume
{
    public interface IVolumeFacade
    {
        string GetVolumeFileSystem(string volume);

        void EnableNtfsCompression(string directory);
    }
}
