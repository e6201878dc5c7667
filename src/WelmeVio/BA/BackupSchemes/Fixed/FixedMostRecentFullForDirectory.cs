/*
 * Adapts the most-recent-full scheme to directory output with a persisted backup directory and
 * hard-link option. Unlike the other fixed directory schemes, BackupDirectory stores a value and
 * returns it through RequestTranslate instead of throwing, yet IsMirrorMode stays false even when
 * the directory is empty. The destination page offers the single-instance-store control and a
 * storage control bound to the cache and the given destination. A static constructor loads
 * localized settings for this type.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.Controls;
using WelmeVio.Globalization;
using WelmeVio.Serialization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
  [Serializable]
  [ClassSetting( ClassSectionType.BinaryProp )]
  public abstract class FixedMostRecentFullForDirectory : FixedMostRecentFull, IDirectoryBasedScheme
  {
    /// <summary>
    /// Stored raw and translated on read; an empty value does not turn on mirror mode here.
    /// </summary>
    [Setting]
    protected string backupDirectory;
    /// <summary>
    /// Persisted hard-link option; true from the initializer in both constructors.
    /// </summary>
    [Setting]
    private bool useHardLinks = true;

    /// <summary>
    /// Constructs a new instance of the FixedMostRecentFullForDirectory
    /// </summary>
    public FixedMostRecentFullForDirectory( EngineCapabilities engineCapabilities )
      : base( engineCapabilities )
    {
    }

    /// <summary>
    /// Runs once, before the first instance is created or any static member is used.
    /// </summary>
    static FixedMostRecentFullForDirectory()
    {
      LocalizedSettings.Load( typeof( FixedMostRecentFullForDirectory ) );
    }

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedMostRecentFullForDirectory( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
      : base( info, context )
    {
    }

    public override bool AllowCustomiseBackupPath
    {
      get { return true; }
    }

    public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
    {
      // this.cache is not declared in this class; it is inherited from FixedMostRecentFull.
      return new ExpandableSettingControl[] { new SingleInstanceStoreControl( this ), new BackupStorageControl( this.cache, backupDestination ) };
    }

    public override Control UI_GetViewControl()
    {
      return new ViewFixedFileCopyBackupScheme( this.engineCapabilities.BackupFileExtension, ViewFixedFileCopyBackupScheme.BackupHistoryType.mostRecent );
    }


    #region IDirectoryBasedScheme Members

    public bool UseHardLinks
    {
      get { return useHardLinks; }
      set { useHardLinks = value; }
    }

    public string BackupDirectory
    {
      // Translated on every read; the setter keeps the raw text.
      get { return RequestTranslate( this.backupDirectory ); }
      set { this.backupDirectory = value; }
    }

    public bool IsMirrorMode
    {
      // Constant false even when backupDirectory is null or empty.
      get { return false; }
    }

    #endregion
  }
}
