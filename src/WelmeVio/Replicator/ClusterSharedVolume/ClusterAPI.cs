/*
 * Wraps the cluster shared volume functions in ResUtils.dll so callers work with Path values and
 * exceptions instead of Boolean or numeric results. Each wrapper passes the path's text to the
 * native call and sends any failure code to ProcessError. ProcessError turns the
 * backup-in-progress code into ConcurrentCSVBackupException and any other non-zero code into
 * ClusterException. The two lookups then parse the filled buffer back into a Path. The latest
 * stored code lives in one static field shared by all callers and is read through LastError, and
 * ClusterException builds its message from the code, a localized enum name or a general template,
 * and the caller's context text.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using WelmeVio.Globalization;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator.ClusterSharedVolume
{
    class ClusterAPI
    {
        /// <summary>
        /// PrepareSharedVolumeForBackup and ClearBackupState overwrite this on every call,
        /// including with 0 on success, while the two lookups write it only when the native call
        /// reports failure, so after a successful lookup it can still hold an older code.
        /// </summary>
        static int errorCode = 0;
        //* DLL imports
        [DllImport("ResUtils.Dll", CharSet = CharSet.Auto, EntryPoint = "ClusterIsPathOnSharedVolume", SetLastError = true)]
        static extern bool ClusterIsPathOnSharedVolume(string Name);
        [DllImport("ResUtils.Dll", CharSet = CharSet.Auto, EntryPoint = "ClusterGetVolumePathName", SetLastError = true)]
        static extern bool ClusterGetVolumePathName(string Name, StringBuilder volumePathName, int bufferLength);
        [DllImport("ResUtils.Dll", CharSet = CharSet.Auto, EntryPoint = "ClusterGetVolumeNameForVolumeMountPoint", SetLastError = true)]
        static extern bool ClusterGetVolumeNameForVolumeMountPoint(string volumeMountPoint, StringBuilder volumeName, int bufferLength);
        [DllImport("ResUtils.Dll", CharSet = CharSet.Auto, EntryPoint = "ClusterPrepareSharedVolumeForBackup", SetLastError = true)]
        static extern int ClusterPrepareSharedVolumeForBackup(string csvDir, StringBuilder volumePathName, out int lenVolumePathName, StringBuilder volumeGuidPath, out int lenVolumeGuidPath);
        [DllImport("ResUtils.Dll", CharSet = CharSet.Auto, EntryPoint = "ClusterClearBackupStateForSharedVolume", SetLastError = true)]
        static extern int ClusterClearBackupStateForSharedVolume(string volumePathName);
        [DllImport("kernel32.dll")]
        static extern Int32 GetLastError();
        //* DLL imports
        internal static int LastError
        {
            get
            {
                return errorCode;
            }
        }
        /// <summary>
        /// The native Boolean is returned as is; no failure code is read or stored here, so no
        /// exception can come from this wrapper.
        /// </summary>
        public static bool IsPathOnSharedVolume(Path path)
        {
            return ClusterIsPathOnSharedVolume(path.FullPath);
        }
        public static Path GetVolumeMountPoint(Path path)
        {
            StringBuilder volumePathName = new StringBuilder(256);
            // A false result means the lookup failed; the Win32 code is then read and handed to
            // ProcessError, which throws for any non-zero code, so parsing below runs only on
            // success or when that code is 0.
            if (!ClusterGetVolumePathName(path.FullPath, volumePathName, volumePathName.Capacity + 1))
            {
                // GetLastError() returns Win32 error as spec'ed in http://msdn.microsoft.com/en-us/library/ms681383(VS.85).aspx
                errorCode = GetLastError();
                ProcessError(errorCode, String.Format("GetVolumeMountPoint {0}", path));
            }

            // Path.Empty is what the caller gets when parsing the buffer text throws, because the
            // exception is swallowed.
            Path retPath = Path.Empty;
            try { retPath = Path.FromString(volumePathName.ToString()); }
            catch { }
            return retPath;
        }
        public static Path GetVolumeNameForVolumeMountPoint(Path path)
        {
            StringBuilder volumeNamePath = new StringBuilder(256);
            // Unlike the other wrappers this passes LogicalPath rather than FullPath to the native
            // call.
            if (!ClusterGetVolumeNameForVolumeMountPoint(path.LogicalPath, volumeNamePath, volumeNamePath.Capacity + 1))
            {
                // GetLastError() returns Win32 error as spec'ed in http://msdn.microsoft.com/en-us/library/ms681383(VS.85).aspx
                errorCode = GetLastError();
                ProcessError(errorCode, String.Format("GetVolumeNameForVolumeMountPoint {0}", path));
            }

            Path retPath = Path.Empty;
            try { retPath = Path.FromString(volumeNamePath.ToString()); }
            catch { }
            return retPath;
        }
        public static Path PrepareSharedVolumeForBackup(Path csvPath)
        {
            StringBuilder volumePathName = new StringBuilder(256);
            StringBuilder volumeGuidPath = new StringBuilder(256);
            int lenVolumePathName = volumePathName.Capacity + 1;
            int lenVolumeGuidPath = volumeGuidPath.Capacity + 1;

            // This native call returns its status directly instead of through GetLastError, so the
            // result is stored and checked every time; only the volumeGuidPath buffer is turned
            // into the returned Path, and volumePathName is not read afterwards.
            errorCode = ClusterPrepareSharedVolumeForBackup(csvPath.FullPath, volumePathName, out lenVolumePathName, volumeGuidPath, out lenVolumeGuidPath);
            ProcessError(errorCode, String.Format("Prepare CSV Path : {0}", csvPath));

            return Path.FromString(volumeGuidPath.ToString());
        }
        public static void ClearBackupState(Path csvPath)
        {
            // The returned status goes straight to ProcessError, so 0 returns normally and
            // anything else throws.
            errorCode = ClusterClearBackupStateForSharedVolume(csvPath.FullPath);
            ProcessError(errorCode, String.Format("ClearBackupState {0}", csvPath));
        }
        /// <summary>
        /// Maps a status code to control flow: 0 returns, 5949 throws ConcurrentCSVBackupException
        /// carrying only the context text, and every other value throws ClusterException keeping
        /// the code, so a lookup failing with code 5 yields a ClusterException whose
        /// SystemErrorCode is 5.
        /// </summary>
        private static void ProcessError(int errorCode, string additionalInfo)
        {
            const int ERROR_SUCCESS = 0;
            // From ResUtil.h : ERROR_CLUSTER_BACKUP_IN_PROGRESS
            const int ERROR_CLUSTER_BACKUP_IN_PROGRESS = 5949;

            switch (errorCode)
            {
                case ERROR_SUCCESS:
                    break;
                case ERROR_CLUSTER_BACKUP_IN_PROGRESS :
                    throw new ConcurrentCSVBackupException(additionalInfo);
                default :
                    throw new ClusterException(errorCode, additionalInfo);
            }

        }
    }

    [Serializable]
    public class ClusterException : System.Exception
    {
        /// <summary>
        /// Template used when the code is not a member of ErrorCode; {0} receives the numeric code.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string generalClusterErrorMsg = "Cluster shared volume error {0}. Please contact the Support Team.";
        protected int errorCode = 0;
        /// <summary>
        /// A static constructor runs before the first instance is built, so LocalizedSettings.Load
        /// for this type has run before ShortErrorMessage first reads generalClusterErrorMsg.
        /// </summary>
        static ClusterException()
        {
            LocalizedSettings.Load(typeof(ClusterException));
        }
        protected string additionalInfo = string.Empty;
        /// <summary>
        /// The message is built in the base constructor call before the fields are set, which is
        /// why ShortErrorMessage is static and works only from its arguments.
        /// </summary>
        public ClusterException(int errorCode, string info)
            : base(ShortErrorMessage(errorCode, info))
        {
            this.errorCode = errorCode;
            this.additionalInfo = info;
        }
        public int SystemErrorCode
        {
            get
            {
                return errorCode;
            }
        }
        static string ShortErrorMessage(int errorCode, string additionalInfo)
        {
            // For code 5 and info "ClearBackupState X" this gives "Error code : 5 - " followed by
            // the text for 5, then " - ClearBackupState X.".
            return string.Format("Error code : {0} - {1} - {2}.", errorCode, ErrorCodeToErrorMessage(errorCode), additionalInfo);
        }
        static string ErrorCodeToErrorMessage(int errorCode)
        {
            ErrorCode retErrorCode = ErrorCode.SUCCESS;
            bool found = false;

            // Linear search over the enum values; the first equal value wins, and iterating as int
            // requires the enum to have an int underlying type.
            foreach (int value in Enum.GetValues(typeof(ErrorCode)))
            {
                if (errorCode == value)
                {
                    retErrorCode = (ErrorCode)value;
                    found = true;
                    break;
                }
            }

            // Known codes get their localized enum name; unknown ones fall back to the general
            // template with the number filled in.
            return found ? LocalizedEnums.ToString(retErrorCode) : string.Format(generalClusterErrorMsg, errorCode);
        }
    }
}
