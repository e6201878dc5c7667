/*
 * Binds the basic portable directory scheme to QuikStor cartridges. Scheduling behaviour comes
 * from PortableBasicForDirectory. This subclass fills in each schedule instance's medium and path,
 * supplies the basic view control and reports the backup path as fixed.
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
    /// Portable scheme: Basic, directory based backups
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorBasicForDirectory : PortableBasicForDirectory
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorBasicForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorBasicForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // A new QuikStorCartridge is built from the label on every call, so no two schedule
            // instances share a medium object.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // Every instance gets the same inherited backupDirectory value as its path, whatever
            // its label.
            si.BackupPath = backupDirectory;
        }

        public override Control UI_GetViewControl()
        {
            // A fresh control is created on each call, with its icon taken from the inherited
            // UI_MediaIconEnum.
            return new ViewPortableBasic(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
    }
}
