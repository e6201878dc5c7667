using System;

namespace WelmeVio.BackupEncryption.Destination
{
    /// <summary>
    /// A destination whose encrypted backups can be re-encrypted under a new password: the change
    /// itself (reporting progress), whether it must run in the executor process (admin rights),
    /// and the clean-up once the new password is saved in the job.
    /// </summary>
    public interface ICanChangeBackupEncryptionPassword
    {
        void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword);

        bool RequiresExecutorToChangeEncryptionPassword { get; }

        void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir);
    }
}
