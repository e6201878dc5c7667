/*
 * Defines an ISCSI destination for directory-based backups. It offers the directory schemes and
 * shows a single options control. Its nested actions class builds a media usage report from the
 * total and used space of the destination volume. It picks the single-instance-store form of that
 * report when the selected scheme is directory-based and uses hard links. Initialize installs this
 * actions class after base initialization, both when the object is constructed and when it is
 * deserialized.
 */
using System;
using WelmeVio.Settings;
using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Replicator;
using WelmeVio.Encryption;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines.WinImage;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSchemes.Fixed.ISCSIForDirectory;
using System.Runtime.CompilerServices;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class ISCSIForDirectory : ISCSI, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues
    {
        /// <summary>
        /// Loads the localized settings for this type once, before the type is first used.
        /// </summary>
        static ISCSIForDirectory()
        {
            LocalizedSettings.Load(typeof(ISCSIForDirectory));
        }

        public ISCSIForDirectory(BackupEngines.EngineCapabilities engineCapabilities, BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions) { }
        
        public ISCSIForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }
        

        /// <summary>
        /// Builds new scheme instances on every call, and each one shares this destination's engine
        /// capabilities.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[]
            {
                new ISCSIMirrorForDirectory(engineCapabilities),
                new ISCSIMostRecentFullForDirectory(engineCapabilities), 
                new ISCSIBasicForDirectory(engineCapabilities),
                new ISCSIIntermediateForDirectory(engineCapabilities), 
                new ISCSIProfessionalForDirectory(engineCapabilities),
                new ISCSIGFSForDirectory(engineCapabilities), 
                new ISCSIDailyNWeeklyForDirectory(engineCapabilities), 
                new ISCSINWeekDailyForDirectory(engineCapabilities),
                new ISCSIDirectoryBasedCustomDailyScheme(engineCapabilities),
                new ISCSIManualSchemeForDirectory(engineCapabilities)
            };
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            Controls.ISCSIOptionsControl optionsControl = new Controls.ISCSIOptionsControl(this);
            optionsControl.AutoSize = true;
            ExpandableSettingControl expandableControl = optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination));
            return new ExpandableSettingControl[] { expandableControl };
        }

        #region CActions class
        [Serializable()]
        protected class CActions : ISCSI.CActions
        {
            /// <summary>
            /// Keeps a typed reference to the owner, so BackupScheme, DestinationPath and the
            /// threshold can be read without casts.
            /// </summary>
            private ISCSIForDirectory dest;

            internal CActions(ISCSIForDirectory dest) : base(dest) { this.dest = dest; }

            public override bool SupportsMediaUsage
            {
                get { return true; }
            }

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                // This is null when the current scheme is not directory-based. In that case both
                // the hard-link test and the mirror test fall back to false.
                IDirectoryBasedScheme directoryScheme = dest.BackupScheme as IDirectoryBasedScheme;
                MediaUsageSection result = directoryScheme != null && directoryScheme.UseHardLinks ? 
                    new SingleInstanceStoreMediaUsageSection() : 
                    new MediaUsageSection();
                result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                // Capacity and usage describe the whole volume that holds the destination, not
                // only the backup folder.
                string volumeID = dest.GetDiskVolume().VolumeID;
                ulong capacity = WelmeVio.IO.Drive.GetDiskTotalSpace(volumeID);
                ulong usage = WelmeVio.IO.Drive.GetDiskUsedSpace(volumeID);

                result.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DisplayPath);
                // The mirror flag is passed along with the volume figures, so the content helper
                // can tell mirror layouts from versioned ones.
                Helper_AddMediaUsageContentForDirectory(result, 
                    directoryScheme != null && directoryScheme.IsMirrorMode, 
                    dest.DestinationPath, 
                    capacity, 
                    usage);

                result.Status = BackupReportStatus.Success;

                // Adds warnings using the threshold copied above, the destination path and the
                // backup file extension of the engine.
                Helper_AddMediaUsageWarning(result, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                return result;
            }
        }
        #endregion

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            // Replaces the actions object set up by the base with this type's CActions, so media
            // usage goes through the directory logic above.
            myActions = new ISCSIForDirectory.CActions(this);
        }
    }
}
