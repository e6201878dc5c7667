using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
   /// <summary>
   /// A QuikStor directory based scheme in which the drive used depends on what day of the week it is.
   /// </summary>
   [Serializable]
   [ClassSetting(ClassSectionType.UserSetting)]
   public class QuikStorDirectoryBasedCustomDailyScheme : PortableDirectoryBasedCustomDailyScheme
   {
      /// <summary>
      /// Adds nothing to the base constructor. The day-of-week logic comes from the base class.
      /// </summary>
      public QuikStorDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

      /// <summary>
      /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
      /// </summary>
      /// <param name="info"></param>
      /// <param name="context"></param>
      public QuikStorDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }


      /// <summary>
      /// The user cannot change the directory path under this scheme.
      /// </summary>
      public override bool AllowCustomiseBackupPath
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// The cartridge is set before the base method is called, so the base method already sees the
      /// medium linked when it runs.
      /// </summary>
      protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
      {
         si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
         // Lets the base class finish its own setup of the schedule instance after the medium has
         // been set.
         base.CustomiseScheduleInstance(si, mediumLabel);
      }
   }
}
