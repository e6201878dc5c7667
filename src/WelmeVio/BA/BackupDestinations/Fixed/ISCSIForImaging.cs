/*
 * Defines an ISCSI destination for disk-imaging backups. It requires a server file system and
 * never accepts a path. It offers only the daily and custom-daily imaging schemes. It stores two
 * flags: whether old backups are deleted and whether all available space is used. Its nested
 * actions class hands media usage to a shared imaging helper. That helper uses the backup versions
 * assigned beforehand and measures each backup's size on the medium for the local machine.
 */
using System;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Replicator;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes.Fixed.ISCSI;
using WelmeVio.BA.BackupSchemes.Fixed;
using Environment = System.Environment;
using WelmeVio.BA.BackupEngines.WinImage;
using System.Data.Common;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class ISCSIForImaging : ISCSI, IDeleteOldBackupsProperty, IBackupDestinationForImaging
    {
     
        [SettingAttribute]
        private bool deleteOldBackups;

        [SettingAttribute]
        private bool useAllAvailableSpaceActive;

        public ISCSIForImaging(BackupEngines.EngineCapabilities engineCapabilities, BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions) { }

        public ISCSIForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Both of these overrides are constant: imaging to this destination always needs a server
        /// file system and never permits a destination path.
        /// </summary>
        public override bool IsServerFileSystemRequired => true;

        public override bool IsPathPermitted => false;

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            Controls.ISCSIOptionsControl optionsControl = new Controls.ISCSIOptionsControl(this);
            optionsControl.AutoSize = true;
            ExpandableSettingControl expandableControl = optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination));
            return new ExpandableSettingControl[] { expandableControl };
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[]
                {
                    new ISCSIDailyForImaging(engineCapabilities),
                    new ISCSIImagingCustomDailyScheme(engineCapabilities) 
                };
        }

        public bool DeleteOldBackups
        {
            get
            {
                return this.deleteOldBackups;
            }
            set
            {
                this.deleteOldBackups = value;
            }
        }

        /// <summary>
        /// Always true, so imaging through this destination also allows file and folder selections.
        /// </summary>
        public bool SupportsFilesAndFoldersSelections => true;

        public bool UseAllAvailableSpaceActive
        {
            get
            {
                return this.useAllAvailableSpaceActive;
            }
            set
            {
                this.useAllAvailableSpaceActive = value;
            }
        }

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            // Installs the imaging CActions after base initialization, so MediaUsage and
            // BackupVersions are available once the object is built or deserialized.
            myActions = new ISCSIForImaging.CActions(this);
        }

        #region CActions class
        [Serializable()]
        protected  class CActions : ISCSI.CActions, IWinImageDestinationActions
        {
            private ISCSIForImaging dest;
            
            #region IWinImageDestinationActions Members
            /// <summary>
            /// Set only through BackupVersions. It stays null until then and is passed as is to the
            /// media usage helper.
            /// </summary>
            private string[] backupVersions;
            
            public CActions(ISCSIForImaging dest)
                : base(dest)
            {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage
            {
                get { return true; }
            }

            /// <summary>
            /// Delegates to ImagingDestinationHelper. The callback it passes measures one backup
            /// path on the medium, scoped by this machine's name.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                return ImagingDestinationHelper.GetMediaUsage(
                    dest, 
                    string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DisplayPath), 
                    backupVersions, 
                    backupPath => Helper_WinImage_GetBackupSizeOnMedium_ISCSI(
                        backupPath,
                        Environment.MachineName));
            }
            
            /// <summary>
            /// This property is write-only. The value is read only by MediaUsage, so it should be
            /// assigned before the report is requested.
            /// </summary>
            public string[] BackupVersions
            {
                set { backupVersions = value; }
            }
            #endregion IWinImageDestinationActions Members
        }
        #endregion
    }
}
