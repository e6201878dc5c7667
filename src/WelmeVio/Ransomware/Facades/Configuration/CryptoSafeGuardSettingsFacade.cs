/*
 * Exposes CryptoSafeGuard settings per job by delegating to one shared settings instance, which is
 * fetched once when the class is first used. Each integer job id is converted to its string form
 * to serve as the key.
 */
namespace WelmeVio.Ransomware.Facades.Configuration
{
    using System;

    using BA.CryptoSafeGuard;

    public class CryptoSafeGuardSettingsFacade : ICryptoSafeGuardSettingsFacade
    {
        /// <summary>
        /// Because this field is static, every instance of this facade reads the same settings
        /// object.
        /// </summary>
        private static readonly CryptoSafeGuardSettings CryptoSafeGuardSettings = CryptoSafeGuardSettings.GetInstance();

        public bool StrictMode
        {
            get
            {
                return CryptoSafeGuardSettings.StrictMode;
            }
        }

        public int GetNumberOfConsecutiveSafeScans(int jobId)
        {
            return CryptoSafeGuardSettings.GetNumberOfConsecutiveSafeScans(jobId.ToString());
        }

        public bool IsInGracePeriod(int jobId)
        {
            return CryptoSafeGuardSettings.IsInGracePeriod(jobId.ToString());
        }

        public DateTime GetCryptoSafeGuardIncrementalScanEpoch(int jobId)
        {
            return CryptoSafeGuardSettings.GetCryptoSafeGuardIncrementalScanEpoch(jobId.ToString());
        }
    }
}
