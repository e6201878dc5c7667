using WelmeVio.Globalization;

namespace PrineRex.UI.ContentPanels.Job.PrepareMedia
{
    /// <summary>
    /// Where the preparation (BitLocker encryption) of one medium of a job stands. The texts are
    /// what its row shows; {0} and {1} are filled in by the row (the medium's label or drive, the
    /// drive, the percent done).
    /// </summary>
    [LocalizedSetting]
    public enum PrepareBitlockerMediaStatus
    {
        [Description("Unknown")]
        Unknown,

        [Description("Already encrypted")]
        AlreadyEncrypted,

        [Description("Searching for {0}...")]
        SearchingMedia,

        [Description("{0} is not in any drive")]
        DriveNotAvailable,

        [Description("{0} found in drive {1}")]
        MediaFound,

        [Description("Waiting for drive {0} to finish")]
        QueuedForEncryption,

        [Description("Encryption requested")]
        EncryptionRequested,

        [Description("Encrypting drive {0}: {1}%")]
        Encrypting,

        [Description("Pausing...")]
        Pausing,

        [Description("Paused")]
        Paused,

        [Description("Error")]
        Error,

        [Description("Ejecting drive {0}...")]
        Ejecting,

        [Description("Drive {0} ejected")]
        Ejected,

        [Description("Encrypted")]
        Completed,

        [Description("Encrypted, ejecting drive {0}...")]
        CompletedEjecting,

        [Description("Encrypted, drive {0} ejected")]
        CompletedEjected
    }
}
