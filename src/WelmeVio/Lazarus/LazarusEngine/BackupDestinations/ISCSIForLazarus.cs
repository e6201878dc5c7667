/*
 * Provides an iSCSI backup destination for the Lazarus engine. It has a single daily scheme, one
 * options page, and encryption password change, test and cleanup through IBackupEncryptionManager.
 * Before a password change the iSCSI connection is tested. A password test holds a
 * BackupDestinationConnector open for its duration. The nested CActions, installed by Initialize,
 * route mount, unmount, cleanup and media usage through CLazarusActionsHelper and
 * LazarusDestinationHelper. The CBFS handler and encryption backup directory are runtime-only
 * fields; the directory is frozen once a handler is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.IO;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Win32;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.BackupEngines.Lazarus;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.DependencyInjection;
using Ninject;
using WelmeVio.Lazarus.LazarusEngine.BackupSchemes;

namespace WelmeVio.Lazarus.LazarusEngine.BackupDestinations
{
    [Serializable]
    [ClassSetting(ClassSectionType.Lazarus)]
    public class ISCSIForLazarus : ISCSI, ILazarusBackupDestination
    {
        #region Localized settings

        /// <summary>
        /// Error connecting to {0}. Details: {1}
        /// </summary>
        [LocalizedSettingVerification(2)]
        [LocalizedSetting]
        private static string lsFailToAccess2 = "Error connecting to {0}. Details: {1}";



        #endregion

        #region Obsolete properties

        [ObsoleteSetting]
        bool isNonEmptyEncryptionPasswordRequired = false;

        [ObsoleteSetting]
        bool encryptCatalogueAtDestination = false;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor for new instances; both arguments go to ISCSI unchanged.
        /// </summary>
        public ISCSIForLazarus(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        {
        }

        /// <summary>
        /// Deserialization constructor for this [Serializable] type; all state comes from the base.
        /// </summary>
        public ISCSIForLazarus(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Loads this type's localized strings, including lsFailToAccess2, once before first use.
        /// </summary>
        static ISCSIForLazarus()
        {
            LocalizedSettings.Load(typeof(ISCSIForLazarus));
        }

        #endregion

        public override bool IsServerFileSystemRequired =>true;

        public override bool IsPathPermitted => false;

        /// <summary>
        /// Only one scheme is offered for this destination, built from its engine capabilities.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[] { 
                new ISCSIDailyForLazarus(engineCapabilities)
        };
        }

        /// <summary>
        /// Builds a single options page, passed an empty help key.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            List<ExpandableSettingControl> pages = new List<ExpandableSettingControl>();

            ISCSIOptionsControl page = new ISCSIOptionsControl(this);
            pages.Add(page.ToExpandableControl(""));

            return pages.ToArray();
        }


        #region Implementors

        /// <summary>
        /// Wraps the ISCSI actions the same way as the other Lazarus destinations: each override
        /// hands its base method to CLazarusActionsHelper together with the owning destination.
        /// </summary>
        [Serializable]
        protected new class CActions : ISCSI.CActions
        {
            /// <summary>
            /// Owning destination, passed to every helper call.
            /// </summary>
            ISCSIForLazarus dest;

            public CActions(ISCSIForLazarus dest)
                : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsCleanup => true;

            public override void CleanupDestination()
            {
                // SupportsCleanup is always true, so the base cleanup is what the helper receives.
                var cleanup = CLazarusActionsHelper.GetBaseCleanupOrEmpty(SupportsCleanup, base.CleanupDestination);

                CLazarusActionsHelper.CleanupDestination(cleanup, DoUnmount, dest);
            }

            protected override MountResult DoMount(MountOptions options)
            {
                // The override DoUnmount goes in beside base.DoMount, so the helper has this
                // class's unmount path.
                return CLazarusActionsHelper.DoMount(options, base.DoMount, this.DoUnmount, dest);
            }

            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                return CLazarusActionsHelper.DoUnmount(options, base.DoUnmount, dest);
            }

            public override bool SupportsMediaUsage => true;

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine, BackupEngine engine)
            {
                // The medium and engine arguments are unused; usage is read from the disk at
                // DestinationPath.
                return LazarusDestinationHelper.GetMediaUsage(dest, MediaUsageSection.lsDefaultHeaderFormat);
            }
        }
        #endregion

        #region IBackupDestinationWithDestinationPath

        public bool SupportsFilesAndFoldersSelections
        {
            get { return false; }
        }

        /// <summary>
        /// Assignments are discarded; the getter stays false.
        /// </summary>
        public bool UseAllAvailableSpaceActive
        {
            get { return false; }
            set { }
        }

        #endregion

        #region IBackupDestinationWithEncryption
        /// <summary>
        /// Changes the encryption password.  Used only for Lazorus.
        /// </summary>
        /// <param name="progress">The progress notification.</param>
        /// <param name="backupBaseDir">The base directory of the backup.</param>
        /// <param name="oldPassword">The old password.</param>
        /// <param name="newPassword">The new password.</param>

        public void ChangeEncryptionPassword(IProgress<int> progress, string backupBaseDir, string oldPassword, string newPassword)
        {
            // Filled by TestConnection through the ref argument and used as the exception message.
            string sError = String.Empty;
            // if we don't have connection to the iscsi don't call the CBFSConnect 
            if (base.TestConnection(ref sError, null, null, null).Status >= BackupReportStatus.Errors)
            {
                // Any status at or above Errors stops here, so the encryption manager is never
                // reached without a working connection.
                throw new ApplicationException(sError);
            }

            // Resolved from the kernel on each call; nothing is cached on the destination.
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

        /// <summary>
        /// Validates password.
        /// </summary>
        public bool TestEncryptionPassword(string passwordToTest, IMachineNameJobKey machineNameJobKey)
        {
            // The using block disposes the connector when the test returns or throws.
            using (var connector = new BackupDestinationConnector(this, false))
            {
                var result = connector.Connect();
                if (!result.Success)
                {
                    // Reports DestinationPath and the connector's error message; a null message is
                    // replaced by an empty string, so the format always gets both arguments.
                    throw new ApplicationException(lsFailToAccess2.FormatWith(DestinationPath, result.ErrorMessage ?? string.Empty));
                }

                var destination = GetDestinationWithBackupSubFolder(this);

                // Finds the job's backup base directory under the backup subfolder; the password
                // is tested against its parent folder.
                var backupDate = LazarusEngineHelper.GetBackupBaseDirectory(destination, machineNameJobKey);
                return EncryptionAesJobEncryptionKeyHelper.TestPasswordAtBackupLocation(backupDate.Parent.LogicalPath, machineNameJobKey, passwordToTest);
            }
        }
        #endregion

        #region Fields and Properties

        [NonSetting, NonSerialized]
        private ICBFSConnectHandler _cbfsHandler = null;

        public ICBFSConnectHandler CbfsHandler
        {
            get { return _cbfsHandler; }
            set { _cbfsHandler = value; }
        }


        /// <summary>
        /// Runtime-only, like the handler; it stays null until UpdateEncryptionBackupDirectory sets
        /// it.
        /// </summary>
        [NonSetting, NonSerialized]
        private string _encryptionBackupDirectory = null;
        public string EncryptionBackupDirectory => _encryptionBackupDirectory;

        public void UpdateEncryptionBackupDirectory(string path)
        {
            // The case-insensitive match lets the current path, in any letter case, be re-sent
            // without error even after a handler exists.
            if (string.Compare(path, _encryptionBackupDirectory, true) == 0) return;
            // A different path is rejected once a handler is assigned.
            if (_cbfsHandler != null) throw new InvalidOperationException($"Unable to set the {nameof(EncryptionBackupDirectory)}. The CBFS is initialized already.");
            _encryptionBackupDirectory = path;
        }

        /// <summary>
        /// Empty string when no handler is assigned or it has no virtual directory.
        /// </summary>
        public string EncryptionVirtualDirectory => _cbfsHandler?.VirtualDirectory ?? string.Empty;

        #endregion

        /// <summary>
        /// Unlike the hard-drive pool, subdirectory support is left as the base sets it; only the
        /// actions object is replaced.
        /// </summary>
        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);

            myActions = new CActions(this);
        }
    }
}
