/*
 * Stages reported by the ransomware scanner, each with display text. Members run in declaration
 * order from None (0) to Cancelled (12): start, forensic collection, Hyper-V guest setup,
 * scanning, guest teardown, alerts, forensic finish and Finished, followed by the Skipped and
 * Cancelled outcomes.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.CryptoSafeGuard
{
    [LocalizedSetting]
    public enum RansomwareScannerAction
    {
        [Description("None")]
        None,
        [Description("Starting")]
        Starting,
        [Description("Starting collection of forensic data.")]
        ForensicCollectionStart,
        [Description("Querying Hyper-V guest configuration.")]
        QueryingGuestConfiguration,
        [Description("Creating Hyper-V guest snapshots.")]
        CreatingSnapshots,
        [Description("Mounting Hyper-V guest volumes.")]
        MountingGuestVhds,
        [Description("Scanning")]
        Scanning,
        [Description("Unmounting Hyper-V guest volumes.")]
        UnmountingGuestVhds,
        [Description("Sending detection alerts.")]
        SendingAlerts,
        [Description("Finishing collection of forensic data.")]
        ForensicCollectionFinish,
        [Description("Finished")]
        Finished,
        [Description("CryptoSafeGuard™ scan skipped.")]
        Skipped,
        [Description("CryptoSafeGuard™ scan cancelled.")]
        Cancelled
    }

}
