/*
 * A fixed basic backup scheme for verification jobs. It does not let the user change the backup
 * path, links each schedule instance to a new local directory location, and shows a blank white
 * panel as its view.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupVerification.Schemes
{
    [Serializable()]
    [ClassSetting(ClassSectionType.Public)]
    public class VerificationBasic : FixedBasic
    {
        #region Constructors
        public VerificationBasic(EngineCapabilities capabilities)
            : base(capabilities)
        {
        }

        public VerificationBasic(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Properties
        public override bool AllowCustomiseBackupPath => false;
        #endregion

        #region Protected Methods
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The medium label is not used; each schedule instance gets its own new
            // LocalDirectoryLocation with no further setup here.
            si.LinkedGenericMedium = new LocalDirectoryLocation();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The view is an empty white UserControl, so this scheme shows no settings of its own.
        /// </summary>
        public override Control UI_GetViewControl() => new UserControl()
        {
            BackColor = System.Drawing.Color.White
        };
        #endregion
    }
}
