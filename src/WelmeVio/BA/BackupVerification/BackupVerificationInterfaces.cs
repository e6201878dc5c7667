/*
 * Contracts for backup verification. A scope is switched on or off and chooses which files to
 * verify. A verifier runs over a file catalogue with selections, a password prompter and a
 * cancellation token, and publishes progress. Cloud limiter hooks cap GET requests per second and
 * read request stats.
 */
using System;
using System.Threading;
using WelmeVio.BA.Core;
using WelmeVio.Statistics;

namespace WelmeVio.BA.BackupVerification
{
    public interface IBackupVerificationScope
    {
        bool Enabled { get; set; }
        bool ShouldVerifyFile(WelmeVio.Traverser.Path filePath);
    }

    public interface IBackupVerifier
    {
        IProgressInfo2 Progress { get; }
        event EventHandler ProgressAvailable;
        BackupVerificationResult Verify(
            WelmeVio.FileCatalogue.FileCatalogue backupCatalogue,
            WelmeVio.FileCatalogue.IPasswordPrompter<WelmeVio.FileCatalogue.CatalogueID> passwordPrompter,
            VerificationSelections verificationSelections,
            CancellationToken cancellationToken);
    }

    public interface ICloudLimiterSettingsAware
    {
        void SetMaxGetRequestsPerSecond(int maxGetRequestsPerSecond);
    }

    public interface ICloudLimiterStatsProvider
    {
        ICloudLimiterRequestsStats GetRequestsStats();
    }
}
