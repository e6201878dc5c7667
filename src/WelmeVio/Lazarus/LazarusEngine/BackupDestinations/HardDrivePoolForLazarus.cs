/*
 * Provides a hard-drive pool backup destination for the Lazarus engine. It offers five backup
 * schemes and builds the setting pages for the UI. Encryption password changes and tests go
 * through the IBackupEncryptionManager resolved from the Ninject kernel. Mount, unmount, cleanup
 * and media-usage calls go through the nested CActions, which Initialize installs and which hand
 * the base behaviour to CLazarusActionsHelper and LazarusDestinationHelper. The CBFS handler and
 * encryption backup directory are runtime-only state, and the directory can only change while no
 * handler is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Text;
using WelmeVio.Win32;
using Ninject;

namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
    /// <seealso cref="HardDrive" />
    [Serializable]
    [ClassSetting(ClassSectionType.Lazarus)]
    public class HardDrivePoolForLazarus : HardDrivePool, ILazarusBackupDestination
    {
        #region Obsolete properties

        [ObsoleteSetting]
        bool isNonEmptyEncryptionPasswordRequired = false;

        [ObsoleteSetting]
        bool encryptCatalogueAtDestination = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for new instances; both arguments go to HardDrivePool unchanged.
        /// </summary>
        public HardDrivePoolForLazarus(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        {
        }

        /// <summary>
        /// Deserialization constructor used for this [Serializable] type; it adds nothing beyond
        /// the base.
        /// </summary>
        public HardDrivePoolForLazarus(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Runs once before the type is first used, loading the localized setting strings declared
        /// on this type.
        /// </summary>
        static HardDrivePoolForLazarus()
        {
            LocalizedSettings.Load(typeof(HardDrivePoolForLazarus));
        }
        #endregion

        /// <summary>
        /// Each call builds new scheme instances from this destination's engine capabilities, so
        /// callers never share scheme objects.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[] {
                new DailyRotatingFullForLazarus(engineCapabilities), 
                new DailyWeeklyRotatingFullForLazarus(engineCapabilities),
                new DailyWeeklyMonthlyRotatingFullForLazarus(engineCapabilities),
                new DailyBackupWeeklyRotatingForLazarus(engineCapabilities),                
                new MonthBasedArchiveForLazarus(engineCapabilities),
        };
        }

        /// <summary>
        /// Always adds the pool options page; the media check page is added only when the UI
        /// context is Backup. Both pages use the same help entry.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            List<ExpandableSettingControl> pages = new List<ExpandableSettingControl>();

            //HardDrivePoolOptionsControl
            HardDrivePoolOptionsControl hardDrivePoolOptionsControl = new HardDrivePoolOptionsControl(this);
            pages.Add(hardDrivePoolOptionsControl.ToExpandableControl(Help.HelpFactory.GetHelpDictionary().Get(BA.Help.Keys.Manage.Destination.removableSystemProtection)));

            //should be default option is selected or advanced
            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup)
            {
                // Media check options.
                MediaCheckOptionsControlNew ctrlCheckOptions = new MediaCheckOptionsControlNew(MediaCheckOptions);
                pages.Add(ctrlCheckOptions.ToExpandableControl(Help.HelpFactory.GetHelpDictionary().Get(BA.Help.Keys.Manage.Destination.removableSystemProtection)));
            }
            return pages.ToArray();
        }

        /// <summary>
        /// The test medium is a HardDrive with the fixed label "TEST".
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
            return new HardDrive("TEST");
        }

        /// <summary>
        /// NTFS compression, NTFS encryption and network connections are all reported as
        /// unavailable for this destination.
        /// </summary>
        public override bool AllowsNTFSCompression
        {
            get { return false; }
        }

        public override bool AllowsNTFSEncryption
        {
            get { return false; }
        }

        public override bool AllowsNetworkConnection
        {
            get { return false; }
        }

        public bool SupportsFilesAndFoldersSelections
        {
            get { return false; }
        }

        /// <summary>
        /// The setter discards its value, so the getter returns false whatever is assigned.
        /// </summary>
        public bool UseAllAvailableSpaceActive
        {
            get { return false; }
            set { }
        }

        #region IBackupDestinationWithEncryption
        /// <summary>
        /// Changes the encryption password.
        /// </summary>
        /// <param name="progress">The progress notification.</param>
        /// <param name="backupBaseDir">The backup base directory.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>
        public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
        {
            // The manager is resolved from the kernel on each call rather than held by the
            // destination.
            IBackupEncryptionManager cbfsManager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
            cbfsManager.ChangeEncryptionPassword(progress, backupBaseDir, oldPassword, newPassword);
        }

        /// <summary>
        /// Gets a value indicating whether this instance requires executor to change encryption password.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance requires executor to change encryption password; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresExecutorToChangeEncryptionPassword => true;


        /// <summary>
        /// Cleans up after encryption password changed.
        /// </summary>
        /// <param name="backupBaseDir">The backupBase directory.</param>
        public void CleanUpAfterEncryptionPasswordChanged(string backupBaseDir)
        {
            IBackupEncryptionManager cbfsManager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
            cbfsManager.CleanUpAfterEncryptionPasswordChanged(backupBaseDir);
        }
        #endregion

        #region IBackupDestinationWithEncryption - Test password
        /// <summary>
        /// Finds the job's backup base directory under the destination's backup subfolder, then
        /// tests the password against that directory's parent folder. No connection is opened
        /// first, so the drive must already be reachable.
        /// </summary>
        public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
        {
            var destination = GetDestinationWithBackupSubFolder(this);

            var backupDate = LazarusEngineHelper.GetBackupBaseDirectory(destination, machineNameJobKey);
            return EncryptionAesJobEncryptionKeyHelper.TestPasswordAtBackupLocation(backupDate.Parent.LogicalPath, machineNameJobKey, passwordToTest);
        }
        #endregion

        #region Implementors

        /// <summary>
        /// Each override hands its base implementation as a delegate to CLazarusActionsHelper,
        /// together with the owning destination, so the Lazarus steps wrap the pool's own
        /// behaviour.
        /// </summary>
        [Serializable]
        protected new class CActions : HardDrivePool.CActions
        {
            /// <summary>
            /// Owning destination, passed to every helper call.
            /// </summary>
            HardDrivePoolForLazarus dest;

            public CActions(HardDrivePoolForLazarus dest)
                : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsCleanup => true;

            public override void CleanupDestination()
            {
                // SupportsCleanup is always true here, so the helper receives the base cleanup.
                var cleanup = CLazarusActionsHelper.GetBaseCleanupOrEmpty(SupportsCleanup, base.CleanupDestination);

                // DoUnmount is passed in so the helper can unmount as part of cleanup.
                CLazarusActionsHelper.CleanupDestination(cleanup, DoUnmount, dest);
            }

            protected override MountResult DoMount(MountOptions options)
            {
                // Passes this class's DoUnmount override, not the base one, next to the base
                // mount.
                return CLazarusActionsHelper.DoMount(options, base.DoMount, this.DoUnmount, dest);
            }

            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                return CLazarusActionsHelper.DoUnmount(options, base.DoUnmount, dest);
            }

            public override bool SupportsMediaUsage => true;

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
            {
                // The medium, the engine byte count and the engine are ignored; figures come from
                // the disk at the destination path.
                return LazarusDestinationHelper.GetMediaUsage(dest, MediaUsageSection.lsDefaultHeaderFormat);
            }
        }
        #endregion

        #region Fields and Properties

        /// <summary>
        /// NonSerialized and NonSetting keep the handler out of serialization and stored settings.
        /// While it is non-null, UpdateEncryptionBackupDirectory refuses a new path.
        /// </summary>
        [NonSetting, NonSerialized]
        private ICBFSConnectHandler _cbfsHandler = null;

        public ICBFSConnectHandler CbfsHandler
        {
            get { return _cbfsHandler; }
            set { _cbfsHandler = value; }
        }


        /// <summary>
        /// Runtime-only path with the same exclusions as the handler; it stays null until
        /// UpdateEncryptionBackupDirectory sets it.
        /// </summary>
        [NonSetting, NonSerialized]
        private string _encryptionBackupDirectory = null;
        public string EncryptionBackupDirectory => _encryptionBackupDirectory;

        public void UpdateEncryptionBackupDirectory(string path)
        {
            // The comparison ignores case, so "D:\Backup" against "d:\backup" returns here.
            // Re-sending the current path never throws, even after a handler exists. Two nulls
            // also compare equal.
            if (string.Compare(path, _encryptionBackupDirectory, true) == 0) return;
            // A different path is rejected once a handler has been assigned through CbfsHandler.
            if (_cbfsHandler != null) throw new InvalidOperationException($"Unable to set the {nameof(EncryptionBackupDirectory)}. The CBFS is initialized already.");
            _encryptionBackupDirectory = path;
        }

        /// <summary>
        /// Gives an empty string when there is no handler or its VirtualDirectory is null.
        /// </summary>
        public string EncryptionVirtualDirectory => _cbfsHandler?.VirtualDirectory ?? string.Empty;

        #endregion

        /// <summary>
        /// Runs after base initialization so that the values set here are the ones left in place.
        /// The deserializing flag is not checked, so new and restored instances end up the same.
        /// </summary>
        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            _allowsSubdirectory = false;

            // Replaces the actions object so mount, unmount, cleanup and media usage go through
            // the Lazarus helpers.
            myActions = new CActions(this);
        }
    }
}
