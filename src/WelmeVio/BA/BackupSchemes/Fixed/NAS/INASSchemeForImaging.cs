/*
 * A NAS scheme that is also file based, plus a read-only UseBackupPath flag.
 */
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupSchemes.Fixed.NAS
{
    public interface INASSchemeForImaging : INASScheme, IFileBasedScheme
    {
        bool UseBackupPath { get;  }
    }
}
