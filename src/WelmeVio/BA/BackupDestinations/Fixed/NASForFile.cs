/*
 * Describes a network storage destination for single-file backups that can also keep an optional
 * local cache. Two saved settings hold whether the cache is on and the cache itself, and the UI
 * adds a cache control only when editing for a backup. The class also provides the scheme list and
 * a clone, and Initialize installs a nested actions object. Its media usage report reads disk
 * capacity and used space for the destination path before listing the contents and adding
 * warnings.
 */
namespace WelmeVio.BA.BackupDestinations.Fixed {

    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Fixed.NAS;
    using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.BackupDestinations.Fixed.Controls;
    using WelmeVio.Windows.Forms.Components;
    using WelmeVio.BA.BackupDestinations.Controls;
    using WelmeVio.Help;
    using WelmeVio.BA.Help;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;
    using WelmeVio.IO;


    /// <summary>
    /// Destination class that represents a NAS for use of backing up a single file.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class NASForFile : NAS, ILocalBackupCache {
        /// <summary>
        /// Saved switch for the local cache; new instances start with it off.
        /// </summary>
        [SettingAttribute()]
        private bool hasLocalCache;
        [SettingAttribute()]
        private BackupCache localCache;

        /// <summary>
        /// A new instance gets an empty BackupCache with the cache switched off; the serialization
        /// constructor does not set either field.
        /// </summary>
        public NASForFile(
                EngineCapabilities engineCapabilities, 
                IHowExecuteOptions howToTestOptions) : 
                base(engineCapabilities, howToTestOptions) {
            this.localCache = new BackupCache();
            this.hasLocalCache = false;
        }

        static NASForFile() {
            LocalizedSettings.Load(typeof(NASForFile));
        }

        public NASForFile(SerializationInfo info, StreamingContext context) :
                base (info, context) {
        }

        public bool HasLocalCache {
            get {
                return hasLocalCache;
            }
            set {
                hasLocalCache = value;
            }
        }

        public BackupCache LocalCache {
            get {
                return localCache;
            }
            set {
                localCache = value;
            }
        }

        /// <summary>
        /// False means the cache is optional for this destination, so HasLocalCache may be left
        /// off.
        /// </summary>
        public bool MustHaveLocalCache {
            get {
                return false;
            }
        }

        /// <summary>
        /// The NAS options control always comes first. The local cache control follows only in the
        /// Backup UI context, and both show the local network help entry.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
                GetDestinationControlsOptions options) {
            List<ExpandableSettingControl> lReturn = new List<ExpandableSettingControl>();
            lReturn.Add(new WelmeVio.BA.BackupDestinations.Fixed.Controls.NASOptionsControl(this, 
                options.ConnectionTesterInfo, 
                options.optionalDecorator as INeedFixupForSecurity).ToExpandableControl(
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork)));

            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup) {
                lReturn.Add(new WelmeVio.BA.BackupDestinations.Controls.LocalBackupCacheControl(this, 
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork)));
            }

            return lReturn.ToArray();
        }

        /// <summary>
        /// Nine schemes in preference order; unlike the directory variant, there is no mirror
        /// scheme.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes() {
            BackupScheme[] baReturn = new BackupScheme[] {
                new NASMostRecentFull(engineCapabilities),  
                new NASBasic(engineCapabilities),
                new NASIntermediate(engineCapabilities),
                new NASProfessional(engineCapabilities),
                new NASGFS(engineCapabilities),
                new NASDailyNWeekly(engineCapabilities),
                new NASNWeekDaily(engineCapabilities),
                new NASFileBasedCustomDailyScheme(engineCapabilities),
                new NASManualScheme(engineCapabilities)
            };
            return baReturn;
        }

        /// <summary>
        /// Because the constructor resets the cache fields, the clone has HasLocalCache false and a
        /// new empty cache even if this instance had one.
        /// </summary>
        public override NAS Clone() {
            return new NASForFile(this.EngineCapabilities, this);
        }

        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        [Serializable]
        protected class CActions : NAS.CActions {
            NASForFile dest;
            internal CActions(NASForFile dest) :
                    base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get {
                    return true;
                }
            }

            /// <summary>
            /// Unlike the directory variants, this report always uses a plain section and fills
            /// Capacity and Used from the disk holding the destination path.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                MediaUsageSection muReturn = new MediaUsageSection();
                muReturn.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                muReturn.Capacity = Drive.GetDiskTotalSpace(dest.DestinationPath);
                muReturn.Used = Drive.GetDiskUsedSpace(dest.DestinationPath);

                muReturn.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, 
                    dest.DestinationPath);
                // Contents are listed by backup file extension rather than by a mirror-mode flag.
                Helper_AddMediaUsageContent(muReturn, dest.DestinationPath, 
                    dest.engineCapabilities.BackupFileExtension);
                muReturn.Status = BackupReportStatus.Success;;
                Helper_AddMediaUsageWarning(muReturn, medium, dest.DestinationPath, 
                    dest.engineCapabilities.BackupFileExtension);
                return muReturn;
            }
        }
    }
}
