/*
 * Binds the portable daily and N-weekly imaging scheme to QuikStor cartridges.
 * PortableDailyNWeeklyForImaging does the scheduling. This subclass links each schedule instance
 * to a fresh QuikStorCartridge, shows ViewPortableDailyNWeekly and keeps the backup path from
 * being customised.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.BackupSchemes.Portable.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// Portable scheme: Daily and N weekly, image based backups
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorDailyNWeeklyForImaging : PortableDailyNWeeklyForImaging
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorDailyNWeeklyForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyNWeeklyForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Unlike the directory variant, no BackupPath is assigned here; only the medium
            // changes.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // A new control on each call, using the inherited icon value.
            return new ViewPortableDailyNWeekly(UI_MediaIconEnum);
        }

        /// <summary>
        /// Constant false, so the scheme never reports the backup path as editable.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
    }
}
