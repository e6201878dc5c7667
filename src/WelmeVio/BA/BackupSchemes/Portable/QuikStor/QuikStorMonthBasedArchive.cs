/*
 * Adapts the file-based portable month archive scheme to QuikStor cartridges. It also declares
 * IQuikStorScheme, ICacheScheme and IFileBasedScheme, so code that checks for those interfaces
 * will match this class. Each schedule instance gets a new QuikStorCartridge and the inherited
 * backupFilename as its path, and the backup path is reported as not customisable.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// Generic Month Based Archive Scheme for QuikStor.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorMonthBasedArchive : PortableMonthBasedArchiveForFile, IQuikStorScheme, ICacheScheme, IFileBasedScheme
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorMonthBasedArchive(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorMonthBasedArchive(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Sets both the medium and the path, unlike the imaging variant, which sets only the
        /// medium.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Every call builds its own cartridge from the label.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // The path is a file name, where the directory variant copies backupDirectory; it is
            // the same for all instances regardless of label.
            si.BackupPath = backupFilename;
        }

        #region overrides

        /// <summary>
        /// Fixed false: the path comes from backupFilename and is not opened for editing.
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
