/*
 * Describes a destination that stores operating system images on a local drive, building on
 * LocalDrive and taking on the imaging destination contract. It offers two imaging schemes, keeps
 * a saved flag for using all available space, and installs a nested actions object during
 * Initialize. The actions object receives backup version names through a write-only property. When
 * the media usage report is requested, it hands those names and a localized header to the shared
 * imaging helper.
 */
namespace WelmeVio.BA.BackupDestinations.Fixed {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
    using WelmeVio.Settings;
    using WelmeVio.Help;
    using WelmeVio.BA.Help;
    using WelmeVio.Globalization;
    using WelmeVio.IO;
    using WelmeVio.BA.BackupReporting;

    /// <summary>
    /// Destination class that can be used to image a windows operating system to a local drive.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class LocalDriveForImaging : LocalDrive, IBackupDestinationForImaging {

        /// <summary>
        /// Localized header for the media usage report; {0} is replaced by the destination path.
        /// </summary>
        [LocalizedSetting][LocalizedSettingVerification(1, new string[] { })]
        private static string lsMediaUsageHeaderFormat = "Contents of Local Disk {0}";
        /// <summary>
        /// Saved setting, off by default, read and written only through UseAllAvailableSpaceActive.
        /// </summary>
        [SettingAttribute]
        private bool useAllAvailableSpaceActive = false;

        public LocalDriveForImaging(
                EngineCapabilities engineCapabilities, 
                IHowExecuteOptions howToTestOptions) : 
                base(engineCapabilities, howToTestOptions) {
        }

        public LocalDriveForImaging(SerializationInfo info, StreamingContext context) : 
                base (info, context) {
        }

        static LocalDriveForImaging() {
            LocalizedSettings.Load(typeof(LocalDriveForImaging));
        }

        /// <summary>
        /// Two scheme objects are built on each call, sharing the engine capabilities; the daily
        /// imaging scheme comes first.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes() {
            List<BackupScheme> lReturn = new List<BackupScheme>();
            lReturn.Add(new LocalDriveDailyForImaging(engineCapabilities));
            lReturn.Add(new LocalDirCustomDailyImagingScheme(engineCapabilities));

            return lReturn.ToArray();
        }

        /// <summary>
        /// Always true here, so this imaging destination accepts file and folder selections, unlike
        /// the NAS imaging destination, which returns false.
        /// </summary>
        public bool SupportsFilesAndFoldersSelections {
            get {
                return true;
            }
        }

        public bool UseAllAvailableSpaceActive {
            get {
                return useAllAvailableSpaceActive;
            }
            set {
                useAllAvailableSpaceActive = value;
            }
        }


        /// <summary>
        /// The imaging actions object is stored after the base setup, so it is the one myActions
        /// keeps.
        /// </summary>
        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        [Serializable]
        protected class CActions : LocalDrive.CActions, IWinImageDestinationActions {
            private LocalDriveForImaging dest;
            /// <summary>
            /// Null until BackupVersions is assigned; whatever was last assigned is passed to the
            /// imaging helper on each report.
            /// </summary>
            private string[] backupVersions;

            public CActions(LocalDriveForImaging dest) : 
                    base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get {
                    return true;
                }
            }

            /// <summary>
            /// The header is the localized format filled with the destination path; the medium and
            /// engine byte count are not used.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                return ImagingDestinationHelper.GetMediaUsage(dest, 
                    string.Format(lsMediaUsageHeaderFormat, dest.DestinationPath), backupVersions);
            }

            public string[] BackupVersions {
                set {
                    backupVersions = value;
                }
            }
        }
    }
}
