/*
 * Describes a network storage destination that backs up directories, building on NAS. It returns
 * the directory scheme list, the NAS options control, and a clone built from its own engine
 * capabilities. Initialize installs a nested actions object that holds the destination. That
 * object builds the media usage report from the current scheme: hard-link schemes get a
 * single-instance section, and mirror mode changes how contents are listed, while the path,
 * threshold and file extension come from the destination.
 */
namespace WelmeVio.BA.BackupDestinations.Fixed {

    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.BA.BackupSchemes;
    using WelmeVio.BA.BackupSchemes.Fixed.NASForDirectory;
    using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.BackupDestinations.Fixed.Controls;
    using WelmeVio.Windows.Forms.Components;
    using WelmeVio.BA.BackupDestinations.Controls;
    using WelmeVio.Help;
    using WelmeVio.BA.Help;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;

    /// <summary>
    /// Destination class for a Network Attached Storage device that backs up directories.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class NASForDirectory : NAS {

        public NASForDirectory(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions) : 
                base(engineCapabilities, howToTestOptions) {
        }

        static NASForDirectory() {
            LocalizedSettings.Load(typeof(NASForDirectory));
        }

        public NASForDirectory(SerializationInfo info, StreamingContext context) :
                base (info, context) {
        }

        /// <summary>
        /// Ten new scheme objects are built per call, all sharing the engine capabilities; the
        /// order is the order they are offered in, mirror first.
        /// </summary>
        public override BackupScheme[] GetBackupSchemes() {
            List<BackupScheme> arrSchemes = new List<BackupScheme>();

            arrSchemes.Add(new NASMirrorForDirectory(engineCapabilities));
            arrSchemes.Add(new NASMostRecentFullForDirectory(engineCapabilities));
            arrSchemes.Add(new NASBasicForDirectory(engineCapabilities));
            arrSchemes.Add(new NASIntermediateForDirectory(engineCapabilities));
            arrSchemes.Add(new NASProfessionalForDirectory(engineCapabilities));
            arrSchemes.Add(new NASGFSForDirectory(engineCapabilities));
            arrSchemes.Add(new NASDailyNWeeklyForDirectory(engineCapabilities));
            arrSchemes.Add(new NASNWeekDailyForDirectory(engineCapabilities));
            arrSchemes.Add(new NASDirectoryBasedCustomDailyScheme(engineCapabilities));
            arrSchemes.Add(new NASManualSchemeForDirectory(engineCapabilities));

            return arrSchemes.ToArray();
        }

        /// <summary>
        /// The NAS options control receives the decorator only if it implements
        /// INeedFixupForSecurity; any other decorator arrives as null.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
                GetDestinationControlsOptions options) {
            return new ExpandableSettingControl[] {
                new NASOptionsControl(this, options.ConnectionTesterInfo, 
                        options.optionalDecorator as INeedFixupForSecurity).ToExpandableControl(
                        HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.localNetwork))
            };
        }

        /// <summary>
        /// The clone gets the same engine capabilities, and this destination is passed as the test
        /// options argument of the constructor.
        /// </summary>
        public override NAS Clone() {
            return new NASForDirectory(this.EngineCapabilities, this);
        }

        /// <summary>
        /// Stores the actions object after the base setup, so the directory-aware CActions is what
        /// myActions holds.
        /// </summary>
        protected override void Initialize(bool deserializing) {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }

        [Serializable]
        protected class CActions : NAS.CActions {
            NASForDirectory dest;
            internal CActions(NASForDirectory dest) :
                    base(dest) {
                this.dest = dest;
            }

            public override bool SupportsMediaUsage {
                get {
                    return true;
                }
            }

            /// <summary>
            /// The engine byte count is not read; the report depends only on the current scheme and
            /// the destination settings.
            /// </summary>
            public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine) {
                // Null for schemes that are not directory-based, which selects a plain section and
                // a false mirror flag.
                IDirectoryBasedScheme castScheme = dest.BackupScheme as IDirectoryBasedScheme;
                MediaUsageSection muReturn = (castScheme != null && castScheme.UseHardLinks) ? 
                    new SingleInstanceStoreMediaUsageSection() : new MediaUsageSection();
                muReturn.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
                muReturn.Header = 
                    string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);

                Helper_AddMediaUsageContentForDirectory(muReturn, castScheme != null && castScheme.IsMirrorMode, 
                    dest.DestinationPath);

                // Success is set before the warning helper is called with the medium and the file
                // extension.
                muReturn.Status = BackupReportStatus.Success;
                Helper_AddMediaUsageWarning(muReturn, medium, dest.DestinationPath, 
                    dest.engineCapabilities.BackupFileExtension);
                return muReturn;
            }
        }
    }
}
