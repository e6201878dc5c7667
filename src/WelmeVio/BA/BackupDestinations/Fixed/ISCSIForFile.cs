/*
 * Defines an ISCSI destination for file-based backups that can optionally keep a local backup
 * cache. It offers the file-oriented ISCSI schemes and always shows an options control. It adds a
 * local cache control only when the destination is edited in the backup context. Its nested
 * actions class reports the volume's capacity and used space, then the backup files at the
 * destination path, then any warnings. Initialize swaps in that actions class after the base has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Settings;
using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Replicator;
using WelmeVio.Encryption;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Fixed.ISCSI;
using WelmeVio.BA.BackupEngines.Rsync;
using System.Runtime.CompilerServices;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.Rsync;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class ISCSIForFile : ISCSI, ILocalBackupCache, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues
    {
        /// <summary>
        /// Tells whether LocalCache is used. Both fields are stored settings, so they persist with
        /// the destination.
        /// </summary>
        [SettingAttribute]
        private bool hasLocalCache;

        [SettingAttribute]
        private BackupCache localCache;
        
        static ISCSIForFile()
        {
            LocalizedSettings.Load(typeof(ISCSIForFile));
        }

        /// <summary>
        /// A new destination starts with an empty cache object, and that cache is switched off.
        /// </summary>
        public ISCSIForFile(BackupEngines.EngineCapabilities engineCapabilities, BackupEngines.IHowExecuteOptions howToTestOptions) : base(engineCapabilities, howToTestOptions)
        {
            localCache = new BackupCache();
            hasLocalCache = false;
        }

        public ISCSIForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
        public bool HasLocalCache
        {
            get
            {
                return hasLocalCache;
            }
            set
            {
                hasLocalCache = value;
            }
        }

        public BackupCache LocalCache
        {
            get
            {
                return localCache;
            }
            set
            {
                localCache = value;
            }
        }

        /// <summary>
        /// Always false, so this destination works with or without a local cache.
        /// </summary>
        public bool MustHaveLocalCache
        {
            get { return false; }
        }
       
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            List<ExpandableSettingControl> result = new List<ExpandableSettingControl>();
            Controls.ISCSIOptionsControl optionsControl = new Controls.ISCSIOptionsControl(this);
            optionsControl.AutoSize = true;
            result.Add(optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination)));

            // Only the Backup context gets the cache control. Any other context, such as the
            // wizard, gets just the options control.
            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup) //NOTE not for the wizard
                result.Add(new LocalBackupCacheControl(this, WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.destination)));
            
            return result.ToArray();
        }

        /// <summary>
        /// Unlike the directory variant, this list has no mirror scheme. Each call builds new
        /// instances.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[]
                {
                    new ISCSIMostRecentFull(engineCapabilities), 
                    new ISCSIBasic(engineCapabilities), new ISCSIIntermediate(engineCapabilities), new ISCSIProfessional(engineCapabilities),
                    new ISCSIGFS(engineCapabilities), new ISCSIDailyNWeekly(engineCapabilities), new ISCSINWeekDaily(engineCapabilities),
                    new ISCSIFileBasedCustomDailyScheme(engineCapabilities),
                    new ISCSIManualScheme(engineCapabilities)
                };
        }

        #region CActions class
        [Serializable()]
        protected  class CActions : ISCSI.CActions
        {
             private ISCSIForFile dest;
             
             internal CActions(ISCSIForFile dest) : base(dest) { this.dest = dest; }

            public override bool SupportsMediaUsage
            {
                get { return true; }
            }

             /// <summary>
             /// Builds a plain report. Capacity and Used are set straight from the volume, then
             /// content is added for files with the engine's backup extension under the destination
             /// path, and warnings come last.
             /// </summary>
             public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
             {
                MediaUsageSection result = new MediaUsageSection();
                result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                string volumeID = dest.GetDiskVolume().VolumeID; 
                result.Capacity = WelmeVio.IO.Drive.GetDiskTotalSpace(volumeID);
                result.Used = WelmeVio.IO.Drive.GetDiskUsedSpace(volumeID);
                result.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DisplayPath);
                Helper_AddMediaUsageContent(result, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                result.Status = BackupReportStatus.Success;

                Helper_AddMediaUsageWarning(result, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                return result;
            }
        }
        #endregion

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            // Installs the file-based CActions after base initialization, on construction and on
            // deserialization alike.
            myActions = new ISCSIForFile.CActions(this);
        }
    }
}
