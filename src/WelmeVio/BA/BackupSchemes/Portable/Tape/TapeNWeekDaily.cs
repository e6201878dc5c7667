/*
 * Adapts the generic N-week daily scheme to tape. Each schedule instance gets a new Tape medium
 * built from its label, and no destination controls are returned. The view is
 * ViewPortableNWeekDaily with the tape images, and the backup path is reported as not
 * customisable.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Tape;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Tape
{
    /// <summary>
    /// Declared internal, unlike the other tape schemes, so only code in the same assembly can
    /// refer to it.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    internal class TapeNWeekDaily : GenericNWeekDaily, ITapeScheme
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public TapeNWeekDaily(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TapeNWeekDaily(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region overrides

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // An empty array rather than null, so callers iterating it add no controls.
            return new ExpandableSettingControl[] {
            };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The full name is needed because a bare Tape would resolve to the enclosing
            // WelmeVio.BA.BackupSchemes.Portable.Tape namespace; each call creates its own medium.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // Tape images are passed directly rather than read from an inherited icon property.
            return new ViewPortableNWeekDaily(MediaImagesType.tape);
        }

        /// <summary>
        /// Constant false, matching the other scheduled tape schemes.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
        #endregion overrides
    }
}
