/*
 * Adapts the generic intermediate scheme to tape. It attaches a new Tape medium to each schedule
 * instance and offers no destination controls. The view is ViewPortableIntermediate with the tape
 * images, and the backup path is reported as fixed. ITapeScheme groups it with the other tape
 * schemes.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Tape
{
    /// <summary>
    /// Intermediate tape backup scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class TapeIntermediate : GenericIntermediate, ITapeScheme
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public TapeIntermediate(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TapeIntermediate(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region overrides
        
        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // An empty array rather than null, so there are zero destination controls to display.
            return new ExpandableSettingControl[] {
            };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Fully qualified because a bare Tape here would resolve to the enclosing
            // WelmeVio.BA.BackupSchemes.Portable.Tape namespace; a new medium is made per call.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // Uses the tape images directly instead of an inherited icon value.
            return new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableIntermediate(Images.MediaImagesType.tape);
        }

        /// <summary>
        /// Always false for this scheduled tape scheme.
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
