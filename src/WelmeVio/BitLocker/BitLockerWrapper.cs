/*
 * Thin instance layer over the static BitLockerAPI calls. Each instance method passes the stored
 * device ID and its arguments, hands the returned BitLockerErrorCode to ProcessErrorCode, and only
 * then returns any out value. Callers therefore get either a result or a BitLockerException
 * carrying the code, never a raw error code. The two static members forward straight to
 * BitLockerAPI without that check. Key protectors are named by string IDs returned from the
 * Protect methods and passed back into the lookup, save and delete calls.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;


namespace WelmeVio.BitLocker
{


    internal class BitLockerWrapper
    {
        internal BitLockerWrapper( String deviceID )
        {
            DeviceID = deviceID;
        }


        /// <summary>
        /// Set once by the constructor and sent with every instance call; nothing here checks that
        /// it is non-blank.
        /// </summary>
        private String DeviceID { get; set; }

        internal static Boolean IsApiAvailable
        {
            get { return BitLockerAPI.IsApiAvailable; }
        }


        /// <summary>
        /// Returns the new protector's ID, which GetKeyProtectorExternalKey, SaveExternalKeyToFile
        /// and GetExternalKeyFileName take to reach the same protector.
        /// </summary>
        internal String ProtectKeyWithExternalKey( String friendlyName, Byte[] externalKeys )
        {
            String volumeKeyProtectorID;
            ProcessErrorCode( BitLockerAPI.ProtectKeyWithExternalKey( DeviceID, friendlyName, externalKeys, out volumeKeyProtectorID ) );
            return volumeKeyProtectorID;
        }


        internal String ProtectKeyWithPassphrase( String friendlyName, String passphrase )
        {
            String protectorID;
            ProcessErrorCode( BitLockerAPI.ProtectKeyWithPassphrase( DeviceID, friendlyName, passphrase, out protectorID ) );
            return protectorID;
        }


        internal Byte[] GetKeyProtectorExternalKey( String volumeKeyProtectorID )
        {
            Byte[] externalKey;
            ProcessErrorCode( BitLockerAPI.GetKeyProtectorExternalKey( DeviceID, volumeKeyProtectorID, out externalKey ) );
            return externalKey;
        }


        /// <summary>
        /// Receives only the directory's LogicalPath; the file name chosen for the key is read
        /// afterwards with GetExternalKeyFileName.
        /// </summary>
        internal void SaveExternalKeyToFile( String volumeKeyProtectorID, Path dirPath )
        {
            ProcessErrorCode( BitLockerAPI.SaveExternalKeyToFile( DeviceID, volumeKeyProtectorID, dirPath.LogicalPath ) );
        }


        internal ProtectionStatus GetProtectionStatus()
        {
            ProtectionStatus protectionStatus;
            ProcessErrorCode( BitLockerAPI.GetProtectionStatus( DeviceID, out protectionStatus ) );
            return protectionStatus;
        }


        internal void Lock( Boolean forceDismount )
        {
            ProcessErrorCode( BitLockerAPI.Lock( DeviceID, forceDismount ) );
        }


        internal void UnlockWithExternalKey( Byte[] externalKey )
        {
            ProcessErrorCode( BitLockerAPI.UnlockWithExternalKey( DeviceID, externalKey ) );
        }


        internal void UnlockWithPassphrase( String passphrase )
        {
            ProcessErrorCode( BitLockerAPI.UnlockWithPassphrase( DeviceID, passphrase ) );
        }


        /// <summary>
        /// Reads key bytes for UnlockWithExternalKey; the path given includes the file name, not
        /// just its directory.
        /// </summary>
        internal byte[] GetExternalKeyFromFile( Path pathWithFileName )
        {
            byte[] externalKey;
            ProcessErrorCode( BitLockerAPI.GetExternalKeyFromFile( DeviceID, pathWithFileName.LogicalPath, out externalKey ) );
            return externalKey;
        }


        internal String GetExternalKeyFileName( String volumeKeyProtectorID )
        {
            String externalKeyFileName;
            ProcessErrorCode( BitLockerAPI.GetExternalKeyFileName( DeviceID, volumeKeyProtectorID, out externalKeyFileName ) );
            return externalKeyFileName;
        }


        internal void Encrypt( EncryptionMethod encryptionMethod, EncryptionFlag encryptionFlags )
        {
            ProcessErrorCode( BitLockerAPI.Encrypt( DeviceID, encryptionMethod, encryptionFlags ) );
        }


        internal void Decrypt()
        {
            ProcessErrorCode( BitLockerAPI.Decrypt( DeviceID ) );
        }


        /// <summary>
        /// The status is returned and also written to the out parameter, so both carry the same
        /// value.
        /// </summary>
        internal ConversionStatus GetConversionStatus( UInt32 precisionFactor, out ConversionStatus conversionStatus, out UInt32 encryptionPercentage )
        {
            ProcessErrorCode( BitLockerAPI.GetConversionStatus( DeviceID, precisionFactor, out conversionStatus, out encryptionPercentage ) );
            return conversionStatus;
        }


        internal LockStatus GetLockStatus()
        {
            LockStatus lockStatus;
            ProcessErrorCode( BitLockerAPI.GetLockStatus( DeviceID, out lockStatus ) );
            return lockStatus;
        }


        /// <summary>
        /// Yields IDs of protectors of the given type only; BitLockerVolume decides passphrase
        /// protection by whether this array is empty.
        /// </summary>
        internal String[] GetKeyProtectors( KeyProtectorType keyProtectorType )
        {
            String[] volumeKeyProtectorIDs;
            ProcessErrorCode( BitLockerAPI.GetKeyProtectors( DeviceID, keyProtectorType, out volumeKeyProtectorIDs ) );
            return volumeKeyProtectorIDs;
        }


        internal KeyProtectorType GetKeyProtectorType( String volumeKeyProtectorID )
        {
            KeyProtectorType keyProtectorType;
            ProcessErrorCode( BitLockerAPI.GetKeyProtectorType( DeviceID, volumeKeyProtectorID, out keyProtectorType ) );
            return keyProtectorType;
        }


        /// <summary>
        /// Expects the ID of an existing passphrase protector, as found by GetKeyProtectors.
        /// </summary>
        internal String ChangePassphrase( String volumeKeyProtectorID, String newPassphrase )
        {
            var passphrase = String.Empty;
            ProcessErrorCode( BitLockerAPI.ChangePassphrase( DeviceID, volumeKeyProtectorID, newPassphrase, out passphrase ) );
            return passphrase;
        }


        internal String GetKeyProtectorFriendlyName( String volumeKeyProtectorID )
        {
            var friendlyName = String.Empty;
            ProcessErrorCode( BitLockerAPI.GetKeyProtectorFriendlyName( DeviceID, volumeKeyProtectorID, out friendlyName ) );
            return friendlyName;
        }


        /// <summary>
        /// BitLockerVolume calls this only for external-key protectors whose friendly name matches.
        /// </summary>
        internal void DeleteKeyProtector( String volumeKeyProtectorID )
        {
            ProcessErrorCode( BitLockerAPI.DeleteKeyProtector( DeviceID, volumeKeyProtectorID ) );
        }


        internal void PauseConversion()
        {
            ProcessErrorCode( BitLockerAPI.PauseConversion( DeviceID ) );
        }


        /// <summary>
        /// Returns the API's sequence as is, with no error code check, unlike the instance methods.
        /// </summary>
        internal static IEnumerable<String> GetAllProtectedVolumes()
        {
            return BitLockerAPI.GetAllProtectedVolumes();
        }


        /// <summary>
        /// Any code other than Success throws, so the out values of a failed call never reach the
        /// caller.
        /// </summary>
        private void ProcessErrorCode( BitLockerErrorCode errorCode )
        {
            if ( errorCode != BitLockerErrorCode.Success )
                throw new BitLockerException( errorCode );
        }
    }
}
