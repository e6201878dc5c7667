/*
 * Contract for asynchronously checking whether the backup a BackupSummary describes is present.
 */
using WelmeVio.FileCatalogue.BackupManagement;
using System.Threading.Tasks;

namespace WelmeVio.FileCatalogue
{
    public interface ICanValidateBackupPresence
    {
        Task<BackupPresenceCheckResult> ValidateBackupPresence(BackupSummary backupSummary);
    }
}
