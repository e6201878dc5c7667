/*
 * Describes per-job CryptoSafeGuard settings reads, keyed by integer job id, plus a global
 * strict-mode flag.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    using System;

    public interface ICryptoSafeGuardSettingsFacade
    {
        bool StrictMode { get; }

        int GetNumberOfConsecutiveSafeScans(int jobId);

        bool IsInGracePeriod(int jobId);

        DateTime GetCryptoSafeGuardIncrementalScanEpoch(int jobId);
    }
}
