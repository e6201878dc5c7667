using WelmeVio.Core;

namespace WelmeVio.BackupEncryption.Destination
{
    /// <summary>
    /// Contract for a backup target that can encrypt its backups. Through IAssignable the
    /// encryption settings can be copied from another target of the same interface. The two
    /// read-only flags are fixed by the implementing target and are not part of what a caller sets.
    /// </summary>
    public interface ISupportsBackupEncryption : IAssignable<ISupportsBackupEncryption>
    {
        #region Data Members

        /// <summary>
        /// Gets or sets the encryption password.
        /// </summary>
        /// <value>The encryption password.</value>
        string EncryptionPassword { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is encryption enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is encryption enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsEncryptionEnabled { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance is non empty encryption password required.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is non empty encryption password required; otherwise, <c>false</c>.
        /// </value>
        bool IsNonEmptyEncryptionPasswordRequired { get; }
        /// <summary>
        /// Gets a value indicating whether [encrypt catalogue at destination].
        /// </summary>
        /// <value>
        /// <c>true</c> if [encrypt catalogue at destination]; otherwise, <c>false</c>.
        /// </value>
        bool EncryptCatalogueAtDestination { get; }

        #endregion
    }
}
