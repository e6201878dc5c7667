/*
 * Adapts the generic professional scheme to tape. Each schedule instance is linked to a new Tape
 * medium made from its label, and no destination controls are offered. ViewPortableProfessional is
 * shown with the tape images, and the backup path is reported as fixed. ITapeScheme marks it
 * alongside the other tape schemes.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Tape
{
    /// <summary>
    /// Professional tape scheme
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class TapeProfessional : GenericProfessional, ITapeScheme
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public TapeProfessional(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TapeProfessional(SerializationInfo info, StreamingContext context) : base(info, context) { }


        #region overrides

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // Returns an empty array, not null, so no destination controls are shown.
            return new ExpandableSettingControl[] {
            };
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Fully qualified because a bare Tape here resolves to the enclosing
            // WelmeVio.BA.BackupSchemes.Portable.Tape namespace; a separate medium is made per
            // call.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // The tape image type is fixed here instead of coming from an inherited property.
            return new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableProfessional(Images.MediaImagesType.tape);
        }

        /// <summary>
        /// Always false, as in the other scheduled tape schemes.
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
