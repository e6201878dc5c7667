/*
 * Wraps one Windows volume, identified by its GUID, over WMI Win32_Volume objects: it reads label,
 * file system and sizes, lists mount points, and calls the Format, AddMountPoint and Dismount
 * methods. The WMI object is cached in _volumeObject and re-queried by GetWMIWin32VolumeObject,
 * which Refresh, CheckVolumeObject and GetVolumeMountPoints call, so each mutating method first
 * checks the volume and afterwards reloads it. WMI method failures surface as Win32Exception,
 * while the listing methods swallow errors and return empty or partial lists. GetDiskNumber finds
 * or temporarily assigns a drive letter, follows it to a partition, then removes any temporary
 * letter.
 */
namespace WelmeVio.WMI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.ComponentModel;

    using WelmeVio.Text;
    using WelmeVio.IO;
    using WelmeVio.Diagnostics;

    using WelmeVio.HelperApplications;

    public class WmiWin32Volume
    {



        /// <summary>
        /// Error code that CheckVolumeObject passes to Win32Exception when no WMI volume is held
        /// for Id.
        /// </summary>
        public const int UnknownError = 18;



        public static readonly string AllVolumesQuery = "SELECT * FROM Win32_Volume";
        /// <summary>
        /// {0} is filled with the braced GUID, so the LIKE pattern matches any DeviceID containing
        /// it.
        /// </summary>
        public static readonly string VolumeByIdQuery = "SELECT * FROM Win32_Volume WHERE DeviceID LIKE '%{0}%'";



        /// <summary>
        /// Together with VolumeIdSuffix this frames a braced GUID into a device ID of the form
        /// \\?\Volume{...}\, which FullVolumeId builds and ParseFullVolumeId takes apart.
        /// </summary>
        public static readonly string VolumeIdPrefix = @"\\?\Volume";
        public static readonly char VolumeIdSuffix = '\\';
        public static readonly string DeviceIDPropertyName = "DeviceID";



        /// <summary>
        /// Cached WMI object for this volume; each time GetWMIWin32VolumeObject finds a match, the
        /// previous object is disposed and replaced, and when no match is found it is left
        /// unchanged.
        /// </summary>
        private ManagementObject _volumeObject;



        /// <summary>
        /// Throws ArgumentException when no GUID remains after the prefix and trailing backslashes
        /// are stripped; no WMI query is made here.
        /// </summary>
        public WmiWin32Volume (string volumeId)
        {
            Guid volumeIdValue = Guid.Empty;
            if (ParseFullVolumeId(volumeId, out volumeIdValue))
            {
                Id = volumeIdValue;
            }
            else
            {
                throw new ArgumentException(string.Format("Cannot parse volume Id '{0}'.", volumeId), "volumeId");
            }
        }



        /// <summary>
        /// Accepts any GUID, including Guid.Empty, without checking that a volume exists; Format,
        /// AddMountPoint and Dismount check through CheckVolumeObject.
        /// </summary>
        public WmiWin32Volume(Guid volumeId)
        {
            Id = volumeId;
        }



        /// <summary>
        /// Example: \\?\Volume{...}\ loses the prefix, then its trailing backslashes, leaving a
        /// braced GUID that Guid.TryParse accepts; a bare GUID also parses, because both stripping
        /// steps are optional. A null input throws on StartsWith.
        /// </summary>
        public static bool ParseFullVolumeId(string fullVolumeId, out Guid volumeId)
        {
            bool isParsed = false;
            volumeId = Guid.Empty;  // prepare fail result

            if (fullVolumeId.StartsWith(VolumeIdPrefix))
            {
                fullVolumeId = fullVolumeId.Substring(VolumeIdPrefix.Length);
            }
            fullVolumeId = fullVolumeId.TrimEnd(new char[] { VolumeIdSuffix });

            isParsed = Guid.TryParse(fullVolumeId, out volumeId);

            return isParsed;
        }



        /// <summary>
        /// Objects whose DeviceID is missing or not a volume GUID path are skipped one at a time,
        /// and any other failure returns whatever was collected, possibly nothing; each wrapper
        /// holds only its Id and loads its WMI object on demand.
        /// </summary>
        public static IList<WmiWin32Volume> GetVolumes ()
        {
            List<WmiWin32Volume> volumes = new List<WmiWin32Volume>();

            try
            {
                var volumeObjects = WelmeVio.IO.WMIHelper.QueryWMI(AllVolumesQuery);

                if (volumeObjects != null)
                {
                    foreach (ManagementObject volumeObject in volumeObjects)
                    {
                        try
                        {
                            var deviceId = (string)volumeObject.GetPropertyValue(DeviceIDPropertyName);
                            Guid volumeId = Guid.Empty;
                            if (ParseFullVolumeId(deviceId, out volumeId))
                            {
                                volumes.Add(new WmiWin32Volume(volumeId));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            return volumes;
        }



        /// <summary>
        /// Drops A and B from the free letters and returns the last remaining one in the order
        /// Volume.GetFreeDriveLetters yields; Last throws InvalidOperationException when none
        /// remain.
        /// </summary>
        public static string GetLastAvailableDriveLetter()
        {
            string result = "";
            result = Volume.GetFreeDriveLetters(Volume.DriveLetterTypes.AllLetters)
                .Where(letter => letter != "A" && letter != "B")
                .Last();

            return result;
        }



        public Guid Id
        {
            get;
            private set;
        }



        public string FullVolumeId
        {
            // The B format wraps the GUID in braces, giving the \\?\Volume{...}\ shape that
            // ParseFullVolumeId reverses.
            get { return string.Format("{0}{1}{2}", VolumeIdPrefix, Id.ToString("B"), VolumeIdSuffix); }
        }



        public string Label
        {
            get
            {
                // A null WMI value becomes an empty string, so callers never get null.
                object value = VolumeObject[this.GetMemberName(o => o.Label)] ?? string.Empty;
                return value.ToString();
            }
        }



        public string FileSystem
        {
            get
            {

                object value = VolumeObject[this.GetMemberName(o => o.FileSystem)] ?? string.Empty;
                return value.ToString();
            }
        }



        public UInt64 Capacity
        {
            get
            {
                // Null maps to 0; otherwise the unboxing cast needs the value boxed as UInt64,
                // which is the WMI type of this property.
                var value = VolumeObject[this.GetMemberName(o => o.Capacity)];
                if (value == null)
                {
                    return 0;
                }

                return (UInt64)value;
            }
        }



        public UInt64 FreeSpace
        {
            get
            {
                // Same null-to-0 rule and UInt64 unboxing as Capacity.
                var value = VolumeObject[this.GetMemberName(o => o.FreeSpace)];
                if (value == null)
                {
                    return 0;
                }

                return (UInt64)value;
            }
        }



        private ManagementObject VolumeObject
        {
            // Queries WMI only while nothing is cached; after that, values stay as of the last
            // query until Refresh or a mutating method reloads them.
            get { return _volumeObject ?? GetWMIWin32VolumeObject(); }
        }



        /// <summary>
        /// Re-queries the volume first and returns an empty list if no object is held or anything
        /// throws; otherwise it lists the non-blank Name values of associated
        /// WMIHelper.WMIClass_Win32_Directory objects, which GetDiskNumber scans for a drive-letter
        /// root.
        /// </summary>
        public IList<string> GetVolumeMountPoints()
        {
            List<string> result = new List<string>();

            try
            {
                if (GetWMIWin32VolumeObject() != null)
                {
                    // Backslashes are doubled for the WMI object path, so the key names the
                    // DeviceID \\?\Volume{...}\ as stored.
                    string associatedWMIQuery = string.Format(@"Win32_Volume.DeviceID=""\\\\?\\Volume{0}\\""", Id.ToString("B"));
                    ManagementObjectCollection associatedWMIResults = WelmeVio.IO.WMIHelper.QueryWMIAssociation(associatedWMIQuery, WMIHelper.WMIClass_Win32_Directory);
                    foreach (var associatedWmiResult in associatedWMIResults)
                    {
                        var name = associatedWmiResult.GetPropertyValue("Name") as string;
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            result.Add(name);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }



        /// <summary>
        /// WMI call errors are wrapped in a Win32Exception that keeps the inner exception, and a
        /// nonzero ReturnValue is thrown as a Win32Exception carrying that value as its code.
        /// </summary>
        public void Format(Win32VolumeFileSystem fileSystem, bool quickFormat, uint clusterSize, string label)
        {
            CheckVolumeObject();

            string methodName = "Format";
            string returnValue = string.Empty;

            // Lazy builds the message only when a failure path needs it.
            Lazy<string> exceptionMessageValue = new Lazy<string>(() => string.Format(@"Failed formatting volume '\\Volume\{0}\'", Id));

            try
            {
                ManagementBaseObject formatParametersObject = VolumeObject.GetMethodParameters(methodName);
                formatParametersObject["FileSystem"] = fileSystem.ToString();
                formatParametersObject["QuickFormat"] = quickFormat;
                formatParametersObject["ClusterSize"] = clusterSize;
                formatParametersObject["Label"] = label;
                formatParametersObject["EnableCompression"] = false;

                // Refresh runs after the call so that cached values such as FileSystem and Label
                // reflect the formatted volume.
                ManagementBaseObject returnParameters = VolumeObject.InvokeMethod(methodName, formatParametersObject, null);
                returnValue = returnParameters["ReturnValue"].ToString();
                Refresh();
            }
            catch (Exception ex)
            {
                throw new Win32Exception(exceptionMessageValue.Value, ex);
            }

            uint returnValueUInt = 0;
            // If ReturnValue does not parse, returnValueUInt stays 0, so the thrown code is 0; a
            // ReturnValue of "5" throws code 5.
            if (!uint.TryParse(returnValue, out returnValueUInt) || (returnValueUInt != 0))
            {
                throw new Win32Exception(Convert.ToInt32(returnValueUInt), exceptionMessageValue.Value);
            }
        }



        /// <summary>
        /// Same check, call, refresh and error rules as Format; directory is passed as given, for
        /// example "Q:\" from GetDiskNumber.
        /// </summary>
        public void AddMountPoint(string directory)
        {
            CheckVolumeObject();

            string methodName = "AddMountPoint";
            string returnValue = string.Empty;

            Lazy<string> exceptionMessageValue = new Lazy<string>(() => string.Format(@"Failed adding a mount point '{1}' for volume '\\Volume\{0}\'", Id, directory));

            try
            {
                ManagementBaseObject methodParametersObject = VolumeObject.GetMethodParameters(methodName);
                methodParametersObject["Directory"] = directory;

                ManagementBaseObject returnParameters = VolumeObject.InvokeMethod(methodName, methodParametersObject, null);
                returnValue = returnParameters["ReturnValue"].ToString();
                Refresh();
            }
            catch (Exception ex)
            {
                throw new Win32Exception(exceptionMessageValue.Value, ex);
            }

            uint returnValueUInt = 0;
            if (!uint.TryParse(returnValue, out returnValueUInt) || (returnValueUInt != 0))
            {
                throw new Win32Exception(Convert.ToInt32(returnValueUInt), exceptionMessageValue.Value);
            }
        }



        /// <summary>
        /// Same check, call, refresh and error rules as Format, with Force and Permanent passed
        /// straight to WMI.
        /// </summary>
        public void Dismount(bool force, bool permanent)
        {
            CheckVolumeObject();

            string methodName = "Dismount";
            string returnValue = string.Empty;

            Lazy<string> exceptionMessageValue = new Lazy<string>(() => string.Format(@"Failed dismounting volume '\\Volume\{0}\'", Id));

            try
            {
                ManagementBaseObject methodParametersObject = VolumeObject.GetMethodParameters(methodName);
                methodParametersObject["Force"] = force;
                methodParametersObject["Permanent"] = permanent;

                ManagementBaseObject returnParameters = VolumeObject.InvokeMethod(methodName, methodParametersObject, null);
                returnValue = returnParameters["ReturnValue"].ToString();
                this.Refresh();
            }
            catch (Exception ex)
            {
                throw new Win32Exception(exceptionMessageValue.Value, ex);
            }

            uint returnValueUInt = 0;
            if (!uint.TryParse(returnValue, out returnValueUInt) || (returnValueUInt != 0))
            {
                throw new Win32Exception(Convert.ToInt32(returnValueUInt), exceptionMessageValue.Value);
            }
        }



        /// <summary>
        /// Replaces the cached object with a fresh query result; if no volume matches any more, the
        /// old object stays cached.
        /// </summary>
        public void Refresh()
        {
            GetWMIWin32VolumeObject();
        }



        /// <summary>
        /// Returns false with both indexes at -1 for Guid.Empty, or false when any step throws;
        /// exceptions are traced, not rethrown.
        /// </summary>
        public bool GetDiskNumber(out int diskIndex, out int partitionIndex)
        {
            bool result = false;
            diskIndex = -1;
            partitionIndex = -1;

            if (Id == Guid.Empty)
            {
                return result; // fail
            }

            try
            {
                Refresh();

                var mountPoints = GetVolumeMountPoints();

                // search for a mount point with a drive letter assigned
                var driveLetter = mountPoints.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s) && s.Length == 3 && s.EndsWith(@":\"));

                var isTemporaryDriveLetterUsed = false;
                // A match such as E:\ is kept as is and only its first character is used below;
                // without a match, a free letter such as Q is mounted as Q:\ and flagged for
                // removal.
                if (string.IsNullOrWhiteSpace(driveLetter))
                {
                    driveLetter = GetLastAvailableDriveLetter();
                    AddMountPoint(driveLetter + @":\");
                    isTemporaryDriveLetterUsed = true;
                }

                try
                {
                    // The letter E becomes Win32_LogicalDisk.DeviceID="E:"; a null partition
                    // throws on GetPropertyValue and ends in the outer catch with false.
                    using (var partition = GetWMIWin32DiskPartition(driveLetter[0]))
                    {
                        partitionIndex = Convert.ToInt32(partition.GetPropertyValue("Index"));
                        diskIndex = Convert.ToInt32(partition.GetPropertyValue("DiskIndex"));
                    }
                }
                finally
                {
                    // The temporary letter is removed whether or not the lookup above succeeds.
                    if (isTemporaryDriveLetterUsed)
                    {
                        try
                        {
                            // Cleanup failures are only traced, so they do not turn indexes
                            // already read into a false result.
                            DiskPart.RemoveAssignedDriveLetter(driveLetter[0]);
                        }
                        catch (Exception ex)
                        {
                            ex.Trace();
                        }
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                ex.Trace();
                result = false;
            }

            return result;
        }



        #region Object overrides

        public override string ToString()
        {
            return FullVolumeId;
        }

        #endregion



        #region Helpers

        private ManagementObject GetWMIWin32VolumeObject()
        {
            string query = VolumeByIdQuery.FormatWith(Id.ToString("B"));

            var volumeObjects = WelmeVio.IO.WMIHelper.QueryWMI(query);

            if (volumeObjects != null)
            {
                foreach (ManagementObject volumeObject in volumeObjects)
                {
                    // Disposes the previously cached object before the first match replaces it;
                    // using on a null reference does nothing.
                    using (_volumeObject)
                    {
                    }
                    _volumeObject = volumeObject;
                    break;
                }
            }

            // When the query returns null or no rows, the previous cache, possibly null, is
            // returned unchanged.
            return _volumeObject;
        }



        private void CheckVolumeObject()
        {
            GetWMIWin32VolumeObject();

            if (_volumeObject == null)
            {
                throw new Win32Exception(UnknownError,
                    string.Format("Volume ID '{0}' does not represent a valid volume.", Id));
            }
        }

        /// <summary>
        /// Returns the first WMIHelper.WMIClass_Win32_DiskPartition object associated with that
        /// letter's logical disk, or null when there is none.
        /// </summary>
        private ManagementObject GetWMIWin32DiskPartition(char driveLetter)
        {

            ManagementObject physicalDiskObject = null;

            string associatedWMIQuery = string.Format(@"Win32_LogicalDisk.DeviceID=""{0}:""", driveLetter);
            ManagementObjectCollection associatedWMIResults = WelmeVio.IO.WMIHelper.QueryWMIAssociation(associatedWMIQuery, WMIHelper.WMIClass_Win32_DiskPartition);
            foreach (ManagementObject associatedWMIResult in associatedWMIResults)
            {
                physicalDiskObject = associatedWMIResult;
                break;
            }

            return physicalDiskObject;
        }

        #endregion
    }
}
