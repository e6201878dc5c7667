/*
 * Adapts the generic GFS scheme to tape. Every schedule instance is linked to a new Tape medium
 * built from its label, and no destination controls are offered. The view is ViewPortableGFS with
 * the tape image set, and the backup path cannot be customised. Implementing ITapeScheme lets
 * callers treat it as a tape scheme.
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
    /// GFS tape backup scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class TapeGFS : GenericGFS, ITapeScheme
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public TapeGFS(EngineCapabilities engineCapabilities) : base(engineCapabilities){}

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TapeGFS(SerializationInfo info, StreamingContext context) : base(info, context){}


        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The full name is needed because, inside this namespace, a bare Tape resolves to the
            // enclosing WelmeVio.BA.BackupSchemes.Portable.Tape namespace rather than the medium
            // class.
            si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Portable.Tape(mediumLabel);
        }

        #region overrides

        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            // Returns an empty array, not null, so callers that loop over the result show no
            // destination controls.
            return new ExpandableSettingControl[] {
            };
        }

        public override Control UI_GetViewControl()
        {
            // The tape image type is fixed here rather than read from an inherited property.
            return new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableGFS(Images.MediaImagesType.tape);
        }

        /// <summary>
        /// Constant false, so the GFS tape scheme never reports an editable backup path.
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
