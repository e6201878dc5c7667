/*
 * Binds the basic portable imaging scheme to QuikStor cartridges. Scheduling comes from
 * PortableBasicForImaging. This subclass only attaches a QuikStorCartridge to each schedule
 * instance, supplies the basic view control and reports that the backup path cannot be customised.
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
    /// Portable scheme: Basic, image based backups
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorBasicForImaging : PortableBasicForImaging
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorBasicForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorBasicForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Unlike the directory variant, this override sets only the medium and leaves the
            // instance's BackupPath untouched.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // Same view class as the directory variant, created anew on each call.
            return new ViewPortableBasic(UI_MediaIconEnum);
        }

        /// <summary>
        /// A constant false: this scheme never reports the backup path as customisable.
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
