using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.ServiceProcess;
using WelmeVio.FileCatalogue;
using WelmeVio.HelperApplications;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    /// <summary>
    /// A disk on an iSCSI target, reached through the Microsoft iSCSI initiator and mounted on this
    /// machine; the backup goes to the path the target is mounted on. The file, directory and
    /// imaging destinations derive from it.
    /// </summary>
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public abstract class ISCSI : FixedDestination, IBackupDestinationWithDestinationPath, WelmeVio.FileCatalogue.IBackupDestinationForFileCatalogues
    {
        /// <summary>
        /// The service name of the Microsoft iSCSI initiator.
        /// </summary>
        private const string InitiatorServiceName = "MSiSCSI";

        [LocalizedSetting]
        private static string lsName = "iSCSI target";

        [LocalizedSetting]
        private static string lsDescriptionLong = "Disk on an iSCSI target";

        [LocalizedSetting]
        private static string lsDescriptionShort = "iSCSI target";

        /// <summary>
        /// The path the target's volume is mounted on.
        /// </summary>
        [Setting]
        protected string path;

        [Setting]
        public ISCSIMountOptions MountOption = ISCSIMountOptions.MountInTempFolder;

        /// <summary>
        /// The target portal: the address (name or IP) the initiator asks for targets.
        /// </summary>
        [Setting]
        private string serverName;

        /// <summary>
        /// The iSCSI name (iqn...) of the target logged in to.
        /// </summary>
        [Setting]
        private string targetName;

        /// <summary>
        /// The CHAP user name; empty where the target asks for no authentication.
        /// </summary>
        [Setting]
        private string username;

        [EncryptedHiddenSetting]
        private string secret;

        /// <summary>
        /// Whether the session is logged out once the backup (or test) is done.
        /// </summary>
        [Setting]
        private bool attemptDisconnect = true;

        [LocalizedSetting]
        private static string lsServiceNotInstalled = "The Microsoft iSCSI initiator service is not installed";
        [LocalizedSetting]
        private static string lsNotLoggedIn = "Not logged in to the target";
        [LocalizedSetting]
        private static string lsNoVolume = "The target's disk has no volume to mount";
        [LocalizedSetting]
        private static string lsLoginFailed = "The target refused the login; check the target name and its access settings";
        [LocalizedSetting]
        private static string lsAuthenticationFailed = "The target refused the CHAP user name or secret";
        [LocalizedSetting]
        private static string lsTargetNotFound = "The portal offers no target of that name";
        [LocalizedSetting]
        private static string lsConnectionFailed = "The target portal could not be reached";
        [LocalizedSetting]
        private static string lsServiceNotRunning = "The Microsoft iSCSI initiator service is not running";

        /// <summary>
        /// The session of the current login, as iscsicli names it; null while not logged in.
        /// </summary>
        [NonSetting]
        private string sessionId;

        /// <summary>
        /// The folder the volume was mounted in by Mount for MountInTempFolder; null otherwise.
        /// </summary>
        [NonSetting]
        private string tempMountPath;

        static ISCSI()
        {
            LocalizedSettings.Load(typeof(ISCSI));
        }

        public ISCSI(BackupEngines.EngineCapabilities engineCapabilities, BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities)
        {
            HowToTestOptions = howToTestOptions;
            if (HowToTestOptions == null)
                throw new ArgumentNullException("howToTestOptions");
        }

        public ISCSI(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Secret
        {
            get { return secret; }
            set { secret = value; }
        }

        public bool AttemptDisconnect
        {
            get { return attemptDisconnect; }
            set { attemptDisconnect = value; }
        }

        /// <summary>
        /// Starts the iSCSI initiator service where it is stopped, and waits for it to run.
        /// </summary>
        public void CheckServiceState()
        {
            if (!IsServiceInstalled())
                throw new ISCSIException(lsServiceNotInstalled, ISDSC.SERVICE_NOT_RUNNING);
            using (var service = new System.ServiceProcess.ServiceController(InitiatorServiceName))
            {
                if (service.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    if (service.Status != System.ServiceProcess.ServiceControllerStatus.StartPending)
                        service.Start();
                    service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
        }

        /// <summary>
        /// Tells the initiator about the target portal (ServerName), so its targets can be listed
        /// and logged in to.
        /// </summary>
        public void AddTargetPortal()
        {
            RunIscsiCli("QAddTargetPortal", Quote(ServerName));
        }

        /// <summary>
        /// The names of the targets the portals known to the initiator offer.
        /// </summary>
        public List<string> GetTargets()
        {
            var targets = new List<string>();
            bool inList = false;
            foreach (string line in SplitLines(RunIscsiCli("ListTargets", "T")))
            {
                string trimmedLine = line.Trim();
                if (trimmedLine.StartsWith("Targets List", StringComparison.OrdinalIgnoreCase))
                    inList = true;
                else if (inList && trimmedLine.StartsWith("The operation", StringComparison.OrdinalIgnoreCase))
                    inList = false;
                else if (inList && trimmedLine.Length > 0)
                    targets.Add(trimmedLine);
            }
            return targets;
        }

        /// <summary>
        /// Logs in to TargetName, with CHAP where a user name is given.
        /// </summary>
        public void Login()
        {
            string output = string.IsNullOrEmpty(Username)
                ? RunIscsiCli("QLoginTarget", Quote(TargetName))
                : RunIscsiCli("QLoginTarget", Quote(TargetName), Quote(Username), Quote(Secret));
            Match match = Regex.Match(output, @"Session Id is\s+(\S+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ISCSIException(output.Trim(), ISDSC.LOGIN_FAILED);
            sessionId = match.Groups[1].Value;
        }

        /// <summary>
        /// Logs the session out; on failure message holds why.
        /// </summary>
        public bool Deauthenticate(ref string message)
        {
            if (sessionId == null)
            {
                message = lsNotLoggedIn;
                return false;
            }
            try
            {
                RunIscsiCli("LogoutTarget", sessionId);
                sessionId = null;
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The number of the disk the logged-in session brought, as Windows numbers disks.
        /// </summary>
        public uint DeviceNumber()
        {
            if (sessionId == null)
                throw new ISCSIException(lsNotLoggedIn, ISDSC.INVALID_SESSION_ID);
            bool inSession = false;
            foreach (string line in SplitLines(RunIscsiCli("SessionList")))
            {
                string[] pair = line.Split(new[] { ':' }, 2);
                if (pair.Length != 2)
                    continue;
                string name = pair[0].Trim();
                string value = pair[1].Trim();
                if (name.Equals("Session Id", StringComparison.OrdinalIgnoreCase))
                    inSession = value.Equals(sessionId, StringComparison.OrdinalIgnoreCase);
                else if (inSession && name.Equals("Device Number", StringComparison.OrdinalIgnoreCase))
                    return uint.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            throw new ISCSIException(lsNoVolume, ISDSC.TARGET_MAPPING_UNAVAILABLE);
        }

        /// <summary>
        /// The size in bytes of the target's disk.
        /// </summary>
        public ulong GetRawSize()
        {
            uint device = DeviceNumber();
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT Size FROM Win32_DiskDrive WHERE Index = " + device))
            {
                foreach (System.Management.ManagementObject disk in searcher.Get())
                    using (disk)
                        return Convert.ToUInt64(disk["Size"]);
            }
            throw new ISCSIException(lsNoVolume, ISDSC.TARGET_MAPPING_UNAVAILABLE);
        }

        /// <summary>
        /// Mounts the first volume of the target's disk as MountOption says: in a new temporary
        /// folder, on a free drive letter, or reached through its volume name; the destination path
        /// becomes where it is mounted.
        /// </summary>
        public void Mount()
        {
            int disk = (int)DeviceNumber();
            int volume = -1;
            foreach (string line in SplitLines(DiskPart.DiskPartExecute("select disk " + disk + "\r\ndetail disk\r\n", 120)))
            {
                Match match = Regex.Match(line, @"^\s*\*?\s*Volume\s+(\d+)\s", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    volume = int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                }
            }
            if (volume < 0)
                throw new ISCSIException(lsNoVolume, ISDSC.TARGET_MAPPING_UNAVAILABLE);

            string mountPoint;
            if (MountOption == ISCSIMountOptions.MountToDriveLetter)
            {
                string letter = null;
                foreach (string free in Volume.GetFreeDriveLetters(Volume.DriveLetterTypes.AllLetters))
                    if (free != "A" && free != "B") { letter = free; break; }
                if (letter == null)
                    throw new ISCSIException(lsNoVolume, ISDSC.TARGET_MAPPING_UNAVAILABLE);
                DiskPart.DiskPartExecute("select volume " + volume + "\r\nassign letter=" + letter + "\r\n", 120);
                mountPoint = letter + @":\";
            }
            else
            {
                tempMountPath = Traverser.Path.GetRandomTempFilePath("iSCSI").LogicalPath;
                System.IO.Directory.CreateDirectory(tempMountPath);
                DiskPart.DiskPartExecute("select volume " + volume + "\r\nassign mount=\"" + tempMountPath + "\"\r\n", 120);
                mountPoint = MountOption == ISCSIMountOptions.AccessTargetViaVolumeGUID
                    ? Volume.GetVolumeNameFromMountPoint(PathHandler.AddTrailingDirectorySeparator(tempMountPath))
                    : tempMountPath;
            }
            path = mountPoint;
        }

        /// <summary>
        /// Writes a file to the destination path, reads it back and deletes it.
        /// </summary>
        public void TestTarget()
        {
            string testFile = System.IO.Path.Combine(DestinationPath, "BA_iSCSI_test_" + Guid.NewGuid().ToString("N") + ".tmp");
            string content = "iSCSI test " + DateTime.UtcNow.ToString("o");
            System.IO.File.WriteAllText(testFile, content);
            try
            {
                if (System.IO.File.ReadAllText(testFile) != content)
                    throw new System.IO.IOException(testFile);
            }
            finally
            {
                System.IO.File.Delete(testFile);
            }
        }

        /// <summary>
        /// Removes the temporary folder Mount made (and the volume's mount point in it).
        /// </summary>
        public void CleanUp()
        {
            if (tempMountPath == null)
                return;
            Volume.DeleteVolumeMountPoint(tempMountPath);
            if (System.IO.Directory.Exists(tempMountPath))
                System.IO.Directory.Delete(tempMountPath);
            tempMountPath = null;
        }

        /// <summary>
        /// What the user can do about the iSCSI status code; empty for codes that only the raw
        /// message explains.
        /// </summary>
        public static string GetLocalizedErrorMessage(ISDSC code)
        {
            switch (code)
            {
                case ISDSC.LOGIN_FAILED:
                case ISDSC.LOGON_FAILED:
                    return lsLoginFailed;
                case ISDSC.AUTHENTICATION_FAILURE:
                case ISDSC.LOGIN_USER_INFO_BAD:
                    return lsAuthenticationFailed;
                case ISDSC.TARGET_NOT_FOUND:
                case ISDSC.NOT_FOUND:
                    return lsTargetNotFound;
                case ISDSC.CONNECTION_FAILED:
                case ISDSC.PORTAL_NOT_FOUND:
                    return lsConnectionFailed;
                case ISDSC.SERVICE_NOT_RUNNING:
                case ISDSC.SERVICE_UNAVAILABLE:
                    return lsServiceNotRunning;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Runs Windows' iSCSI initiator command line and returns what it wrote; a non-zero exit
        /// (iscsicli exits with the iSCSI status code) throws an ISCSIException with that code.
        /// </summary>
        private static string RunIscsiCli(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "iscsicli.exe"), string.Join(" ", arguments));
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new ISCSIException(output.Trim(), unchecked((uint)process.ExitCode));
                return output;
            }
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty) + "\"";
        }

        private static string[] SplitLines(string text)
        {
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Whether the iSCSI initiator service is installed on this machine.
        /// </summary>
        public static bool IsServiceInstalled()
        {
            return ServiceEx.IsServiceInstalled(InitiatorServiceName);
        }

        /// <summary>
        /// The target's volume must carry NTFS or ReFS (an image backup needs it).
        /// </summary>
        public virtual bool IsServerFileSystemRequired => false;

        /// <summary>
        /// Whether a folder on the target's volume may be given; where not, the backup goes to
        /// the volume's root.
        /// </summary>
        public virtual bool IsPathPermitted => true;

        public virtual string DestinationPath
        {
            get { return PathHandler.SanitizePath(RequestTranslate(path)); }
            set { path = IsPathPermitted || string.IsNullOrEmpty(value) ? value : Traverser.Path.FromString(value).VolumeRoot.LogicalPath; }
        }

        /// <summary>
        /// Whether the target's volume is mounted where the destination path lies.
        /// </summary>
        public bool IsMounted
        {
            get
            {
                string destinationPath = DestinationPath;
                return !string.IsNullOrEmpty(destinationPath) && System.IO.Directory.Exists(destinationPath);
            }
        }

        /// <summary>
        /// The volume of the target's disk, the one mounted where the destination path lies.
        /// </summary>
        public class DiskVolume
        {
            public DiskVolume(string volumeID)
            {
                VolumeID = volumeID;
            }

            /// <summary>
            /// The mount point of the volume (e.g. "E:\"), which the disk space calls take.
            /// </summary>
            public string VolumeID { get; private set; }
        }

        /// <summary>
        /// Throws an IOException where the target's volume is not mounted on the destination path.
        /// </summary>
        public DiskVolume GetDiskVolume()
        {
            if (!IsMounted)
                throw new System.IO.DirectoryNotFoundException(DestinationPath);
            return new DiskVolume(Volume.GetVolumePathName(DestinationPath));
        }

        public string DisplayPath
        {
            get { return this.DestinationPath; }
        }

        public override bool IsMountInTempFolder
        {
            get { return MountOption == ISCSIMountOptions.MountInTempFolder; }
        }

        public sealed override DestinationType DestinationType
        {
            get { return BA.BackupDestinations.DestinationType.ISCSI; }
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_DescriptionLong
        {
            get { return lsDescriptionLong; }
        }

        public override string UI_DescriptionShort
        {
            get { return lsDescriptionShort; }
        }

        public override GenericMedium CreateTestGenericMedium()
        {
            ISCSILocation result = new ISCSILocation();
            result.SetCache(new BackupCache());
            result.Cache.Type = BackupCacheType.MaxCacheSize;
            result.Cache.SizeOfCache = 200000000;
            return result;
        }

        #region CActions class
        [Serializable()]
        protected class CActions : DestinationActions
        {
            private ISCSI dest;
            private bool loggedInHere;
            internal CActions(ISCSI dest) : base(dest) { this.dest = dest; }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            /// <summary>
            /// A backup logs in to the target where its volume is not there yet; the session is
            /// then logged out again at the unmount.
            /// </summary>
            protected override MountResult DoMount(MountOptions options)
            {
                if (!dest.IsMounted)
                {
                    try
                    {
                        dest.Login();
                        loggedInHere = true;
                    }
                    catch (Exception e)
                    {
                        return MountResult.GetErroredResult(e.Message);
                    }
                }
                MountResult result = base.DoMount(options);
                result.RequiresUnmounting = result.RequiresDeauthentication = loggedInHere;
                return result;
            }

            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                string message = null;
                if (loggedInHere && options.RequiresDeauthentication)
                {
                    loggedInHere = false;
                    if (!dest.Deauthenticate(ref message))
                        WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, Category, string.Empty, message);
                }
                return base.DoUnmount(options);
            }

            /// <summary>
            /// The target is usable where its volume is mounted on the destination path (and, where
            /// required, carries a server file system).
            /// </summary>
            public override BackupReporting.DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                    throw new ArgumentNullException("checkArgs");

                var result = new BackupReporting.DestinationCheckSection();
                result.Status = BackupReporting.BackupReportStatus.Success;
                string destinationPath = dest.DestinationPath;
                if (string.IsNullOrWhiteSpace(destinationPath) || !System.IO.Directory.Exists(destinationPath))
                {
                    result.AddCondition(new BackupReporting.BackupCondition(BackupReporting.BackupConditionSeverity.Critical, BackupReporting.BackupConditionEnum.ISCSI_CANNOT_MOUNT, destinationPath, Category));
                    result.AddUnsuccessful(destinationPath);
                    return result;
                }
                result.AddSuccessful(destinationPath);
                return dest.IsServerFileSystemRequired ? Helper_DestinationFileSystemCheck(destinationPath, result) : result;
            }
        }
        #endregion
    }
}
