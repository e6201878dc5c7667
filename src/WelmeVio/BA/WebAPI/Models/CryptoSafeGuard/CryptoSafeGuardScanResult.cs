/*
 * Describes one scan run of a job: where its report is, its sequence number and whether it
 * completed. It also holds optional start and end times, a preformatted duration string, whether
 * an execution summary exists, and the backup conditions the run raised.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardScanResult
    {
        public string ReportUri { get; set; }
        public string SequenceNumber { get; set; }
        public bool ScanCompleted { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public bool HasExecutionSummary { get; set; }
        public IEnumerable<CryptoSafeGuardCondition> BackupConditions { get; set; }
        public string Duration { get; set; }
    }
}
