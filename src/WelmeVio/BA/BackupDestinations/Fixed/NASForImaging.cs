/*
 * Describes a network storage destination for operating system images, building on NAS and taking
 * on the delete-old-backups and imaging contracts. It keeps one saved flag for deleting old
 * backups, offers three imaging schemes, and builds its settings UI from the UI context and the
 * optional decorator. Initialize installs a nested actions object. That object reports media usage
 * through the shared imaging helper for either the configured path or a path the scheme
 * substituted. It also adds a critical condition to the destination check when the path is on a
 * sparse filesystem.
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
    using WelmeVio.Globalization;
    using WelmeVio.Settings;
    using WelmeVio.Traverser;

    /// <summary>
    /// Backup destination class for a Network Attached Storage device used in storing 
    /// operating system image backups.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class NASForImaging : NAS, IDeleteOldBackupsProperty, IDeleteOldBackupsGetProperty, 
            IDeleteOldBackupsSetProperty, IBackupDestinationForImaging {

        /// <summary>
        /// Saved setting, off by default, read and written through DeleteOldBackups.
        /// </summary>
        [SettingAttribute]
        private bool deleteOldBackups = false;

        public NASForImaging(
                EngineCapabilities engineCapabilities, 
                IHowExecuteOptions howToTestOptions) : 
                base(engineCapabilities, howToTestOptions) {
        }

        public NASForImaging(SerializationInfo info, StreamingContext context) :
                base(info, context) {
        }

        /// <summary>
        /// Controls are added in order: the delete-old-backups control first when allowed, then the
        /// NAS options control, which is always present.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
                GetDestinationControlsOptions options) {
            List<ExpandableSettingControl> lReturn = new List<ExpandableSettingControl>();
            // Outside the Backup context, only the NAS options control is returned.
            if (options.DestinationUIContextKind == DestinationUIContextKind.Backup) {
                bool supports = true;
                // With no decorator, the control is shown. A decorator is accepted only if it can
                // read the delete-old-backups value; otherwise the control is left out.
                if (options.optionalDecorator != null && 
                         !(options.optionalDecorator is IDeleteOldBackupsGetProperty)) {
                    supports = false;
                }

                if (supports) {
                    lReturn.Add(
                        new WelmeVio.BA.BackupDestinations.Controls.DeleteOldBackupsOptionsControl(
                        this).ToExpandableControl(
                            HelpFactory.GetHelpDictionary().Get(
                                WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork)));
                }
            }


            lReturn.Add(new NASOptionsControl(this, options.ConnectionTesterInfo, 
                options.optionalDecorator as INeedFixupForSecurity).ToExpandableControl(
                HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork)));
            return lReturn.ToArray();
        }

        /// <summary>
        /// Three new scheme objects per call in offered order, with the daily imaging scheme first.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes() {
            List<BackupScheme> lReturn = new List<BackupScheme>();
            lReturn.Add(new NASDailyForImaging(engineCapabilities));
            lReturn.Add(new NASBasicForImaging(engineCapabilities));
            lReturn.Add(new NASImagingCustomDailyScheme(engineCapabilities));

            return lReturn.ToArray();
        }

        public bool DeleteOldBackups {
            get {
                return this.deleteOldBackups;
            }
            set {
                this.deleteOldBackups = value;
            }
        }

        /// <summary>
        /// False tells callers that this imaging destination takes no file and folder selections.
        /// </summary>
        public bool SupportsFilesAndFoldersSelections {
            get {
                return false;
            }
        }

        /// <summary>
        /// Reads always return false, and any assignment throws NotSupportedException, so callers
        /// must not set it on this type.
        /// </summary>
        public bool UseAllAvailableSpaceActive {
            get {
                // Not Supported by this destination type.
                return false;
            }
            set {
                throw new NotSupportedException();
            }
        }

        public override NAS Clone() {
            return new NASForImaging(this.EngineCapabilities, this);
        }


        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        [Serializable]
        protected class CActions : NAS.CActions, IWinImageDestinationActions {
            NASForImaging dest;
            private string[] backupVersions;
            public CActions(NASForImaging dest) : base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get {
                    return true;
                }
            }

            /// <summary>
            /// Reports on the configured destination path; the medium is not used.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                return MediaUsage(dest.DestinationPath, bytesReportedByEngine);
            }

            /// <summary>
            /// A null or empty substitute keeps the configured path; otherwise the substitute is
            /// used. For example, with DestinationPath A and a substitute B, the report covers B.
            /// </summary>
            public override MediaUsageSection MediaUsage(
                    GenericMedium medium, 
                    ulong bytesReportedByEngine, 
                    string actualDestination_IfAlteredByScheme) {
                string path = dest.DestinationPath;
                if (!string.IsNullOrEmpty(actualDestination_IfAlteredByScheme)) {
                    if (path != actualDestination_IfAlteredByScheme) {
                        path = actualDestination_IfAlteredByScheme;
                    }
                }
                return MediaUsage(path, bytesReportedByEngine);
            }


            /// <summary>
            /// Throws on null args and runs the base NAS check. It then adds a critical sparse-file
            /// condition naming the destination path when that path is reported as being on a
            /// sparse filesystem, and returns the base result either way.
            /// </summary>
            public override WelmeVio.BA.BackupReporting.DestinationCheckSection DestinationCheck(
                    DestinationCheckArgs checkArgs) {
                if (checkArgs == null) {
                    throw new ArgumentNullException("checkArgs");
                }

                WelmeVio.BA.BackupReporting.DestinationCheckSection dsReturn = 
                    base.DestinationCheck(checkArgs);
                if (SparseFilesystem.Instance.IsSparseFilesystem(dest.DestinationPath, false)) {
                    dsReturn.AddCondition(new BackupCondition(
                            BackupConditionSeverity.Critical, 
                            BackupConditionEnum.SPARSE_FILE_NOT_SUPPORTED_WIN10, 
                            dest.DestinationPath, string.Empty));
                }

                return dsReturn;
            }

            /// <summary>
            /// Shared by both public overloads. The header is the default format filled with the
            /// chosen path, and the version names last assigned, or null if none were, go to the
            /// imaging helper with the warning threshold.
            /// </summary>
            private MediaUsageSection MediaUsage(string backupPath, ulong bytesReportedByEngine) {
                MediaUsageSection muReturn = ImagingDestinationHelper.GetMediaUsage(
                    dest.MediaUsageWarningThreshold, backupPath,
                    string.Format(MediaUsageSection.lsDefaultHeaderFormat, backupPath), backupVersions);


                return muReturn;
            }

            public string[] BackupVersions {
                set {
                    backupVersions = value;
                }
            }
        }
    }
}
