/*
 * Volume protection: read or set a volume's protection level, clear a protection fault, and delete
 * unused diff areas on a storage volume; unlike IVssSnapshotMgmt it does not extend IDisposable.
 */
namespace WelmeVio.VSSInterop
{
    public interface IVssSnapshotMgmt3
    {
        void DeleteUnusedDiffAreas( string diffAreaVolumeName );

        IVssVolumeProtectionInfo GetVolumeProtectLevel( string volumeName );

        void SetVolumeProtectLevel( string volumeName, VSS_PROTECTION_LEVEL protectionLevel );

        void ClearVolumeProtectFault( string volumeName );
    }
}
