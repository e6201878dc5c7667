/*
 * Adapts the imaging portable month archive scheme to QuikStor cartridges. The only behaviour
 * added over PortableMonthBasedArchiveForImaging is linking each schedule instance to a new
 * QuikStorCartridge and reporting the backup path as not customisable.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Data;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Traverser;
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
    public class QuikStorMonthBasedArchiveForImaging : PortableMonthBasedArchiveForImaging
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorMonthBasedArchiveForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorMonthBasedArchiveForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Unlike the file and directory month archives, no BackupPath is assigned here.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each call creates its own cartridge from the given label.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region overrides
        
        /// <summary>
        /// Always false, as in the other QuikStor month archives.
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
