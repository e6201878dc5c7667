/*
 * Keeps an in-process record of the latest run state for each job, keyed by job ID. Callers use
 * the single shared Instance: they store entries with SetCryptoSafeGuardRuntimeInfoForJob and read
 * them through a copied read-only view. Both paths take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelmeVio.Config;

namespace WelmeVio.BA.CryptoSafeGuard
{
    /// <summary>
    /// This is a plain data holder with no locking of its own. The dictionary stores the caller's
    /// object by reference, and snapshots copy only those references, so changing a stored object's
    /// properties is seen by every holder.
    /// </summary>
    public class CryptoSafeGuardRuntimeInfoForJob
    {
        public CryptoSafeGuardRunStatus RunStatus { get; set; }
        public string? JobId { get; set; }
        public string? JobName { get; set; }
        public string? JobType { get; set; }
        public DateTime? ScanStartDateTime { get; set; }
        public string? ExecutionKey { get; set; }
    }

    public class CryptoSafeGuardRuntimeInfo
    {
        private readonly object syncLock = new();
        private readonly IDictionary<string, CryptoSafeGuardRuntimeInfoForJob> cryptoSafeGuardRuntimeInfoForJobs = new Dictionary<string, CryptoSafeGuardRuntimeInfoForJob>();

        public IReadOnlyDictionary<string, CryptoSafeGuardRuntimeInfoForJob> CryptoSafeGuardRuntimeInfoForJobs
        {
            get
            {
                lock (syncLock)
                {
                    // A snapshot copy is taken under the lock, so callers enumerating it do not
                    // see later changes.
                    return new ReadOnlyDictionary<string, CryptoSafeGuardRuntimeInfoForJob>(new Dictionary<string, CryptoSafeGuardRuntimeInfoForJob>(cryptoSafeGuardRuntimeInfoForJobs));
                }
            }
        }

        /// <summary>
        /// The constructor is private, so code outside the class cannot create a second tracker
        /// alongside Instance.
        /// </summary>
        private CryptoSafeGuardRuntimeInfo()
        {
        }

        public void SetCryptoSafeGuardRuntimeInfoForJob(CryptoSafeGuardRuntimeInfoForJob runtimeInfo)
        {
            // A null JobId throws before the lock is taken. A JobId that is already present
            // replaces the earlier entry instead of adding a second one.
            string? jobId = runtimeInfo.JobId ?? throw new ArgumentNullException(nameof(jobId));

            lock (syncLock)
            {
                cryptoSafeGuardRuntimeInfoForJobs[jobId] = runtimeInfo;
            }
        }

        public static CryptoSafeGuardRuntimeInfo Instance = new();
    }
}
