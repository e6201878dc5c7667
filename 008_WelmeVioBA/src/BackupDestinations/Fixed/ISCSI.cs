using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.ServiceProcess;
using WelmeVio.FileCatalogue;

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
            internal CActions(ISCSI dest) : base(dest) { this.dest = dest; }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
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
