/*
 * Removes honeypot folders from each user profile and reports whether any were removed. RunRule
 * gets the user root directory and lists its profile directories. For each profile,
 * DeleteHoneypotsInUserProfile deletes the folder named HoneypotName under each of the rule
 * definition's configured folders. When at least one deletion succeeds the result carries
 * HoneypotPendingCreation; otherwise it is an empty RuleResult.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileSystem;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Ransomware.RuleDefinitions.Honeypot;

namespace WelmeVio.Ransomware.Rules
{
    public class HoneypotCleanupRule : IRule
    {
        private readonly IUserDirectoryProvider userDirectoryProvider;
        private readonly ILoggingFacade loggingFacade;

        public HoneypotCleanupRule(IUserDirectoryProvider userDirectoryProvider, ILoggingFacade loggingFacade)
        {
            this.userDirectoryProvider = userDirectoryProvider;
            this.loggingFacade = loggingFacade;
        }

        /// <summary>
        /// Rule to indicate state of whether honeypots are present.
        /// </summary>
        /// <param name="ruleRunner">Processes the files based on the configuration specified and returns a result indicating a list of files of interest.</param>
        /// <returns>Result of the rule including any warnings as callouts to the UI.</returns>
        public IRuleResult RunRule(IRuleRunner ruleRunner)
        {
            var ruleResult = new RuleResult();

            var rootUserDirectory = userDirectoryProvider.GetUserRootDirectory();
            // With no root directory nothing is scanned, and the result is returned with no flags.
            if (rootUserDirectory == null)
            {
                return ruleResult;
            }

            var ruleDefinition = (HoneypotRuleDefinition)ruleRunner.RuleDefinition;

            var userProfileDirectories = userDirectoryProvider.GetUserProfileDirectories(rootUserDirectory);

            loggingFacade.Log($"Honeypot user profile directories - {{ {string.Join(", ", userProfileDirectories)} }}");

            var deletedHoneypots = false;

            foreach (var userProfileDirectory in userProfileDirectories)
            {
                // The non-short-circuit |= still calls the delete for every profile after one has
                // returned true.
                deletedHoneypots |= DeleteHoneypotsInUserProfile(ruleDefinition, userProfileDirectory);
            }

            if (deletedHoneypots)
            {
                ruleResult.RuleResultFlags |= RuleResultFlags.HoneypotPendingCreation;
            }

            return ruleResult;
        }

        [ExcludeFromCodeCoverage]
        private bool DeleteHoneypotsInUserProfile(HoneypotRuleDefinition ruleDefinition, string userProfileDirectory)
        {
            var deletedHoneypots = false;

            foreach (var dir in ruleDefinition.Folders)
            {
                // For profile P, folder F and honeypot name H this gives P\F\H.
                var honeypotPath = Path.Combine(Path.Combine(userProfileDirectory, dir), ruleDefinition.HoneypotName);
                try
                {
                    if (Directory.Exists(honeypotPath))
                    {
                        // The recursive delete removes the folder together with its contents; a
                        // failure on one path is logged and the loop moves on to the next folder.
                        Directory.Delete(honeypotPath, true);
                        deletedHoneypots = true;
                    }
                }
                catch (Exception ex)
                {
                    loggingFacade.Log($"Unable to delete honeypot in directory '{honeypotPath}' - {ex}");
                }
            }

            return deletedHoneypots;
        }
    }
}
