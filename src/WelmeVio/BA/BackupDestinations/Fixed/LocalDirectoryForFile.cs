namespace WelmeVio.BA.BackupDestinations.Fixed {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
    using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.BackupDestinations.Fixed.Controls;
    using WelmeVio.BA.BackupDestinations.Controls;
    using WelmeVio.Windows.Forms.Components;
    using WelmeVio.Help;
    using WelmeVio.BA.Help;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;
    using WelmeVio.IO;

    /// <summary>
    /// Destination class used to build destinations backing up to a local directory from files,
    /// optionally through a local backup cache.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class LocalDirectoryForFile : LocalDirectory, ILocalBackupCache, ICopyToBackupCache {
        [SettingAttribute()]
        private bool hasLocalCache;
        [SettingAttribute()]
        private BackupCache localCache;
        [SettingAttribute()]
        private bool hasCopyToCache;
        [SettingAttribute()]
        private BackupCache copyToCache;

        public LocalDirectoryForFile(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) :
                base(engineCapabilities, howToTestOptions) {
            this.localCache = new BackupCache();
            this.hasLocalCache = false;
            this.copyToCache = new BackupCache();
        }

        static LocalDirectoryForFile() {
            LocalizedSettings.Load(typeof(LocalDirectoryForFile));
        }

        public LocalDirectoryForFile(SerializationInfo info, StreamingContext context) :
                base (info, context) {
        }

        public bool HasLocalCache {
            get { return hasLocalCache; }
            set { hasLocalCache = value; }
        }

        public BackupCache LocalCache {
            get { return localCache; }
            set { localCache = value; }
        }

        /// <summary>
        /// Whether each backup is also copied to a second folder, kept as the copy cache says.
        /// </summary>
        public bool HasCopyToCache {
            get { return hasCopyToCache; }
            set { hasCopyToCache = value; }
        }

        public BackupCache CopyToCache {
            get { return copyToCache ?? (copyToCache = new BackupCache()); }
            set { copyToCache = value; }
        }

        public bool MustHaveLocalCache {
            get { return false; }
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
                GetDestinationControlsOptions options) {
            return new ExpandableSettingControl[] {
                new LocalDirectoryOptionsControl(this, options.ConnectionTesterInfo).ToExpandableControl(
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localFileArchiving)),
                new LocalBackupCacheControl(this,
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localFileArchiving)),
                new CopyToBackupCacheControl(this)
            };
        }

        /// <summary>
        /// The schemes for file backups to a local directory, the preferred one first.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes() {
            return new BackupScheme[] {
                new LocalDirMostRecentFull(engineCapabilities),
                new LocalDirBasic(engineCapabilities),
                new LocalDirIntermediate(engineCapabilities),
                new LocalDirProfessional(engineCapabilities),
                new LocalDirGFS(engineCapabilities),
                new LocalDirDailyNWeekly(engineCapabilities),
                new LocalDirNWeekDaily(engineCapabilities),
                new LocalDirFileBasedCustomDailyScheme(engineCapabilities),
                new LocalDirManualScheme(engineCapabilities)
            };
        }

        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        /// <summary>
        /// Reports the media usage of the directory's volume and the backup files in it.
        /// </summary>
        [Serializable]
        protected class CActions : LocalDirectory.CActions {
            LocalDirectoryForFile dest;
            internal CActions(LocalDirectoryForFile dest) :
                    base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get { return true; }
            }

            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                MediaUsageSection muReturn = new MediaUsageSection();
                muReturn.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                muReturn.Capacity = Drive.GetDiskTotalSpace(dest.DestinationPath);
                muReturn.Used = Drive.GetDiskUsedSpace(dest.DestinationPath);
                muReturn.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);
                Helper_AddMediaUsageContent(muReturn, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                muReturn.Status = BackupReportStatus.Success;
                Helper_AddMediaUsageWarning(muReturn, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
                return muReturn;
            }
        }
    }
}
