using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Extensions;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Honeypot;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.Honeypot;

namespace WelmeVio.Ransomware.Rules
{
    /// <summary>
    /// Plants decoy honeypot folders under each user profile and, on later scans, validates and
    /// repairs them. Only validation results reach the returned result; creating a honeypot adds
    /// nothing to it.
    /// </summary>
    public class HoneypotRule : IRule
    {
        // These user names are created by Windows, and will (should) always be present in the C:\Users 
        // directory. We don't want to create honeypot files for these non-user users.
        private static readonly List<string> UserNamesToExclude = new List<string>
        {
            "Default" // In Windows 10, the user profile previously known as "Default User" is just "Default"
        };

        private readonly IHoneypotCreator honeypotCreator;
        private readonly IHoneypotValidator honeypotValidator;
        private readonly IUserDirectoryProvider userDirectoryProvider;
        private readonly ILoggingFacade loggingFacade;

        public HoneypotRule(
            IHoneypotCreator honeypotCreator,
            IHoneypotValidator honeypotValidator,
            IUserDirectoryProvider userDirectoryProvider,
            ILoggingFacade loggingFacade)
        {
            this.honeypotCreator = honeypotCreator;
            this.honeypotValidator = honeypotValidator;
            this.userDirectoryProvider = userDirectoryProvider;
            this.loggingFacade = loggingFacade;
        }

        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            RuleResult ruleResult = new RuleResult();

            string userRootDirectory = userDirectoryProvider.GetUserRootDirectory();
            // A null root yields an empty result rather than an error, so the scan carries on with
            // no honeypot findings.
            if (userRootDirectory == null)
            {
                // If there is no user root directory (which there always should be), don't bother
                return ruleResult;
            }

            // The cast throws if the runner was paired with a definition of another type.
            HoneypotRuleDefinition ruleDefinition = (HoneypotRuleDefinition)ruleRunner.RuleDefinition;

            // Get list of user profile directories excluding ones that are not user users (e.g. 'Default')
            List<string> userProfileDirectories = userDirectoryProvider.GetUserProfileDirectories(userRootDirectory)
                .Where(ShouldIncludeUserProfileDirectory)
                .ToList();

            loggingFacade.Log($"Honeypot user profile directories - {{ {string.Join(", ", userProfileDirectories)} }}");

            foreach (string userProfileDirectory in userProfileDirectories)
            {
                // One failing profile is logged and skipped so the others are still checked, but
                // cancellation must still end the whole rule.
                try
                {
                    ruleResult += CreateOrValidateHoneypot(ruleDefinition, userProfileDirectory, ruleRunner.CancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    loggingFacade.Log($"An unexpected error occurred while creating or validating a honeypot in '{userProfileDirectory}' - {exception}");
                }
            }

            return ruleResult;
        }

        private bool ShouldIncludeUserProfileDirectory(string userProfileDirectory)
        {
            string directoryName = Path.GetFileName(userProfileDirectory);
            // Only the last path segment is compared, ignoring case, so "default" and "DEFAULT"
            // are excluded too.
            return !UserNamesToExclude.Contains(directoryName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For each configured folder, validates the honeypot if its directory exists and creates
        /// it otherwise. A new honeypot contributes nothing to this scan's result.
        /// </summary>
        private RuleResult CreateOrValidateHoneypot(
            HoneypotRuleDefinition ruleDefinition,
            string userProfileDirectory,
            CancellationToken cancellationToken)
        {
            RuleResult ruleResult = new RuleResult();

            foreach (string honeypotDirectoryRelativePath in ruleDefinition.Folders)
            {
                // The profile, the relative folder and the honeypot name are joined, so each
                // profile gets one honeypot per configured folder.
                string honeypotDirectory = Path.Combine(Path.Combine(userProfileDirectory, honeypotDirectoryRelativePath), ruleDefinition.HoneypotName);

                if (Directory.Exists(honeypotDirectory))
                {
                    IRuleResult honeypotValidationResult = honeypotValidator.ValidateHoneypot(
                        ruleDefinition, honeypotDirectory, cancellationToken);

                    // For all validation issues except missing directory, we treat as a warning (via conversion
                    // from IRuleResult -> RuleResult). If the honeype also needs to be repaired, then attempt that.
                    if (honeypotValidationResult.RuleResultFlags.HasFlag(RuleResultFlags.HoneypotPendingRepair))
                    {
                        // The repair works from the suspicious files in the original validation
                        // result, so it must run before that result is replaced with warnings
                        // only.
                        RepairHoneypot(ruleDefinition, honeypotDirectory, honeypotValidationResult.SuspiciousFiles);
                        honeypotValidationResult = honeypotValidationResult.WarningMessages.ToRuleResult();
                    }

                    // The cast assumes the validator returns a RuleResult; any other IRuleResult
                    // implementation would throw here.
                    ruleResult += (RuleResult)honeypotValidationResult;
                }
                else
                {
                    honeypotCreator.CreateHoneypot(ruleDefinition, honeypotDirectory);
                }

                // The readme is written on every pass, for both new and existing honeypots, so a
                // deleted readme is restored.
                honeypotCreator.CreateHoneypotReadmeFile(honeypotDirectory);
            }

            return ruleResult;
        }

        [ExcludeFromCodeCoverage] // Needed as we delete all honeypot files and dir for a truly fresh honeypot state
        private void RepairHoneypot(
            HoneypotRuleDefinition ruleDefinition, string honeypotDirectory, List<IFileInfoAdapter> honeypotFiles)
        {
            // First, delete the files that were identified by the validator and track the number of files that were deleted
            int numFilesDeleted = DeleteHoneypotFiles(honeypotFiles);

            // Second, delete all files in the honeypot directory (including the known honeypot files already deleted above,
            // but that doesn't really matter all that much) in case there is another suspicious file present that was not
            // included in the honeypotFiles list -- if we did not do this step, when the honeypot is re-created in the next step,
            // there would already be more files than expected, which feels a bit incorrect in some way (and may result in a
            // mismatch between the number of files that we say we populated the honeypot folder with vs the number that it
            // actually contains).
            DeleteAllFiles(honeypotDirectory);

            // Finally, create new honeypot files in the directory in sufficient numbers so that the configured amount is present
            // -- for example, if before deleting honeypot files there were 3 files, and on the previous scan 2 suspicious files were
            // identified and should be removed, then we will need to  create 2 new honeypot files (3 - 2 + 2 = 3).
            int numHoneypotFilesBeforeDeletion = honeypotFiles.Count;
            // Counts only the listed files; a file that could not be deleted still counts as
            // remaining and lowers the number recreated.
            int numHoneypotFilesRemainingAfterDeletion = numHoneypotFilesBeforeDeletion - numFilesDeleted;
            // Example: 3 files per honeypot, 3 listed, 2 deleted, so 1 remains and 3 - 1 = 2 are
            // created.
            int numHoneypotFilesToCreate = ruleDefinition.NumberOfFilesPerHoneypot - numHoneypotFilesRemainingAfterDeletion;

            // For example, before deletion, we had 3 honeypot files, and on the previous scan, 3 suspicious files were identified,
            // which would leave us with 0 honeypot files after deletion. But if for whatever reason, we were unable to delete 1 of
            // those files, then there would be 1 file remaining (0 = 3 - 3 + 1), so in that case we obviously don't need to re-create
            // the honeypot. No, it's not that this is a real-life scenario ... it's more that we need to handle the possibility
            if (numHoneypotFilesToCreate <= 0)
            {
                loggingFacade.Log($"Not re-creating honeypot in '{honeypotDirectory}' -" +
                    $"numFilesPreviously={numHoneypotFilesBeforeDeletion}, numFilesDeleted={numFilesDeleted}, " +
                    $"numFilesRemaining={numHoneypotFilesRemainingAfterDeletion}, numFilesToCreate={numHoneypotFilesToCreate}");

                return;
            }

            honeypotCreator.CreateHoneypot(ruleDefinition, honeypotDirectory, numHoneypotFilesToCreate);
        }

        /// <summary>
        /// Returns how many listed files were actually removed. Files that throw IOException are
        /// logged and not counted; other exceptions propagate.
        /// </summary>
        [ExcludeFromCodeCoverage] // Difficult to test code that would not pass in a mock file that can throw on delete
        private int DeleteHoneypotFiles(List<IFileInfoAdapter> honeypotFiles)
        {
            int numFilesDeleted = 0;

            foreach (IFileInfoAdapter honeypotFile in honeypotFiles)
            {
                string honeypotFileFullName = honeypotFile.FullName;

                try
                {
                    File.Delete(honeypotFileFullName);
                    numFilesDeleted++;
                }
                catch (IOException ioException)
                {
                    loggingFacade.Log($"IOException when deleting honeypot file '{honeypotFileFullName}' - {ioException}");
                }
            }

            return numFilesDeleted;
        }

        [ExcludeFromCodeCoverage] // Difficult to test code that would not pass in a mock directory that can throw on getting file and directory
        private void DeleteAllFiles(string honeypotDirectory)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(honeypotDirectory);
            // Only top-level files are removed. Subdirectories are left, and GetFiles throws if
            // the directory is missing.
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (IOException ioException)
                {
                    loggingFacade.Log($"IOException when deleting file '{fileInfo.FullName}' - {ioException}");
                }
            }
        }
    }
}
