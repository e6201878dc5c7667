/*
 * Tells the backup framework what the zip engine supports: a .zip extension, full backups in
 * overwrite mode only, encryption, compression, open-files options and engine options in the UI,
 * but not the advanced open-files add-on. Init registers the selection types through
 * SetupSelections. It runs from the parameterless constructor and again after deserialization,
 * because the serialization constructor only passes its data to the base.
 */
#region Using Directives

using System;

using System.Runtime.Serialization;

using System.Windows.Forms;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;

using WelmeVio.Settings;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupEngines.Zip
{
		[Serializable]
		[ClassSetting(ClassSectionType.BackupSet)]
		
		public class ZipEngineCapabilities : EngineCapabilities
    {
    #region Constructors / Destructors

		  public ZipEngineCapabilities() 
      {
        Init();
      }
		  public ZipEngineCapabilities(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public override void OnDeserialization(object sender)
      {
        base.OnDeserialization(sender);
        // Runs after base.OnDeserialization, so a deserialized instance ends up with the same
        // selection types as one built by the parameterless constructor.
        Init();
      }
		#endregion 

      /// <summary>
      /// The selection types the engine archives: those of ZipEngineSelectionsCollection (files,
      /// exclusions, system state and VSS writers).
      /// </summary>
      private void Init()
      {
        SetupSelections(new SelectionTypeEnum[] {
          SelectionTypeEnum.Files_Local,
          SelectionTypeEnum.Files_Remote,
          SelectionTypeEnum.Files_Exclusion,
          SelectionTypeEnum.System_SystemState,
          SelectionTypeEnum.VSS_HyperV,
          SelectionTypeEnum.VSS_Writers_Complete,
          SelectionTypeEnum.VSS_Writers_Granular
        });
      }

    #region Properties

      public override string BackupFileExtension { get { return ".zip"; } }
      public override bool SupportsOpenFilesOptions { get { return true; } }
      public override BackupMethod DefaultBackupMethod { get { return BackupMethod.Full; } }
      public override BackupMode DefaultBackupMode { get { return BackupMode.Overwrite; } }
      /// <summary>
      /// Overwrite is the only mode offered, matching DefaultBackupMode. Each read returns a new
      /// array.
      /// </summary>
      public override BackupMode[] BackupModes { get { return new BackupMode[] { BackupMode.Overwrite }; } }
      public override bool SupportsEncryption { get { return true; } }
      public override bool SupportsCompression { get { return true; } }
      public override bool UI_SupportsEngineOptions { get { return true; } }
      public override bool SupportsAdvancedOpenFilesAddon { get { return false; } }

    #endregion

    }
}
