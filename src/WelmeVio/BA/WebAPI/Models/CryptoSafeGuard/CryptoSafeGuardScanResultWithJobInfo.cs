namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    /// <summary>
    /// A scan result that also identifies its job by id, name, type and execution key.
    /// </summary>
    public class CryptoSafeGuardScanResultWithJobInfo : CryptoSafeGuardScanResult
    {
        public string JobId { get; set; }
        public string JobName { get; set; }
        public string JobType { get; set; }
        public string ExecutionKey { get; set; }
    }
}
