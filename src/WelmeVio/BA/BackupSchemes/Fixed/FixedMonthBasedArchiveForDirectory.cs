/*
 * Adapts the month-based archive scheme from GenericMonthBasedArchive to directory output by
 * implementing IDirectoryBasedScheme. Its only added setting is a persisted hard-link option, true
 * by default and reached through UseHardLinks. The destination page shows one
 * single-instance-store control bound to this scheme. BackupDirectory throws on both get and set
 * and IsMirrorMode is constant false, so callers must not read a directory from this scheme. The
 * view control shows monthBasedArchive history for files with the engine's backup file extension.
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
  [ClassSetting(ClassSectionType.BinaryProp)]
  public abstract class FixedMonthBasedArchiveForDirectory : GenericMonthBasedArchive, IDirectoryBasedScheme
  {
    /// <summary>
    /// Persisted hard-link option; the initializer runs in both constructors.
    /// </summary>
    [Setting]
    private bool useHardLinks = true;

    
    /// <summary>
    /// Constructs a new instance of the FixedMonthBasedArchiveForDirectory class
    /// </summary>
    public FixedMonthBasedArchiveForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) {}
    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedMonthBasedArchiveForDirectory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

    public override bool AllowCustomiseBackupPath
    {
      get { return true; }
    }

    /// <summary>
    /// Ignores backupDestination and passes this scheme to the control.
    /// </summary>
    public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
    {
      return new ExpandableSettingControl[] { new SingleInstanceStoreControl(this) };
    }

    public override Control UI_GetViewControl()
    {
      return new ViewFixedFileCopyBackupScheme(this.engineCapabilities.BackupFileExtension, ViewFixedFileCopyBackupScheme.BackupHistoryType.monthBasedArchive);
    }


    #region IDirectoryBasedScheme Members

    public bool UseHardLinks
    {
      get { return useHardLinks; }
      set { useHardLinks = value; }
    }

    /// <summary>
    /// Both accessors throw, so code treating schemes generically must exclude this one before
    /// touching the directory.
    /// </summary>
    public string BackupDirectory
    {
      get { throw new Exception("Fixed schemes for directory should not use the BackupDirectory property"); }
      set { throw new Exception("Fixed schemes for directory should not use the BackupDirectory property"); }
    }

    /// <summary>
    /// Constant false; not derived from any stored value.
    /// </summary>
    public bool IsMirrorMode
    {
      get { return false; }
    }

    #endregion
  }
}
