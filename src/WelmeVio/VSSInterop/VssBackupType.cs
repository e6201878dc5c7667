/*
 * Backup kinds with explicit values; UNDEFINED is zero, so an unset field reads as undefined.
 */
namespace WelmeVio.VSSInterop
{
    public enum VssBackupType
    {
        VSS_BT_UNDEFINED = 0,
        VSS_BT_FULL = 1,
        VSS_BT_INCREMENTAL = 2,
        VSS_BT_DIFFERENTIAL = 3,
        VSS_BT_LOG = 4,
        VSS_BT_COPY = 5,
        VSS_BT_OTHER = 6
    }
}
