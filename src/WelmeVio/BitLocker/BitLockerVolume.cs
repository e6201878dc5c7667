/*
 * Wraps one BitLocker-capable volume. The constructor resolves a device ID from a Path, and every
 * instance operation then goes through a BitLockerWrapper bound to that ID, so any non-success
 * code surfaces as a BitLockerException. Status properties query the volume on each read rather
 * than caching. StartEncryptAsynchronous chains several wrapper calls in a fixed order to add key
 * protectors before starting encryption. Static helpers detect the API, test whether a path is
 * locked and enumerate protected volumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BitLocker
{


    [Serializable]
    public class BitLockerVolume
    {
        private string deviceID;
        private readonly Path volumePath;
        private readonly BitLockerWrapper wrapper;
        private Path externalKeyFullPath;

        /// <summary>
        /// Throws BitLockerDriveNotFoundException when no device ID resolves, so a constructed
        /// instance always holds a non-blank ID.
        /// </summary>
        public BitLockerVolume( Path volumePath )
        {
            this.volumePath = volumePath;
            deviceID = GetDeviceID( this.volumePath );

            if ( string.IsNullOrWhiteSpace( deviceID ) )
                throw new BitLockerDriveNotFoundException( this.volumePath.LogicalPath );

            wrapper = new BitLockerWrapper( deviceID );
        }

        public string DeviceID
        {
            get { return deviceID; }
        }

        public Path VolumePath
        {
            get { return volumePath; }
        }

        public LockStatus LockStatus
        {
            get { return wrapper.GetLockStatus(); }
        }

        public ProtectionStatus ProtectionStatus
        {
            get { return wrapper.GetProtectionStatus(); }
        }

        public bool IsPasswordProtected
        {
            get
            {
                // Any failure while listing protectors reports false, so a query error looks the
                // same as having no passphrase protector.
                try
                {
                    return GetPassphraseProtectors().Length != 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public void StartEncryptAsynchronous( string passphrase, Path externalKeyDirectory, string friendlyName )
        {
            // Deleting external-key protectors with the same friendly name first keeps repeated
            // calls from stacking duplicate protectors.
            RemoveExternalKeysByFriendlyName( friendlyName );


            var volKeyPId = wrapper.ProtectKeyWithExternalKey( friendlyName, null );
            wrapper.GetKeyProtectorExternalKey( volKeyPId );

            // The key file is written into this directory, so it must exist before
            // SaveExternalKeyToFile runs.
            if ( !Directory.Exists( externalKeyDirectory.LogicalPath ) )
                Directory.CreateDirectory( externalKeyDirectory.LogicalPath );

            wrapper.SaveExternalKeyToFile( volKeyPId, externalKeyDirectory );

            var fileName = wrapper.GetExternalKeyFileName( volKeyPId );
            externalKeyFullPath = externalKeyDirectory.Construct( new Path.Component( fileName ) );


            // A blank or whitespace passphrase skips this step; an existing passphrase protector
            // is changed instead of a second one being added.
            if ( !string.IsNullOrWhiteSpace( passphrase ) )
            {
                if ( IsPasswordProtected )
                {
                    ChangePassphrase( passphrase );
                }
                else
                {
                    wrapper.ProtectKeyWithPassphrase( string.Format( "Passphrase - {0}", friendlyName ), passphrase );
                }
            }


            // Runs last, after the protectors exist; a BitLockerException from an earlier step
            // leaves the steps before it in place and encryption not started. Progress is read
            // back through GetConversionStatus.
            wrapper.Encrypt( EncryptionMethod.Unspecified, EncryptionFlag.DataOnly );
        }


        public void UnlockWithExternalKeyFile( Path fileFullPath )
        {
            var extKey = wrapper.GetExternalKeyFromFile( fileFullPath );
            wrapper.UnlockWithExternalKey( extKey );
        }

        public void UnlockWithPassphrase( string passphrase )
        {
            wrapper.UnlockWithPassphrase( passphrase );
        }

        public void Lock( bool forceDismount )
        {
            wrapper.Lock( forceDismount );
        }

        public ConversionStatus GetConversionStatus( out uint percentage )
        {
            ConversionStatus conversionStatus;
            wrapper.GetConversionStatus( 0, out conversionStatus, out percentage );

            return conversionStatus;
        }

        public string ChangePassphrase( string newPassphrase )
        {
            var passwordKey = string.Empty;

            // Only the first passphrase protector is changed and its result returned; with none,
            // an empty string comes back.
            var keyProtectors = GetPassphraseProtectors();

            foreach ( var keyProtector in keyProtectors )
                return passwordKey = wrapper.ChangePassphrase( keyProtector, newPassphrase );
            return string.Empty;
        }

        public void PauseEncryption()
        {
            wrapper.PauseConversion();
        }

        public static bool IsBitLockerInstalled
        {
            get { return BitLockerWrapper.IsApiAvailable; }
        }

        public static bool IsBitLockerVolumeLocked( Path volume )
        {
            var protVol = new BitLockerVolume( volume );
            // Anything other than protection explicitly off or lock explicitly unlocked counts as
            // locked: ProtectionUnknown with LockStatus.Unknown gives true, while ProtectionOff
            // gives false whatever the lock status.
            return (
                   protVol.ProtectionStatus != ProtectionStatus.ProtectionOff &&
                   protVol.LockStatus != LockStatus.Unlocked
            );
        }

        public static IEnumerable<BitLockerVolume> GetAllBitLockerVolumes()
        {
            // Lazy: each enumeration builds new instances, and a volume whose device ID cannot be
            // resolved throws during enumeration.
            return BitLockerWrapper
                .GetAllProtectedVolumes()
                .Select( vol => new BitLockerVolume( Path.FromString( vol ) ) );
        }

        private void RemoveExternalKeysByFriendlyName( string friendlyName )
        {
            var keyProtectors = wrapper.GetKeyProtectors( KeyProtectorType.ExternalKey );

            foreach ( var keyProt in keyProtectors )
            {
                try
                {
                    if ( wrapper.GetKeyProtectorFriendlyName( keyProt ) == friendlyName )
                        wrapper.DeleteKeyProtector( keyProt );
                }
                catch ( Exception e )
                {
                    // Errors are logged and swallowed per protector, so one failure does not stop
                    // the remaining deletions.
                    EventLog.AlternateLog( "BitLockerVolume.RemoveExternalKeys", $"Error removing external keys with friend name \"{friendlyName}\" - {e}" );
                }
            }
        }

        public string[] GetPassphraseProtectors()
        {
            return wrapper.GetKeyProtectors( KeyProtectorType.Passphrase );
        }

        /// <summary>
        /// Tries a volume GUID first, used unchanged as the full path, then a drive letter, then
        /// the volume root, resolving the last two through their mount point; each foreach returns
        /// on its first element.
        /// </summary>
        private string GetDeviceID( Path volumePath )
        {
            foreach ( var x in volumePath.VolumeGuid )
                return volumePath.FullPath;

            foreach ( var x in volumePath.DriveLetter )
                return Volume.GetVolumeNameFromMountPoint( new DriveLetter( x ).Path );

            return Volume.GetVolumeNameFromMountPoint( volumePath.VolumeRoot.LogicalPath );
        }
    }
}
