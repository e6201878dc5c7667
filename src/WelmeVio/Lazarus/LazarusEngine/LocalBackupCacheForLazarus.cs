/*
 * Backup cache for Lazarus destinations that frees space by deleting the oldest revisions of the
 * backup chains held by an ILazarusBackupInfoForCache. TrimBackupChainAccordingToScheme cuts the
 * total down to the scheme's maximum chain length, while ForceFreeSpace deletes revisions until
 * free space exceeds the amount required. Both paths go through RemoveOldestBackup, which takes
 * the first revision of the first chain, saves the updated chain info and then deletes that
 * revision's files, recording the outcome in the inherited success and failure lists. Only
 * reverse-incremental schemes (a single kept chain) are handled; any other scheme throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.Serialization;
using System.IO;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Config;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Lazarus.LazarusEngine
{
    /// <summary>
    /// Backup cache that trims backup chains and frees space at the backup location.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Irregular)]
    public class LocalBackupCacheForLazarus : LocalBackupCache
    {
		#region NonSerializedFields
		
		/// <summary>
		/// Supplies the chains, scheme and file locations. The cleanup code removes revisions and
		/// chains from its BackupChains list in place.
		/// </summary>
		[NonSetting]
        private ILazarusBackupInfoForCache lazarusBackupInfo;
		
		#endregion

        #region Contructors
        
        /// <summary>
        /// Directory is set from the backup base directory before chains and scheme are checked. A
        /// null info, chains list or scheme each throws ArgumentNullException, checked in that
        /// order.
        /// </summary>
        public LocalBackupCacheForLazarus(ILazarusBackupInfoForCache lazarusBackupInfo)
            : base(new BackupCache())
        {
            if (lazarusBackupInfo == null)
            {
                throw new ArgumentNullException("lazarusBackupInfo");
            }
            this.lazarusBackupInfo = lazarusBackupInfo;
            this.Directory = lazarusBackupInfo.BackupBaseDirectory.LogicalPath;
            
            if (lazarusBackupInfo.BackupChains == null)
            {
                throw new ArgumentNullException("BackupChains");
            }
            
            if (lazarusBackupInfo.BackupScheme == null)
            {
                throw new ArgumentNullException("BackupScheme");
            }
        }

        private LocalBackupCacheForLazarus(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        public override long CriticalSpaceToLeave_DuringProcess
        {
            get
            {
                // The base value in bytes is turned into whole megabytes (integer division
                // truncates) and used as the default for the LazarusSpaceToLeave_MB registry
                // value, then converted back to bytes. A 1,610,612,736-byte base gives 1536 MB.
                var defaultValueMB = (ulong)base.CriticalSpaceToLeave_DuringProcess / 1024 / 1024;
                var valueMB = ConfigHelper.RegistryOnly.GetPropertyAsULong("", "LazarusSpaceToLeave_MB", defaultValueMB);
                return (long)valueMB * 1024 * 1024;
            }
        }

        public void ReportSuccessfullyDeletedBackup(string backupDescription)
        {
            // Records the description in the base class's successfully-deleted list.
            this.successfullyDeleted.Add(backupDescription);
        }

        public void ReportUnsuccessfullyDeletedBackup(string backupDescription, IList<string> errors)
        {
            // Records the backup once and adds one report line per error, formatted as
            // "description: error".
            this.unsuccessfullyDeleted.Add(backupDescription);
            foreach (var error in errors)
            {
                this.unsuccessfullyDeletedReport.Add(string.Format(@"{0}: {1}", backupDescription, error));
            }
        }

        public void TrimBackupChainAccordingToScheme(bool invokedBeforeBackup)
        {
            var scheme = this.lazarusBackupInfo.BackupScheme;

            // With no chains, nothing is trimmed and only a debug message is logged.
            if (lazarusBackupInfo.BackupChains.Count == 0 || scheme == null)
            {
                LoggingHelper.LogDebug(this, "Problem with chain/scheme - avoiding chain cleanup");
                return;
            }

            if (this.GetKeepOneChain())
            {
                var totalNumberOfBackups = this.GetTotalNumberOfBackups();

                // For example, 12 backups with MaxChainLength 10 means deleting 2. A zero or
                // negative count means the loop below never runs.
                var backupsToDelete = totalNumberOfBackups - scheme.MaxChainLength;

                if (invokedBeforeBackup)
                {
                    // Before a backup one extra revision is removed, so the backup about to be
                    // made brings the total back to MaxChainLength: 12 and 10 give 3 deletions.
                    backupsToDelete++;
                }

                while (backupsToDelete > 0)
                {
                    // Each call removes at most one revision. Once the chains are empty it returns
                    // without doing anything, so the loop just counts down.
                    this.RemoveOldestBackup(this.lazarusBackupInfo.BackupChains);
                    backupsToDelete--;
                }
            }
            else
            {
                throw new NotSupportedException("Only keeping one backup chain is supported.");
            }
        }

        protected override bool ForceFreeSpace(ulong freeSpaceRequired)
        {
            var scheme = this.lazarusBackupInfo.BackupScheme;

            if (lazarusBackupInfo.BackupChains.Count == 0 || scheme == null)
            {
                LoggingHelper.LogDebug(this, "Problem with chain/scheme - avoiding chain cleanup");
                return false;
            }

            var schemeOfAdjustableHistory = this.lazarusBackupInfo.BackupSchemeOfAdjustableHistory;

            // The minimum kept is the smaller of MaxChainLength and the adjustable history's
            // BackupsToKeepAtLeast, when such a scheme is available.
            int backupsToKeepAtLeast = (schemeOfAdjustableHistory == null) ? scheme.MaxChainLength : Math.Min(scheme.MaxChainLength, schemeOfAdjustableHistory.BackupsToKeepAtLeast);

            if (false == this.GetKeepOneChain())
            {
                throw new NotSupportedException("Only keeping one backup chain is supported.");
            }

            // the oldest backup (not the chain) is not to be deleted - we want one full backup
            backupsToKeepAtLeast--;

            // The count kept can never exceed the revisions in the last chain. For example, with
            // MaxChainLength 10 and BackupsToKeepAtLeast 5 the value goes 5, then 4, then 3 if the
            // last chain has 3 revisions; with 8 backups in total, up to 5 may be deleted.
            backupsToKeepAtLeast = Math.Min(backupsToKeepAtLeast, this.lazarusBackupInfo.BackupChains.Last().BackupRevisions.Count);

            var freeSpaceAvailable = true;
            var totalNumberOfBackups = this.GetTotalNumberOfBackups();

            var numberOfBackupsToDelete = totalNumberOfBackups - backupsToKeepAtLeast;

            // Free space is measured before each deletion, and the loop stops as soon as it is
            // strictly greater than the amount required.
            for (int i = numberOfBackupsToDelete; i > 0; i--)
            {
                var freeSpace = this.GetFreeSpace();
                string logText = string.Format("Free: {0};", SimpleByteSizeFormatter.FormatSize(freeSpace))
                               + string.Format(" Required: {0}; ", SimpleByteSizeFormatter.FormatSize(freeSpaceRequired))
                               + string.Format(" Total, Keep: {0}, {1};", totalNumberOfBackups, backupsToKeepAtLeast)
                               + string.Format(" Index: {0}", i);

                LoggingHelper.LogVerbose(this, () => logText);

                freeSpaceAvailable = freeSpace > freeSpaceRequired;

                if (freeSpaceAvailable)
                {
                    break;
                }

                // Logged at debug level only when a deletion follows.
                base.LogDebug(logText);
                this.RemoveOldestBackup(this.lazarusBackupInfo.BackupChains);
            }

            return freeSpaceAvailable;
        }

        private int GetTotalNumberOfBackups()
        {
            int totalNumberOfBackups = 0;

            foreach (var bci in this.lazarusBackupInfo.BackupChains)
            {
                totalNumberOfBackups += bci.BackupRevisions.Count;
            }

            return totalNumberOfBackups;
        }

        /// <summary>
        /// True only when the reverse-incremental scheme exists and has ReverseIncremental set;
        /// both cleanup paths throw NotSupportedException otherwise.
        /// </summary>
        private bool GetKeepOneChain()
        {
            var keepOneChain = false;
            var schemeWithReverseIncremental = this.lazarusBackupInfo.BackupSchemeWithReverseIncremental;

            if (schemeWithReverseIncremental != null && schemeWithReverseIncremental.ReverseIncremental)
            {
                keepOneChain = true;
            }

            return keepOneChain;
        }

        private void RemoveOldestBackup(IList<BackupChainInfo> backupChains)
        {
            if (backupChains == null)
            {
                throw new ArgumentNullException("backupChains");
            }
            if (backupChains.Count == 0)
            {
                return;
            }

            // The backup is paused for the whole removal; the finally block resumes it even if
            // saving or deleting throws.
            LazarusHelper.Instance.PauseBackupWhileRemovingOldBackups(true);
            try
            {
                // The first chain, and the first revision in it, are taken as the oldest.
                BackupChainInfo chain = backupChains.First();
                if (chain.BackupRevisions.Count != 0)
                {
                    // delete oldest revision from this chain
                    int oldestRevisionInThisChain = chain.BackupRevisions.First();
                    chain.BackupRevisions.RemoveAt(0);          // remove oldest revision from chain before reporting delete

                    try
                    {
                        this.lazarusBackupInfo.SaveBackupChainInfo(chain);                               // save the BackupChainInfo before deleting the revision

                        var revisionFiles = this.lazarusBackupInfo.GetRevisionFiles(oldestRevisionInThisChain);

                        this.DeleteBackupFiles(oldestRevisionInThisChain, revisionFiles);
                    }
                    catch (Exception e)
                    {
                        // The revision has already been removed from the saved chain info, so when
                        // its files fail to delete it is only logged and never retried.
                        LoggingHelper.LogError(e, string.Format("Unable to delete files for revision: {0}", oldestRevisionInThisChain));
                    }   
                }

                // A chain left with no revisions is removed from the list, including one that was
                // already empty, so later calls move on to the next chain.
                if (chain.BackupRevisions.Count == 0)
                {
                    //delete the chain since we have removed all the revisions
                    backupChains.RemoveAt(0);
                }
            }
            finally
            {
                LazarusHelper.Instance.PauseBackupWhileRemovingOldBackups(false);
            }
        }

        private void DeleteBackupFiles(int revision, IEnumerable<string> filesAndFolders)
        {
            LoggingHelper.LogDebug(this, string.Format("Removing revision: {0} from the cache...", revision));

            var success = true;
            var unsuccessfulDeletionReport = new List<string>();
            var backupJobIdListAsString = string.Empty;
            // The description is the start time from the revision's local catalogue, taken from
            // the last summary if there are several. Without that file it is "Backup#" and the
            // revision number, for example Backup#7.
            var localCatalogueFileNameForRevision = this.lazarusBackupInfo.GetLocalCatalogueFile(revision);

            if (File.Exists(localCatalogueFileNameForRevision))
            {
                foreach (var backupSummary in BackupSummary.FromFileCatalogue(Path.FromString(localCatalogueFileNameForRevision)))
                {
                    backupJobIdListAsString = backupSummary.StartTime.ToString();
                }
            }
            else
            {
                backupJobIdListAsString = string.Format("Backup#{0}", revision);
            }

            var directoriesToDelete = new List<string>();
            foreach (var path in filesAndFolders)
            {
                try
                {
                    // Directories are collected and deleted only after all files, so that files
                    // inside them are gone first.
                    if (System.IO.Directory.Exists(path))
                    {
                        directoriesToDelete.Add(path);
                    }
                    else
                    {
                        LoggingHelper.LogVerbose(this, () => string.Format("Removing file '{0}'", path));
                        System.IO.File.Delete(path);
                    }
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e, string.Format("Failed deleting '{0}'", path));
                    success = false;
                    unsuccessfulDeletionReport.Add(this.ComposeErrorMessageWhileDeletingBackup(path, e));
                }
            }

            foreach (var directoryPath in directoriesToDelete)
            {
                LoggingHelper.LogVerbose(this, () => string.Format("Removing directory '{0}'", directoryPath));
                try
                {
                    // Directory.Delete without the recursive flag throws if the directory is not
                    // empty. Such failures are logged but do not count against success.
                    System.IO.Directory.Delete(directoryPath);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e, string.Format("Failed deleting '{0}'", directoryPath));
                }
            }

            // Only file deletion failures decide which list the revision is reported in.
            if (success)
            {
                this.ReportSuccessfullyDeletedBackup(backupJobIdListAsString);
            }
            else
            {
                this.ReportUnsuccessfullyDeletedBackup(backupJobIdListAsString, unsuccessfulDeletionReport);
            }
        }

        protected override IList<CacheFileInfo> GetBackupFilesByDate()
        {
            // Cleanup here works from lazarusBackupInfo.BackupChains, and this override supplies
            // no files.
            return new List<CacheFileInfo>();
        }
    }
}
