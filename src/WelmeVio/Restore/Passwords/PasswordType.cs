namespace WelmeVio.Restore.Passwords
{
    /// <summary>
    /// Kinds of password a restore may ask for.
    /// </summary>
    public enum PasswordType
    {
        None,
        Generic,
        Zip,
        BitLocker,
        Truecrypt,
        Rsync,
        Catalogue,
        /// <summary>
        /// The password of the backup location (source) or of the restore destination, asked
        /// for when a check of either fails; the prompt reads as the generic one.
        /// </summary>
        Source,
        Destination,
        EncryptedCloudBackup
    }
}
