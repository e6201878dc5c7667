using System;

namespace WelmeVio.BackupEncryption.CBFS
{
    /// <summary>
    /// Opens and closes encrypted backup folders through the CBFS Connect driver and changes the
    /// password they are encrypted with.
    /// </summary>
    public interface IBackupEncryptionManager
    {
        /// <summary>
        /// Opens the encrypted folder with the password; the handler names the folder that shows
        /// the clear data.
        /// </summary>
        ICBFSConnectHandler AcquireHandler(string backupDirectory, string password, bool readOnly, bool createIfMissing, bool exclusive);

        void ReleaseHandler(ICBFSConnectHandler handler);

        void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword);

        void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir);
    }
}
