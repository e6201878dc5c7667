using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.Ransomware.Common.Extensions;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.Facades.Backup;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.LastBackup;

namespace WelmeVio.Ransomware.Rules
{
    /// <summary>
    /// The last backup rule.
    /// 
    /// This rule analyzes the files of the last backup to look for replaced or modified files.
    /// A high percentage of replaced or modified files indicates a possible attack since normal usage
    /// doesn't replace large number of files randomly.
    /// </summary>
    public class LastBackupRule : IRule
    {
        private readonly IBackupFacade backupFacade;
        private readonly ILoggingFacade loggingFacade;

        public LastBackupRule(IBackupFacade backupFacade, ILoggingFacade loggingFacade)
        {
            this.backupFacade = backupFacade;
            this.loggingFacade = loggingFacade;
        }

        /// <summary>
        /// Runs the rule by scanning the files of the last backup looking for suspect files.
        /// </summary>
        /// <param name="ruleRunner">The rule runner.</param>
        /// <returns>Result of the rule including any suspicious files and warnings.</returns>
        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            var suspiciousFiles = new List<IFileInfoAdapter>();
            var warningMessages = new List<string>();

            var ruleDefinition = (LastBackupRuleDefinition)ruleRunner.RuleDefinition;

            // Each entry maps a job id to the file list from that job's last backup.
            foreach (var jobInfo in this.backupFacade.GetLastBackupInfo(ruleRunner.Options.JobId))
            {
                // Filter out files that don't match the extension in the rule
                var jobInfoList = jobInfo.Value
                    .Where(f => ruleDefinition.Extensions.Any(e => new FileInfoAdapter(f.Path).Name.HasExtension(e)))
                    .ToList();

                // If there are no files, skip to the next backup list
                if (!jobInfoList.Any())
                {
                    this.loggingFacade.Log($"Skipping scan of backup job {jobInfo.Key} as there are no files matching listed extensions");
                    continue;
                }

                // Both checks run on the same extension-filtered list, so the percentages refer
                // only to files with matching extensions.
                ValidateBackup(ruleDefinition, jobInfo.Key, jobInfoList, suspiciousFiles, warningMessages);
            }

            return new RuleResult(suspiciousFiles, warningMessages);
        }

        /// <summary>
        /// Validates the backup job and adds any suspicious files to the supplied list.
        /// </summary>
        /// <param name="ruleDefinition">Rule definition to use for validation.</param>
        /// <param name="jobId">Backup job id.</param>
        /// <param name="backupFiles">Backup list of files.</param>
        /// <param name="suspiciousFiles">Any suspicious files (i.e. files that matched criteria) will be added to this list.</param>
        /// <param name="warningMessages">Any warnings will be added to this list.</param>
        private void ValidateBackup(LastBackupRuleDefinition ruleDefinition, int jobId, List<BackupFileInfo> backupFiles, List<IFileInfoAdapter> suspiciousFiles, List<string> warningMessages)
        {
            // Results are appended without removing duplicates, so one file can be reported by
            // both checks.
            suspiciousFiles.AddRange(ValidateNumberOfReplacedFiles(ruleDefinition, jobId, backupFiles, warningMessages));
            suspiciousFiles.AddRange(ValidateNumberOfModifiedFiles(ruleDefinition, jobId, backupFiles, warningMessages));
        }

        /// <summary>
        /// Check whether the last backup has too many replaced files.
        /// A replaced file is a deleted file for which a file with the same base name and a suffix exists in its directory.
        /// </summary>
        /// <param name="ruleDefinition">Rule definition to use for validation.</param>
        /// <param name="jobId">Backup job id.</param>
        /// <param name="backupFiles">Backup list of files.</param>
        /// <param name="warningMessages">Any warnings will be added to this list.</param>
        /// <returns>The replaced files if the threshold is exceeded, otherwise an empty list.</returns>
        private List<IFileInfoAdapter> ValidateNumberOfReplacedFiles(LastBackupRuleDefinition ruleDefinition, int jobId, List<BackupFileInfo> backupFiles, List<string> warningMessages)
        {
            // First get the deleted files which is the files that are missing
            var deletedBackupFiles = backupFiles.Where(f => !f.Exists).ToList();

            if (!deletedBackupFiles.Any())
            {
                this.loggingFacade.Log($"Backup job {jobId} has no deleted files");

                return new List<IFileInfoAdapter>();
            }

            var replacedFiles = GetReplacedFiles(deletedBackupFiles, jobId);

            // Integer percentage truncates: 3 replacements for 4 deleted files gives 75. The count
            // is of matching current files, not deleted ones, so it can exceed 100 when several
            // files share a base name.
            var replacedPercentage = replacedFiles.Count * 100 / deletedBackupFiles.Count;

            // The threshold must be exceeded, not just reached, for a warning.
            if (replacedPercentage <= ruleDefinition.ReplacedFilePercentageThreshold)
            {
                this.loggingFacade.Log($"Backup job {jobId} has {replacedPercentage}% of deleted files replaced which is below the threshold of {ruleDefinition.ReplacedFilePercentageThreshold}%");

                return new List<IFileInfoAdapter>();
            }

            warningMessages.Add($"Backup job {jobId} has {replacedPercentage}% of deleted files replaced which exceeds the threshold of { ruleDefinition.ReplacedFilePercentageThreshold }%");

            return replacedFiles;
        }

        /// <summary>
        /// Returns a list of files in the directories of the deleted files whose names start with the base name of a deleted file.
        /// </summary>
        /// <param name="deletedFiles">Backup files that no longer exist.</param>
        /// <param name="jobId">Backup job id.</param>
        /// <returns>List of files that replace the deleted files.</returns>
        private List<IFileInfoAdapter> GetReplacedFiles(List<BackupFileInfo> deletedFiles, int jobId)
        {
            var replacedFiles = new List<IFileInfoAdapter>();

            // First group by directory to minimize disk scans
            var datesByDirectory = deletedFiles.GroupBy(f => Path.GetDirectoryName(f.Path));
            foreach (var dateByDirectory in datesByDirectory)
            {
                // Deleted files whose directory is gone are skipped; they still count in the
                // denominator.
                var directoryInfo = new DirectoryInfo(dateByDirectory.Key);
                if (!directoryInfo.Exists)
                {
                    this.loggingFacade.Log($"Directory '{directoryInfo}' in backup job {jobId} no longer exists");
                    continue;
                }

                // Enumerated once per directory and reused for every deleted file in it.
                var filesInDirectory = directoryInfo.EnumerateFiles().ToFileInfoAdapterList();

                // Go over each deleted file and check the current directory files to see if there's a match
                foreach (var deletedFile in dateByDirectory)
                {
                    replacedFiles.AddRange(GetReplacedFilesInDirectory(deletedFile.Path, filesInDirectory));
                }
            }

            return replacedFiles;
        }

        private IEnumerable<IFileInfoAdapter> GetReplacedFilesInDirectory(string filePath, IEnumerable<IFileInfoAdapter> filesInDirectory)
        {
            // Matches names that start with the deleted file's base name followed by a dot, such
            // as "report.docx.locked" for a deleted "report.docx", depending on what
            // GetBaseFileName returns. The comparison is culture-sensitive and case-sensitive.
            return filesInDirectory.Where(f =>
                f.Name.StartsWith($"{FileExtensions.GetBaseFileName(filePath)}."));
        }

        /// <summary>
        /// Check whether the last backup has too many modified files.
        /// </summary>
        /// <param name="ruleDefinition">Rule definition to use for validation.</param>
        /// <param name="jobId">Backup job id.</param>
        /// <param name="backupFiles">Backup list of files.</param>
        /// <param name="warningMessages">Any warnings will be added to this list.</param>
        /// <returns>The modified files if the threshold is exceeded, otherwise an empty list.</returns>
        private List<IFileInfoAdapter> ValidateNumberOfModifiedFiles(LastBackupRuleDefinition ruleDefinition, int jobId, List<BackupFileInfo> backupFiles, List<string> warningMessages)
        {
            var modifiedFiles = backupFiles
                .Where(f => f.IsModified)
                .Select(f => new FileInfoAdapter(f.Path))
                .ToFileInfoAdapterList();

            // The caller ensures backupFiles is non-empty, so this division cannot be by zero.
            // Integer division truncates, for example 5 of 8 gives 62.
            var modifiedPercentage = modifiedFiles.Count * 100 / backupFiles.Count;

            if (modifiedPercentage <= ruleDefinition.ModifiedFilePercentageThreshold)
            {
                this.loggingFacade.Log($"Backup job {jobId} has {modifiedPercentage}% of files modified which is below the threshold of {ruleDefinition.ModifiedFilePercentageThreshold}%");

                return new List<IFileInfoAdapter>();
            }

            warningMessages.Add($"Backup job {jobId} has {modifiedPercentage}% of files modified which exceeds the threshold of {ruleDefinition.ModifiedFilePercentageThreshold}%");

            return modifiedFiles;
        }
    }
}
