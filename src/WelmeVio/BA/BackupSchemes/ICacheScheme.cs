/*
 * A scheme that can hand out its BackupCache.
 */
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.BackupSchemes
{
    public interface ICacheScheme
    {
        BackupCache GetBackupCache();
    }
}
