/*
 * Groups the scan results of a single job under that job's id, name and type.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardScanResults
    {
        public CryptoSafeGuardScanResults()
        {
            // Starts with an empty list, so callers can add results without first checking for
            // null.
            this.Results = new List<CryptoSafeGuardScanResult>();
        }
        public string JobId { get; set; }
        public string JobName { get; set; }
        public string JobType { get; set; }
        public List<CryptoSafeGuardScanResult> Results { get; set; }
    }
}
