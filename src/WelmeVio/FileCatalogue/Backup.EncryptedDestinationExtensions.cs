/*
 * Extension methods that let file-catalogue code read and set a backup destination's encryption
 * details without knowing its concrete type. Most methods type-test the destination against
 * ISupportsBackupEncryption, ICanAccessBackupEncryption or BackupDestination, and fall back to
 * false, an empty string, clear text or no action when the test fails. IsEncryptionEnabled gates
 * the password and directory methods, so they act only on destinations that report encryption on.
 * New passwords and paths come through callbacks that are invoked only when they will be used.
 */
using System;

using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Destination;

namespace WelmeVio.FileCatalogue
{
    public static class EncryptedDestinationExtensions
    {
        /// <summary>
        /// Said where a destination's password is kept but can't be read on this computer.
        /// </summary>
        [Globalization.LocalizedSetting]
        public static string lsUnableToReadThePassword = "The backup's encryption password cannot be read on this computer. Please enter the password.";

        /// <summary>
        /// Passes this type to the localized-settings loader once, before any member is first used,
        /// so the attribute-marked message field is covered.
        /// </summary>
        static EncryptedDestinationExtensions()
        {
            Globalization.LocalizedSettings.Load(typeof(EncryptedDestinationExtensions));
        }

        public static bool IsEncryptionEnabled(this IBackupDestinationForFileCatalogues destination)
            => destination is ISupportsBackupEncryption encrtypedDest && encrtypedDest.IsEncryptionEnabled; //true when the destination is encrypted
        /// <summary>
        /// Returns false for any destination that is not a BackupDestination, even an encrypted
        /// one.
        /// </summary>
        public static bool IsEncryptionPasswordUnableToBeRead(this IBackupDestinationForFileCatalogues destination)
            => destination is WelmeVio.BA.BackupDestinations.BackupDestination dest && dest.IsEncryptionPasswordUnableToBeRead;
        /// <summary>
        /// Leaves the out value as an empty string and returns false when encryption is off or the
        /// stored password is null or empty.
        /// </summary>
        public static bool TryGetEncryptionPassword(this IBackupDestinationForFileCatalogues destination, out string encryptionPassword)
        {
            encryptionPassword = string.Empty;
            if (destination.IsEncryptionEnabled())
            {
                var currentPassword = (destination as ISupportsBackupEncryption).EncryptionPassword;
                if (!string.IsNullOrEmpty(currentPassword))
                {
                    encryptionPassword = currentPassword;
                    return true;
                }
            }
            return false;
        }

        public static void UpdateEncryptionPassword(this IBackupDestinationForFileCatalogues destination, Func<Functional.Maybe<string>> getPasswordFunc)
        {
            if (destination.IsEncryptionEnabled())
            {

                if (destination is ISupportsBackupEncryption encrtypedDest)
                {
                    // The callback runs only for encrypted destinations. A supplied password is
                    // stored only when none is set. An equal one changes nothing, and a different
                    // one throws: with "a" stored, supplying "b" raises InvalidOperationException.
                    foreach (var password in getPasswordFunc())
                    {
                        var currentPassword = encrtypedDest.EncryptionPassword;
                        if (string.IsNullOrEmpty(currentPassword))
                            encrtypedDest.EncryptionPassword = password;
                        else if (password != currentPassword)
                            throw new InvalidOperationException("Password is unexpected");
                    }
                }
            }
        }
     
        public static EncryptionKind ToEncryptionKind(this IBackupDestinationForFileCatalogues destination)
            => destination.IsEncryptionEnabled() ? EncryptionKind.EncryptedWithCBFS : EncryptionKind.ClearText;

        /// <summary>
        /// The path callback is invoked only when encryption is on and the destination implements
        /// ICanAccessBackupEncryption.
        /// </summary>
        public static void UpdateEncryptionBackupDirectory(this IBackupDestinationForFileCatalogues destination, Func<string> getPathFunc)
        {
            if (destination.IsEncryptionEnabled())
            {
                if (destination is ICanAccessBackupEncryption encrtypedDest)
                {
                    encrtypedDest.UpdateEncryptionBackupDirectory(getPathFunc());
                }
            }
        }
        public static string GetEncryptionBackupDirectory(this IBackupDestinationForFileCatalogues destination)
        {
            if (destination.IsEncryptionEnabled())
            {
                if (destination is ICanAccessBackupEncryption encrtypedDest)
                {
                    return encrtypedDest.EncryptionBackupDirectory;
                }
            }
            // Empty both when encryption is off and when the destination lacks directory access,
            // so callers cannot tell these cases apart.
            return string.Empty;
        }

        public static string GetEncryptionVirtualDirectory(this IBackupDestinationForFileCatalogues destination)
        {
            if (destination.IsEncryptionEnabled())
            {
                if (destination is ICanAccessBackupEncryption encrtypedDest)
                {
                    return encrtypedDest.EncryptionVirtualDirectory;
                }
            }
            return string.Empty;
        }
    }

}
