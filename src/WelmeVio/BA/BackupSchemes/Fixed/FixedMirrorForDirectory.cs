/*
 * Specialises the generic directory mirror scheme with fixed user-interface parts: an empty set of
 * destination controls and a mirror-specific view for files with the engine's backup file
 * extension. Both constructors simply forward to GenericMirrorForDirectory.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Fixed.Controls;
using WelmeVio.Globalization;
using WelmeVio.Serialization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
  [Serializable]
  [ClassSetting(ClassSectionType.BinaryProp)]
  public abstract class FixedMirrorForDirectory : GenericMirrorForDirectory
  {
    /// <summary>
    /// Constructs a new instance of the FixedMirrorForDirectory class
    /// </summary>
    public FixedMirrorForDirectory(EngineCapabilities engineCapabilities)
      : base(engineCapabilities)
    {}

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedMirrorForDirectory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
    {
      // An empty array, not null, so callers can iterate it without a null check.
      return new ExpandableSettingControl[] { };
    }

    public override Control UI_GetViewControl()
    {
      // The mirror view receives only the extension, with no history type.
      return new ViewFixedFileCopyMirrorScheme(this.engineCapabilities.BackupFileExtension);
    }
  }
}
