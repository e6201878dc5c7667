/*
 * An iSCSI scheme that is also file based, plus a read-only UseBackupPath flag.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.ISCSI
{
    public interface IISCSISchemeForImaging : IISCSIScheme, IFileBasedScheme
    {
        bool UseBackupPath { get;  }
    }
}
