/*
 * Creates backup jobs that run a manual CryptoSafeGuard scan.
 */
namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
    using WelmeVio.BA.BackupJobs;
    using WelmeVio.Ransomware.Common;

    public interface ICryptoSafeGuardManualScanJobFactory
    {
        BackupJob ConstructCryptoSafeGuardManualScanJob();
    }
}
