/*
 * Drives BitLocker through the WMI class Win32_EncryptableVolume in the
 * root\CIMV2\Security\MicrosoftVolumeEncryption namespace on the local machine. Each volume
 * operation opens a fresh ManagementObject for one device ID with GetManagementObject, fills the
 * WMI method's input parameters by name, and runs it through ExecuteMethod, which turns the
 * method's returnValue into a BitLockerErrorCode. Out values are read from the result only when
 * the code is S_OK and otherwise get a fixed default, so callers must check the code before
 * trusting them. IsApiAvailable probes the API against the installation volume, and
 * GetAllProtectedVolumes runs that probe before querying. The class keeps no fields, so calls
 * share no state beyond what WMI itself holds.
 */
using WelmeVio.Core;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using System;
using System.Collections.Generic;
using System.Management;

namespace WelmeVio.BitLocker
{
    internal class BitLockerAPI
    {
        #region Properties

        /// <summary>
        /// Recomputed on every read by issuing a real GetVersion call against the volume holding
        /// the installation path, so each read costs a WMI round trip. Only an exception counts as
        /// unavailable: a missing namespace, a failed connection or a failed volume name lookup
        /// gives false, while a call that completes returns true even if its error code is not
        /// S_OK.
        /// </summary>
        internal static bool IsApiAvailable
        {
            get
            {
                try
                {
                    BitLockerVersion ver;
                    // The installation path's volume root is turned into a volume name, which
                    // serves as the device ID; the version read here is discarded.
                    GetVersion(BitLockerAPI.GetVolumeNameFromDriveLetter(Path.FromString(BasicPreferences.GetInstance().InstallationPath).VolumeRoot), out ver);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Being an iterator, nothing runs until enumeration starts; then the availability probe
        /// runs first and ends the sequence empty if it fails, otherwise it yields the DeviceID of
        /// each volume WMI reports with a nonzero ProtectionStatus.
        /// </summary>
        internal static IEnumerable<string> GetAllProtectedVolumes()
        {
            if (!IsApiAvailable) yield break;
            // The filter is applied by WMI, so volumes reporting ProtectionStatus 0 never reach
            // the loop.
            ManagementObjectCollection volumes = WMIHelper.QueryWMI(@"root\CIMV2\Security\MicrosoftVolumeEncryption", "select * from Win32_EncryptableVolume where ProtectionStatus <> 0");
            foreach (ManagementObject volume in volumes)
            {
                yield return (string)volume["DeviceID"];
            }
        }

        #region Management methods
        /// <summary>
        /// Builds an unbound object for the Win32_EncryptableVolume instance keyed by deviceID on
        /// the local machine ("."). For example, a device ID \\?\Volume{x}\ gives the relative path
        /// Win32_EncryptableVolume.DeviceID='\\\\?\\Volume{x}\\', since WMI object paths treat the
        /// backslash as an escape character. A null or blank ID leaves the relative path unset. The
        /// caller owns the returned object, and each method here disposes it with a using block.
        /// </summary>
        private static ManagementObject GetManagementObject(string deviceID)
        {
            var path = new ManagementPath();
            path.Server = ".";
            path.NamespacePath = @"root\CIMV2\Security\MicrosoftVolumeEncryption";
            //create an object that points to our instance of Win32_EncryptableVolume
            if (!string.IsNullOrWhiteSpace(deviceID))
            {
                // The device ID is inserted between single quotes with only backslashes escaped, so
                // it must not contain a quote character.
                path.RelativePath = string.Format("Win32_EncryptableVolume.DeviceID='{0}'", deviceID.Replace(@"\", @"\\"));
            }
            var options = new ConnectionOptions();
            // Packet privacy encrypts the WMI traffic, which in several calls below carries
            // passphrases and key bytes.
            options.Authentication = AuthenticationLevel.PacketPrivacy;
            return new ManagementObject(new ManagementScope(path, options), path, null);
        }

        /// <summary>
        /// Reports the BitLocker version of the volume; version stays Unknown unless the call
        /// returns S_OK.
        /// </summary>
        internal static BitLockerErrorCode GetVersion(string deviceID, out BitLockerVersion version)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("GetVersion");
                version = BitLockerVersion.Unknown;
                ManagementBaseObject outParams;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetVersion", inParam, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    version = (BitLockerVersion)outParams["Version"];
                }
                return code;
            }
        }

        /// <summary>
        /// Replaces the passphrase of an existing protector. On success the ID that WMI reports
        /// under NewProtectorID is returned, and it can differ from volumeKeyProtectorID; on
        /// failure it stays empty.
        /// </summary>
        internal static BitLockerErrorCode ChangePassphrase(string deviceID, string volumeKeyProtectorID, string newPassphrase, out string newKeyProtectorId)
        {
            BitLockerErrorCode code = BitLockerErrorCode.S_OK;
            newKeyProtectorId = string.Empty;
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("ChangePassphrase");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                inParam["NewPassphrase"] = newPassphrase;
                ManagementBaseObject outParams;
                // The assignment inside the condition keeps the code for the final return whether
                // or not it is S_OK.
                if ((code = ExecuteMethod(volume, "ChangePassphrase", inParam, out outParams)) == BitLockerErrorCode.S_OK)
                {
                    newKeyProtectorId = outParams["NewProtectorID"].ToString();
                }
            }
            return code;
        }

        /// <summary>
        /// Adds a protector built from the given key bytes and labelled friendlyName; the new
        /// protector's ID is returned on success and is empty otherwise. That ID is what
        /// GetKeyProtectorExternalKey, SaveExternalKeyToFile and DeleteKeyProtector take.
        /// </summary>
        internal static BitLockerErrorCode ProtectKeyWithExternalKey(string deviceID, string friendlyName, byte[] externalKeys, out string volumeKeyProtectorID)
        {
            BitLockerErrorCode code = BitLockerErrorCode.S_OK;
            volumeKeyProtectorID = string.Empty;
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("ProtectKeyWithExternalKey");
                inParam["FriendlyName"] = friendlyName;
                inParam["ExternalKey"] = externalKeys;
                ManagementBaseObject outParams;
                if ((code = ExecuteMethod(volume, "ProtectKeyWithExternalKey", inParam, out outParams)) == BitLockerErrorCode.S_OK)
                {
                    volumeKeyProtectorID = outParams["VolumeKeyProtectorID"].ToString();
                }
            }
            return code;
        }

        /// <summary>
        /// Adds a passphrase protector following the same pattern as ProtectKeyWithExternalKey,
        /// with an empty ID on failure.
        /// </summary>
        internal static BitLockerErrorCode ProtectKeyWithPassphrase(string deviceID, string friendlyName, string passphrase, out string volumeKeyProtectorID)
        {
            BitLockerErrorCode code = BitLockerErrorCode.S_OK;
            volumeKeyProtectorID = string.Empty;
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("ProtectKeyWithPassphrase");
                inParam["FriendlyName"] = friendlyName;
                inParam["Passphrase"] = passphrase;
                ManagementBaseObject outParams;
                if ((code = ExecuteMethod(volume, "ProtectKeyWithPassphrase", inParam, out outParams)) == BitLockerErrorCode.S_OK)
                {
                    volumeKeyProtectorID = outParams["VolumeKeyProtectorID"].ToString();
                }
            }
            return code;
        }

        /// <summary>
        /// Reads back the key bytes of an external-key protector. The as cast yields null when the
        /// value is not a byte array, so null means either a failed call or an unexpected result
        /// type.
        /// </summary>
        internal static BitLockerErrorCode GetKeyProtectorExternalKey(string deviceID, string volumeKeyProtectorID, out byte[] externalKey)
        {
            BitLockerErrorCode code = BitLockerErrorCode.S_OK;
            externalKey = null;
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("GetKeyProtectorExternalKey");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                ManagementBaseObject outParams;
                if ((code = ExecuteMethod(volume, "GetKeyProtectorExternalKey", inParam, out outParams)) == BitLockerErrorCode.S_OK)
                {
                    externalKey = outParams["ExternalKey"] as byte[];
                }
            }
            return code;
        }

        /// <summary>
        /// Asks WMI to write the protector's external key to path; only the return code comes back,
        /// and GetExternalKeyFileName reports the file name for a protector.
        /// </summary>
        internal static BitLockerErrorCode SaveExternalKeyToFile(string deviceID, string volumeKeyProtectorID, string path)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("SaveExternalKeyToFile");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                inParam["Path"] = path;
                ManagementBaseObject outParams = null;
                return ExecuteMethod(volume, "SaveExternalKeyToFile", inParam, out outParams);
            }
        }

        /// <summary>
        /// Falls back to ProtectionUnknown whenever the call does not return S_OK.
        /// </summary>
        internal static BitLockerErrorCode GetProtectionStatus(string deviceID, out ProtectionStatus status)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("GetProtectionStatus");
                ManagementBaseObject outParams;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetProtectionStatus", inParam, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    status = (ProtectionStatus)outParams["ProtectionStatus"];
                }
                else
                {
                    status = ProtectionStatus.ProtectionUnknown;
                }
                return code;
            }
        }

        /// <summary>
        /// Locks the volume; forceDismount is passed through unchanged, and only the returned code
        /// tells whether the lock happened.
        /// </summary>
        internal static BitLockerErrorCode Lock(string deviceID, bool forceDismount)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("Lock");
                inParam["ForceDismount"] = forceDismount;
                return ExecuteMethod(volume, "Lock", inParam, out outParam);
            }
        }

        /// <summary>
        /// Unlocks with raw key bytes, such as those from GetExternalKeyFromFile or
        /// GetKeyProtectorExternalKey.
        /// </summary>
        internal static BitLockerErrorCode UnlockWithExternalKey(string deviceID, byte[] externalKey)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("UnlockWithExternalKey");
                inParam["ExternalKey"] = externalKey;
                return ExecuteMethod(volume, "UnlockWithExternalKey", inParam, out outParam);
            }
        }

        /// <summary>
        /// Unlocks with a passphrase; only the returned code tells whether it worked.
        /// </summary>
        internal static BitLockerErrorCode UnlockWithPassphrase(string deviceID, string passphrase)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("UnlockWithPassphrase");
                inParam["Passphrase"] = passphrase;
                return ExecuteMethod(volume, "UnlockWithPassphrase", inParam, out outParam);
            }
        }

        /// <summary>
        /// Loads key bytes from a key file; externalKey is null on failure or when the result is
        /// not a byte array.
        /// </summary>
        internal static BitLockerErrorCode GetExternalKeyFromFile(string deviceID, string pathWithFileName, out byte[] externalKey)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetExternalKeyFromFile");
                inParam["PathWithFileName"] = pathWithFileName;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetExternalKeyFromFile", inParam, out outParam);
                if (code == BitLockerErrorCode.S_OK)
                {
                    externalKey = outParam["ExternalKey"] as byte[];
                }
                else
                {
                    externalKey = null;
                }
                return code;
            }
        }

        /// <summary>
        /// Gets the file name for an external-key protector; fileName is null when the call does
        /// not return S_OK.
        /// </summary>
        internal static BitLockerErrorCode GetExternalKeyFileName(string deviceID, string volumeKeyProtectorID, out string fileName)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetExternalKeyFileName");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetExternalKeyFileName", inParam, out outParam);
                if (code == BitLockerErrorCode.S_OK)
                {
                    fileName = outParam["FileName"].ToString();
                }
                else
                {
                    fileName = null;
                }
                return code;
            }
        }

        /// <summary>
        /// Starts encryption with the given method. The flags are only sent when WindowsInfo
        /// reports Windows 8 or later; on earlier systems encryptionFlags is ignored.
        /// </summary>
        internal static BitLockerErrorCode Encrypt(string deviceID, EncryptionMethod encryptionMethod, EncryptionFlag encryptionFlags)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("Encrypt");
                inParam["EncryptionMethod"] = (uint)encryptionMethod;
				if (!WindowsInfo.Instance.PreWindows8)
				{
					inParam["EncryptionFlags"] = (uint)encryptionFlags;
				}
				return ExecuteMethod(volume, "Encrypt", inParam, out outParam);
            }
        }

        /// <summary>
        /// Takes no inputs besides the volume; progress can be read afterwards with
        /// GetConversionStatus.
        /// </summary>
        internal static BitLockerErrorCode Decrypt(string deviceID)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("Decrypt");
                return ExecuteMethod(volume, "Decrypt", inParam, out outParam);
            }
        }

        /// <summary>
        /// Reads the conversion state and percentage; when the call does not return S_OK they
        /// default to Unknown and 0.
        /// </summary>
        internal static BitLockerErrorCode GetConversionStatus(string deviceID, uint precisionFactor, out ConversionStatus conversionStatus, out uint encryptionPercentage)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetConversionStatus");
                // GetMethodParameters returns null when the WMI method declares no inputs, and
                // writing a property on null would throw; the call then runs with null input.
                if (inParam != null)
                {
                    inParam["PrecisionFactor"] = precisionFactor;
                }
                BitLockerErrorCode code = ExecuteMethod(volume, "GetConversionStatus", inParam, out outParam);
                if (code == BitLockerErrorCode.S_OK)
                {
                    conversionStatus = (ConversionStatus)outParam["ConversionStatus"];
                    // Unboxing with (uint) only succeeds if WMI returns the value boxed as uint.
                    encryptionPercentage = (uint)outParam["EncryptionPercentage"];
                }
                else
                {
                    conversionStatus = ConversionStatus.Unknown;
                    encryptionPercentage = 0;
                }
                return code;
            }
        }



        /// <summary>
        /// Falls back to LockStatus.Unknown when the call does not return S_OK.
        /// </summary>
        internal static BitLockerErrorCode GetLockStatus(string deviceID, out LockStatus lockStatus)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject inParam = volume.GetMethodParameters("GetLockStatus");
                ManagementBaseObject outParams;
                // The cast to ManagementBaseObject selects the ExecuteMethod overload that maps
                // COMException to BitLockerException; a bare null would match both overloads and
                // not compile.
                BitLockerErrorCode code = ExecuteMethod(volume, "GetLockStatus", (ManagementBaseObject)null, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    lockStatus = (LockStatus)outParams["LockStatus"];
                }
                else
                {
                    lockStatus = LockStatus.Unknown;
                }
                return code;
            }
        }

        /// <summary>
        /// Lists the IDs of the volume's protectors of the given type; the result is null on
        /// failure or when WMI does not return a string array.
        /// </summary>
        internal static BitLockerErrorCode GetKeyProtectors(string deviceID, KeyProtectorType keyProtectorType, out string[] volumeKeyProtectorID)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParams;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetKeyProtectors");
                inParam["KeyProtectorType"] = (uint)keyProtectorType; 
                BitLockerErrorCode code = ExecuteMethod(volume, "GetKeyProtectors", inParam, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    volumeKeyProtectorID = outParams["VolumeKeyProtectorID"] as string[];
                }
                else
                {
                    volumeKeyProtectorID = null;
                }
                return code;
            }
        }

        /// <summary>
        /// Falls back to UnknownOrOtherProtectorType when the call does not return S_OK.
        /// </summary>
        internal static BitLockerErrorCode GetKeyProtectorType(string deviceID, string volumeKeyProtectorID, out KeyProtectorType keyprotectorType)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParams;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetKeyProtectorType");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetKeyProtectorType", inParam, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    keyprotectorType = (KeyProtectorType)outParams["KeyProtectorType"];
                }
                else
                {
                    keyprotectorType = KeyProtectorType.UnknownOrOtherProtectorType;
                }
                return code;
            }
        }

        /// <summary>
        /// Unlike most lookups here, failure gives an empty string rather than null.
        /// </summary>
        internal static BitLockerErrorCode GetKeyProtectorFriendlyName(string deviceID, string volumeKeyProtectorID, out string friendlyName)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParams;
                ManagementBaseObject inParam = volume.GetMethodParameters("GetKeyProtectorFriendlyName");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                BitLockerErrorCode code = ExecuteMethod(volume, "GetKeyProtectorFriendlyName", inParam, out outParams);
                if (code == BitLockerErrorCode.S_OK)
                {
                    friendlyName = (string)outParams["FriendlyName"];
                }
                else
                {
                    friendlyName = string.Empty;
                }
                return code;
            }
        }

        /// <summary>
        /// Removes the protector with the given ID, as returned by GetKeyProtectors or one of the
        /// Protect methods.
        /// </summary>
        internal static BitLockerErrorCode DeleteKeyProtector(string deviceID, string volumeKeyProtectorID)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("DeleteKeyProtector");
                inParam["VolumeKeyProtectorID"] = volumeKeyProtectorID;
                return ExecuteMethod(volume, "DeleteKeyProtector", inParam, out outParam);
            }
        }

        /// <summary>
        /// Pauses a running conversion; GetConversionStatus shows the resulting state.
        /// </summary>
        internal static BitLockerErrorCode PauseConversion(string deviceID)
        {
            using (ManagementObject volume = GetManagementObject(deviceID))
            {
                ManagementBaseObject outParam;
                ManagementBaseObject inParam = volume.GetMethodParameters("PauseConversion");
                return ExecuteMethod(volume, "PauseConversion", inParam, out outParam);
            }
        }


        #endregion Management methods

        #region WMI Helper methods

        /// <summary>
        /// Uses the object[] overload of InvokeMethod and, unlike the overload below, lets a
        /// COMException escape unchanged.
        /// </summary>
        private static BitLockerErrorCode ExecuteMethod(ManagementObject mObj, string MethodName, object[] MethodParams, out ManagementBaseObject OutputParameters)
        {
            OutputParameters = (ManagementBaseObject)mObj.InvokeMethod(MethodName, MethodParams);
            return (BitLockerErrorCode)OutputParameters["returnValue"];
        }

        /// <summary>
        /// Runs a WMI method with the given inputs and no invocation options. A COMException raised
        /// during the call is rethrown as BitLockerException carrying its HRESULT as a
        /// BitLockerErrorCode, so callers see failure either as a returned code or as that
        /// exception; other exceptions, such as ManagementException, pass through.
        /// </summary>
        private static BitLockerErrorCode ExecuteMethod(ManagementObject mObj, string MethodName, ManagementBaseObject InParams, out ManagementBaseObject OutputParameters)
        {
            try
            {
                OutputParameters = mObj.InvokeMethod(MethodName, InParams, null);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                throw new BitLockerException((BitLockerErrorCode)e.ErrorCode);
            }
            // A method that completes reports its status in returnValue, which is converted to the
            // same code type the exception path uses.
            return (BitLockerErrorCode)OutputParameters["returnValue"];
        }

        private static ManagementBaseObject GetMethodInputParameters(ManagementObject mObj, string MethodName)
        {
            return mObj.GetMethodParameters(MethodName);
        }

        

        /// <summary>
        /// Maps a mount point to its volume name through Volume.GetVolumeNameFromMountPoint using
        /// the path's LogicalPath; IsApiAvailable uses the result as a device ID.
        /// </summary>
        private static string GetVolumeNameFromDriveLetter(Path mountPoint)
        {
            return Volume.GetVolumeNameFromMountPoint(mountPoint.LogicalPath);
        }

        #endregion WMI Helper methods

        #endregion
    }
}
