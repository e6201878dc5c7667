/*
 * Exposes a settable FullVSSMode flag for engines doing VSS backups.
 */
namespace WelmeVio.BA.BackupEngines
{
    public interface IDoVSSBackup
    {
        bool FullVSSMode { get; set; }
    }
}
