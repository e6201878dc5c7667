/*
 * Describes a backup destination that copies selected directories into a folder on a local disk,
 * building on LocalDirectory. The destination supplies its settings control and its list of
 * directory backup schemes. Initialize swaps in a nested actions object that keeps a reference
 * back to the destination. That actions object builds the media usage report from the
 * destination's current scheme, path, warning threshold and backup file extension, so the report
 * reflects whichever scheme is selected when it is called.
 */
namespace WelmeVio.BA.BackupDestinations.Fixed {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectoryForDirectory;
    using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.BackupDestinations.Fixed.Controls;
    using WelmeVio.Windows.Forms.Components;
    using WelmeVio.BA.BackupDestinations.Controls;
    using WelmeVio.Settings;
    using WelmeVio.Help;
    using WelmeVio.BA.Help;
    using WelmeVio.Globalization;

    /// <summary>
    /// Destination class used to build destinations backing up to a local directory from directories.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class LocalDirectoryForDirectory : LocalDirectory {
        /// <summary>
        /// Creates a new LocalDirectoryForDirectory instance.
        /// </summary>
        public LocalDirectoryForDirectory(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) : 
                base(engineCapabilities, howToTestOptions) {
        }

        static LocalDirectoryForDirectory() {
            LocalizedSettings.Load(typeof(LocalDirectoryForFile));
        }

        public LocalDirectoryForDirectory(SerializationInfo info, StreamingContext context) :
                base (info, context) {
        }

        /// <summary>
        /// Returns one expandable control that wraps the local directory options editor, with the
        /// local file protection help entry beside it. The connection tester info from the options
        /// is passed through unchanged.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
                GetDestinationControlsOptions options) {
            return new ExpandableSettingControl[] {
                new LocalDirectoryOptionsControl(this, options.ConnectionTesterInfo).ToExpandableControl(
                    HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localFileProtection))
            };
        }

        /// <summary>
        /// Returns a list of backup schemes that this destination can nativly support.
        /// Its not required to implement all of the schemes but you should make a effort to.
        /// The index of the first item is the most preferred scheme.
        /// </summary>
        /// <returns>A list of backup schemes the user can select from.</returns>
        public override BackupScheme[] GetBackupSchemes() {
            // Each call builds ten new scheme objects that all share this destination's engine
            // capabilities; the list order is the order they are offered in, with the mirror
            // scheme first.
            List<BackupScheme> arrSchemes = new List<BackupScheme>();

            arrSchemes.Add(new LocalDirMirrorForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirMostRecentFullForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirBasicForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirIntermediateForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirProfessionalForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirGFSForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirDailyNWeeklyForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirNWeekDailyForDirectory(engineCapabilities));
            arrSchemes.Add(new LocalDirDirectoryBasedCustomDailyScheme(engineCapabilities));
            arrSchemes.Add(new LocalDirManualSchemeForDirectory(engineCapabilities));

            return arrSchemes.ToArray();
        }
        /// <summary>
        /// Runs the base setup first and only then stores the directory-specific actions object, so
        /// myActions ends up holding a CActions that knows this concrete type.
        /// </summary>
        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        /// <summary>
        /// Serializable actions bound to one LocalDirectoryForDirectory; the typed dest field gives
        /// it the scheme, path and threshold without casts.
        /// </summary>
        [Serializable]
        protected class CActions : LocalDirectory.CActions {
            LocalDirectoryForDirectory dest;
            internal CActions(LocalDirectoryForDirectory dest) :
                    base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get {
                    return true;
                }
            }

            /// <summary>
            /// Builds the media usage report for the destination folder; bytesReportedByEngine is
            /// not read here.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                // A scheme that is not directory-based yields null here, which selects the plain
                // section and passes false for mirror mode.
                IDirectoryBasedScheme castScheme = dest.BackupScheme as IDirectoryBasedScheme;
                // Hard-linking schemes get a single-instance-store section. For example, a scheme
                // with UseHardLinks true and IsMirrorMode false gets that section, and its
                // contents are listed in non-mirror form.
                MediaUsageSection muReturn = (castScheme != null && castScheme.UseHardLinks) ? 
                    new SingleInstanceStoreMediaUsageSection() : new MediaUsageSection();
                muReturn.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                muReturn.Header = 
                    string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);

                Helper_AddMediaUsageContentForDirectory(muReturn, castScheme != null && castScheme.IsMirrorMode, 
                    dest.DestinationPath);

                // The report is marked successful once the content is added; the warning helper is
                // then given the medium and the engine's backup file extension.
                muReturn.Status = BackupReportStatus.Success;
                Helper_AddMediaUsageWarning(muReturn, medium, dest.DestinationPath, 
                    dest.engineCapabilities.BackupFileExtension);
                return muReturn;
            }
        }
    }
}
