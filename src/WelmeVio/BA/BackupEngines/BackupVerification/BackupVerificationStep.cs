/*
 * Runs the restore-test verification of a backup in one of three modes picked by the step command.
 * A setup pass only registers the verification activity, and a skip pass marks that activity as
 * skipped. Any other pass builds a restore test manager from the catalogue, the destination
 * password and the execution key, gives it any Exchange file paths, and returns its report
 * section. Each return is preceded by the end-logging call that pairs with the start-logging call,
 * and only a full run can return a non-null section.
 */
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.BA.Restore;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using System;
using System.Collections.Generic;
using RestoreTestManager = WelmeVio.BA.Restore.RestoreTestManager;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
    public class BackupVerificationStep
    {
        private RestoreTestOptions RestoreTestOptions { get; set; }

        private logMethodStart LogMethodStart { get; set; }

        private Action<object> LogMethodEnd { get; set; }

        private bool ExtractionRequired { get; set; }

        private string ExecutionKey { get; set; }

        public BackupVerificationStep(logMethodStart logMethodStart, Action<object> logMethodEnd, RestoreTestOptions options,
            bool extractionRequired, string executionKey)
        {
            LogMethodStart = logMethodStart;
            LogMethodEnd = logMethodEnd;
            RestoreTestOptions = options;
            ExtractionRequired = extractionRequired;
            ExecutionKey = executionKey;
        }

        public RestoreTestSection Run(ActivityCollection root, StepCommand stepCommand, Maybe<Path> cataloguePath,
            BackupDestinations.BackupDestination destination, Path destinationPath, bool isExchangeSelected, bool isHyperVSelected, bool catalogueHyperVGuests)
        {
            LogMethodStart();

            string backupVerificationKey = RestoreTestManager.RestoreTestActivityKey;

            if (stepCommand == StepCommand.SetupActivity)
            {
                // The label alone depends on whether Hyper-V guests will be catalogued; later
                // passes find this activity again by the same key.
                root.AddActivityAtomic(backupVerificationKey, catalogueHyperVGuests
                    ? RestoreTestManager.lsTestRestoreWithGuestsCataloguing
                    : RestoreTestManager.lsTestRestore);
                LogMethodEnd(true);
                return null;
            }

            var backupVerificationActivity = root[backupVerificationKey];

            if (stepCommand == StepCommand.SkipStep)
            {
                backupVerificationActivity.Start();
                // Started and ended at once so the activity reports Skipped rather than staying
                // unstarted; the end time is left at its default value.
                backupVerificationActivity.End(ActivityStatus.Skipped, default(DateTime));
                LogMethodEnd(true);
                return null;
            }

            // The body returns on its first pass, so only the first catalogue path is used; an
            // empty Maybe skips the loop and Run returns null.
            foreach (var catalogue in cataloguePath)
            {
                IBackupDestinationWithPassword destinationWithPassword = destination as IBackupDestinationWithPassword;
                // Destinations without password support get an empty string rather than null.
                var password = destinationWithPassword == null
                    ? string.Empty
                    : destinationWithPassword.Password;

                RestoreTestManager restoreTestManager = new RestoreTestManager(catalogue, RestoreTestOptions, password, ExecutionKey, destinationPath);

                List<Path> exchangePaths = new List<Path>();
                // Collects files from every Exchange VSS component of every backup summary in the
                // catalogue; if Exchange is not selected, the list stays empty.
                if (isExchangeSelected)
                {
                    foreach (BackupSummary discoveredBackup in BackupSummary.FromFileCatalogue(catalogue))
                    {
                        foreach (var discoveredVss in discoveredBackup.ExchangeVssComponents)
                        {
                            foreach (var file in discoveredVss.Files)
                            {
                                exchangePaths.Add(Path.FromString(file));
                            }
                        }
                    }
                }

                var section = restoreTestManager.RunBackupVerification(backupVerificationActivity, exchangePaths, ExtractionRequired, isHyperVSelected, catalogueHyperVGuests);

                LogMethodEnd(true);
                return section;
            }

            LogMethodEnd(true);
            return null;
        }

        public delegate void logMethodStart(params object[] y);
    }
}
