using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// A Custom Method daily scheme in which the drive used depends on what day of the week it is.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorImagingCustomDailyScheme : PortableCustomDailyScheme
    {
        /// <summary>
        /// All behaviour comes from the base constructor.
        /// </summary>
        public QuikStorImagingCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorImagingCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The backup path cannot be customised for imaging.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only the medium is set here. Unlike the file and directory custom schemes, this method
        /// does not call the base method.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }
    }
}
