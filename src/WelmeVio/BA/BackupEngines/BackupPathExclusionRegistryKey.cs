/*
 * Names two registry keys for path exclusions: FilesNotToBackup (0) and FilesNotToSnapshot (1).
 */
using WelmeVio.BA.BackupSelections;
using System.Security.Principal;

namespace WelmeVio.BA.BackupEngines
{
    public enum BackupPathExclusionRegistryKey
    {
        FilesNotToBackup,
        FilesNotToSnapshot
    }
}
