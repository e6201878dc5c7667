namespace WelmeVio.BA.CryptoSafeGuard
{
    /// <summary>
    /// Whether a job's ransomware scan is going on now.
    /// </summary>
    public enum CryptoSafeGuardRunStatus
    {
        NotScanning,
        Scanning
    }
}
