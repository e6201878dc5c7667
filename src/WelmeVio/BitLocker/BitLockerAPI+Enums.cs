/*
 * Numeric codes for BitLocker version, encryption method and flags, lock, protection and
 * conversion state, and key protector kinds, all 32-bit unsigned and exchanged with BitLockerAPI
 * through BitLockerWrapper.
 */
using System;


namespace WelmeVio.BitLocker
{


    public enum BitLockerVersion : UInt32
    {
        Unknown = 0,
        Vista = 1,
        Win7 = 2,
    }


    public enum EncryptionMethod : UInt32
    {
        Unspecified = 0,
        AES_128WithDiffuser = 1,
        AES_256WithDiffuser = 2,
        AES_128 = 3,
        AES_256 = 4,
    }


    /// <summary>
    /// Marked Flags so members can be OR-combined; StartEncryptAsynchronous passes DataOnly alone,
    /// without Synchronous.
    /// </summary>
    [Flags]
    public enum EncryptionFlag : UInt32
    {
        DataOnly = 0x00000001,
        OnDemandWipeOfFreeSpace = 0x00000002,
        Synchronous = 0x00010000,
    }


    public enum LockStatus : UInt32
    {
        Unlocked = 0,
        Locked = 1,
        /// <summary>
        /// Values are not contiguous, so casting a raw code can give a number that matches no
        /// member; compare against the named members.
        /// </summary>
        Unknown = 9,
    }


    public enum ProtectionStatus : UInt32
    {
        ProtectionOff = 0,
        ProtectionOn = 1,
        ProtectionUnknown = 2,
    }


    public enum ConversionStatus : UInt32
    {
        FullyDecrypted = 0,
        FullyEncrypted = 1,
        EncryptionInProgress = 2,
        DecryptionInProgress = 3,
        EncryptionPaused = 4,
        DecryptionPaused = 5,
        Unknown = 9,
    }


    public enum KeyProtectorType : UInt32
    {
        UnknownOrOtherProtectorType = 0,
        TrustedPlatformModule = 1,
        ExternalKey = 2,
        NumericalPassword = 3,
        TPMandPIN = 4,
        TPMandStartupKey = 5,
        TPMandPINandStartupKey = 6,
        PublicKey = 7,
        Passphrase = 8,
    }
}
