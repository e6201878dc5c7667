/*
 * Describes a removable QuikStor drive used as a file-backup destination, with an optional local
 * backup cache. The settings UI asks it for option controls, and GetBackupSchemes picks its scheme
 * list according to whether the engine supports incremental backups. Initialize, after the base
 * setup, swaps in a nested CActions whose MediaUsage reports disk capacity, used space and backup
 * content for the destination path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Functional;
using WelmeVio.Help;
using WelmeVio.BA.Help;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.BackupSchemes.Portable.QuikStor;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.Images;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Manual)]
    public class QuikStorDriveForFile : QuikStorDrive, ILocalBackupCache
    {
        /// <summary>
        /// Whether the local cache is switched on; a new instance starts with it off, and
        /// MustHaveLocalCache returning false leaves it optional.
        /// </summary>
        [WelmeVio.Settings.Setting]
        bool hasLocalCache;
        /// <summary>
        /// Cache object used when hasLocalCache is set; the engine constructor creates one even
        /// while the flag is off.
        /// </summary>
        [WelmeVio.Settings.Setting]
        BackupCache localCache;

        #region Constructors

        /// <summary>
        /// Builds a new destination with a fresh BackupCache and the cache disabled.
        /// </summary>
        public QuikStorDriveForFile(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities, WelmeVio.BA.BackupEngines.IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        {
            localCache = new BackupCache();
            hasLocalCache = false;
        }

        public QuikStorDriveForFile( SerializationInfo info, StreamingContext context )
            : base( info, context )
        { }

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the
        /// type's static settings are loaded before any instance exists.
        /// </summary>
        static QuikStorDriveForFile()
        {
            WelmeVio.Settings.StaticSettings.Load(typeof(QuikStorDriveForFile));
        }

        #endregion

        #region Properties

        public bool HasLocalCache
        {
            get { return hasLocalCache; }
            set { hasLocalCache = value; }
        }

        public BackupCache LocalCache
        {
            get { return localCache; }
            set { localCache = value; }
        }

        /// <summary>
        /// Always false: this destination works with or without a local cache.
        /// </summary>
        public bool MustHaveLocalCache
        {
            get { return false; }
        }

        #endregion

        #region Methods

        // When we are in the UI, we will call this in PopulateGUI
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            // The options control is added in every context; the media check and local cache
            // controls are added only when the UI context is Backup, and all three point at the
            // same help entry.
            List<ExpandableSettingControl> cons = new List<ExpandableSettingControl>();
            cons.Add(ExpandableSettingControl.Create(new RemovableDiskDriveOptionsControl(this), lsOptionsTitle, true, WelmeVio.Windows.Forms.Components.PositionPriority.Low, HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableFileArchiving)));

            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup)
            {
                cons.Add(new MediaCheckOptionsControlNew(MediaCheckOptions).ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableFileArchiving)));
                cons.Add(new LocalBackupCacheControl(this, HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableFileArchiving)));
            }
            return cons.ToArray();
        }

        // This is the main method that constructs the schemes - must be overridden in sub-classes
        public override BackupScheme[] GetBackupSchemes()
        {
            // The two lists share most schemes. With incremental support, the
            // full-plus-incrementals and file-based custom daily schemes are offered; without it,
            // the month-based archive takes their place, giving 13 or 12 schemes. New scheme
            // objects are built on every call.
            BackupScheme[] retVal;

            if (engineCapabilities.SupportsIncrementalBackup)
            {
                retVal = new BackupScheme[]
                {
                    // for file
                    new QuikStorDailyRotatingFullForFile(engineCapabilities),

                    new QuikStorDailyWeeklyRotatingFullForFile(engineCapabilities),
                    new QuikStorDailyWeeklyMonthlyRotatingFullForFile(engineCapabilities),
                    new QuikStorBasic(engineCapabilities), 
                    new QuikStorIntermediate(engineCapabilities), 
                    new QuikStorProfessional(engineCapabilities), 
                    new QuikStorGFS(engineCapabilities), 
                    new QuikStorNWeekDaily(engineCapabilities), 
                    new QuikStorDailyNWeekly(engineCapabilities), 
                    new QuikStorFullPlusIncrementalsForFile(engineCapabilities),
                    new QuikStorDailyBackupWeeklyRotatingForFile(engineCapabilities),
                    new QuikStorFileBasedCustomDailyScheme(engineCapabilities), 
                    new QuikStorManualScheme(engineCapabilities)
                };
            }
            else
            {
                retVal = new BackupScheme[]
                {
                    // for file
                    new QuikStorDailyRotatingFullForFile(engineCapabilities),
                    new QuikStorDailyWeeklyRotatingFullForFile(engineCapabilities),
                    new QuikStorDailyWeeklyMonthlyRotatingFullForFile(engineCapabilities),
                    new QuikStorBasic(engineCapabilities),
                    new QuikStorIntermediate(engineCapabilities),
                    new QuikStorProfessional(engineCapabilities),
                    new QuikStorGFS(engineCapabilities),
                    new QuikStorNWeekDaily(engineCapabilities),
                    new QuikStorDailyNWeekly(engineCapabilities),
                    new QuikStorDailyBackupWeeklyRotatingForFile(engineCapabilities),
                    new QuikStorMonthBasedArchive(engineCapabilities), 
                    new QuikStorManualScheme(engineCapabilities),
                };
            }

            // Every returned scheme is tagged with the QuikStor media icon, so the UI shows the
            // same picture whatever the scheme.
            foreach (BackupScheme scheme in retVal)
                scheme.UI_MediaIconEnum = MediaImagesType.QuikStor;

            return retVal; 
        }
        #endregion

        #region SetDefaults and Properties

        protected override void Initialize(bool deserializing)
        {
            // The base class runs first; myActions is assigned afterwards so that whatever the
            // base call left there is replaced by the file-specific actions.
            base.Initialize( deserializing );

            myActions = new CActions(this);
        }

        #endregion

        /// <summary>
        /// Destination actions for file backups; keeps a typed reference to the owning drive to
        /// read DestinationPath, the warning threshold and the engine's backup file extension.
        /// </summary>
        [Serializable]
        class CActions : WelmeVio.BA.BackupDestinations.Portable.QuikStorDrive.CActions
        {
            QuikStorDriveForFile dest;

            public CActions(QuikStorDriveForFile dest)
                : base(dest)
            {
                this.dest = dest; 
            }

            public override bool SupportsMediaUsage
            {
                get
                {
                    // Always true, advertising that MediaUsage below is available.
                    return true;
                }
            }

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
            {
                // Capacity and used space are read for the whole disk holding DestinationPath, not
                // just the backup files; the content and warning helpers both get the path and the
                // engine's backup file extension. Status is set to Success before the warning
                // helper runs.
                MediaUsageSection retVal = new MediaUsageSection();
                retVal.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                retVal.Header = String.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);
                retVal.Capacity = Drive.GetDiskTotalSpace(dest.DestinationPath);
                retVal.Used = Drive.GetDiskUsedSpace(dest.DestinationPath);
                Helper_AddMediaUsageContent(retVal, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                retVal.Status = WelmeVio.BA.BackupReporting.BackupReportStatus.Success;
                Helper_AddMediaUsageWarning(retVal, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                return retVal;
            }
        }
    }
}
