using System;
using System.IO;
using System.Linq;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Tells whether a backup is still held in a destination folder. An imaging backup lies in
    /// &lt;destination&gt;\&lt;machine&gt;\&lt;job key&gt;\&lt;revision&gt;, the revision being the
    /// execution's sequence number, and holds the disk images (.vhdx) there.
    /// </summary>
    public static class ValidateBackupPresenceHelper
    {
        public static BackupPresenceCheckResult ValidateBackupPresence(string destinationPath, BackupSummary backupSummary, string sequenceNumber)
        {
            if (string.IsNullOrEmpty(destinationPath) || !Directory.Exists(destinationPath))
            {
                return new BackupPresenceCheckResult(BackupPresenceCheckCode.LocationNotPresentOrInaccessible, destinationPath);
            }
            if (backupSummary == null || string.IsNullOrEmpty(sequenceNumber)
                || string.IsNullOrEmpty(backupSummary.MachineName) || string.IsNullOrEmpty(backupSummary.JobKey))
            {
                return BackupPresenceCheckResult.WithCode(BackupPresenceCheckCode.BackupNotFound);
            }
            try
            {
                string revisionFolder = System.IO.Path.Combine(destinationPath, backupSummary.MachineName, backupSummary.JobKey, sequenceNumber);
                bool found = Directory.Exists(revisionFolder)
                    && Directory.EnumerateFiles(revisionFolder, "*.vhdx", SearchOption.TopDirectoryOnly).Any();
                return BackupPresenceCheckResult.WithCode(found ? BackupPresenceCheckCode.OK : BackupPresenceCheckCode.BackupNotFound);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return new BackupPresenceCheckResult(BackupPresenceCheckCode.LocationNotPresentOrInaccessible, e.Message);
            }
        }

        /// <summary>
        /// The sequence number of an execution key "job.sequence" ("1.15" gives "15"); null where
        /// the key has no dot.
        /// </summary>
        public static string GetSequenceNumber(this string executionKey)
        {
            string[] executionKeyParts = executionKey?.Split('.');
            if (executionKeyParts == null || executionKeyParts.Length < 2)
            {
                return null;
            }
            return executionKeyParts[1];
        }
    }
}
