/*
 * Adapts the N-week daily scheme to file output with one persisted backup file name that cannot be
 * renamed. A new instance stores STR_THISSHOULDNOTBEUSED as that name, AllowFileNaming reports
 * false, and no destination controls are offered, so the name changes only when code sets it.
 * Reading BackupFilename passes the stored value through RequestTranslate.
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
  [ClassSetting( ClassSectionType.BinaryProp )]
  public abstract class FixedNWeekDaily : GenericNWeekDaily, IFileBasedScheme
  {
    [Setting]
    protected string backupFilename;

    public FixedNWeekDaily( EngineCapabilities engineCapabilities )
      : base( engineCapabilities )
    {
      // Only the engine constructor sets this; the serialization constructor leaves the field to
      // deserialisation.
      this.backupFilename = STR_THISSHOULDNOTBEUSED;
    }
    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedNWeekDaily( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
      : base( info, context )
    {
    }

    public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
    {
      // An empty array rather than null.
      return new ExpandableSettingControl[] { };
    }

    public override Control UI_GetViewControl()
    {
      // Uses its own N-week daily view, not the file-copy history view.
      return new ViewFixedNWeekDaily( this.engineCapabilities.BackupFileExtension );
    }


    #region IFileBasedScheme Members

    public string BackupFilename
    {
      // Translated on read; the setter stores the raw value.
      get { return RequestTranslate( this.backupFilename ); }
      set { this.backupFilename = value; }
    }
    public bool AllowFileNaming
    {
      // False: the file name is reported as not changeable.
      get { return false; }
    }

    #endregion
  }
}
