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
   /// A Custom Method daily scheme in which the drive used depends on what day of the week it is.
   /// </summary>
   [Serializable]
   [ClassSetting(ClassSectionType.UserSetting)]
   public class QuikStorFileBasedCustomDailyScheme : PortableFileBasedCustomDailyScheme
    {
      /// <summary>
      /// All behaviour comes from the base constructor.
      /// </summary>
      public QuikStorFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }


      /// <summary>
      /// Unlike the directory and imaging custom schemes, the file-based one lets the user change
      /// the backup path.
      /// </summary>
      public override bool AllowCustomiseBackupPath
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// The cartridge is linked first, so the base step runs with the medium already in place.
      /// </summary>
      protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
      {
         si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
         // Lets the base class finish its setup of the schedule instance.
         base.CustomiseScheduleInstance(si, mediumLabel);
      }
   }
}
