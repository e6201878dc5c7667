/*
 * Wraps one CryptoSafeGuard result, built from a backup job with its execution summary, from a
 * scan result file, or from both. It exposes the job and run details by taking each one from
 * whichever source is present. Each property prefers one source and falls back to the other
 * through ?. and ??, so the fallback source must be set when the preferred one is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Ransomware.Deserializers;

namespace WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard
{
    [ExcludeFromCodeCoverage]
    public class CryptoSafeGuardResultContainer
    {
        private const int MinCryptoSafeGuardConditionCode = 8000;

        private const int MaxCryptoSafeGuardConditionCode = 8099;

        private readonly BackupJob backupJob;

        public CryptoSafeGuardResultContainer(BackupJob backupJob, BackupJobExecutionSummary executionSummary)
        {
            this.backupJob = backupJob;
            ExecutionSummary = executionSummary;
        }

        public CryptoSafeGuardResultContainer(BackupJob backupJob, BackupJobExecutionSummary executionSummary, CryptoSafeGuardResultFileInfo scanResult) : this(backupJob, executionSummary)
        {
            ScanResult = scanResult;
        }

        public CryptoSafeGuardResultContainer(CryptoSafeGuardResultFileInfo scanResult)
        {
            ScanResult = scanResult;
        }

        public BackupJobExecutionSummary ExecutionSummary { get; }

        public CryptoSafeGuardResultFileInfo ScanResult { get; }

        /// <summary>
        /// Prefers the scan file's creation time over the summary's end time, the reverse of
        /// ExecutionKey's order; either value is converted to UTC.
        /// </summary>
        public DateTime DateTime => ScanResult?.CreationTime.ToUniversalTime() ?? ExecutionSummary.EndDateTime.ToUniversalTime();

        public string ExecutionKey => ExecutionSummary?.ExecutionKey ?? ScanResult.ExecutionKey;

        public string JobId => backupJob?.Key ?? ScanResult.JobId.ToString();

        public string JobName => backupJob?.Name ?? ScanResult.JobName;

        /// <summary>
        /// Falls back to the scan result when there is no job or when the job has no backup engine.
        /// </summary>
        public string JobType => backupJob?.BackupEngine?.BackupEngineType.ToString() ?? ScanResult.JobType;

        public string SequenceNumber => GetSequenceNumber();

        public IEnumerable<BackupCondition> CryptoSafeGuardConditions
        {
            get
            {
                // Keeps only conditions whose code, as an int, lies between 8000 and 8099
                // inclusive. With no summary, the sequence is empty.
                return ExecutionSummary?.Conditions.Where(c => (int)c.Code >= MinCryptoSafeGuardConditionCode && (int)c.Code <= MaxCryptoSafeGuardConditionCode) ??
                       Enumerable.Empty<BackupCondition>();
            }
        }

        [ExcludeFromCodeCoverage]
        private string GetSequenceNumber()
        {
            // Returns the second dot-separated part of ExecutionKey: "a.17.b" gives "17". A null
            // key, or a key with no dot, gives null.
            string[] executionKeyParts = this.ExecutionKey?.Split('.');

            if (executionKeyParts == null || executionKeyParts.Length < 2)
            {
                return null;
            }

            return executionKeyParts[1];
        }
    }
}
