/*
 * Adapts the manual backup scheme to directory output while fixing it in mirror mode, with no
 * backup directory and no hard links. The engine constructor passes false to the
 * ManualBackupScheme base and clears the template instance's backup path; path customisation is
 * reported as not allowed. The UseHardLinks and BackupDirectory setters discard their values, so
 * writes through IDirectoryBasedScheme never change what is read back. The path and media-label
 * descriptions are the manual scheme's default strings.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Serialization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
  [Serializable]
  [ClassSetting(ClassSectionType.BinaryProp)]
  public abstract class FixedManualForDirectory : ManualBackupScheme, IDirectoryBasedScheme
  {
    /// <summary>
    /// Constructs a new instance of the FixedManualForDirectory class
    /// </summary>
    public FixedManualForDirectory(EngineCapabilities engineCapabilities)
      : base(false, engineCapabilities)
    {
      // Clears the template path to match the empty BackupDirectory below; the serialization
      // constructor does not reset it.
      TemplateInstance.BackupPath = string.Empty;
    }
    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedManualForDirectory(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    public override bool AllowCustomiseBackupPath
    {
      get { return false; }
    }

    public override string BackupPathDescription
    {
      get
      {
        return ManualBackupScheme.lsDefaultBackupPath;
      }
    }

    public override string MediaLabelDescription
    {
      get
      {
        return ManualBackupScheme.lsDefaultMediaLabel;
      }
    }

    #region IDirectoryBasedScheme Members

    /// <summary>
    /// Reads false whatever is assigned.
    /// </summary>
    public bool UseHardLinks
    {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Constant true, matching the empty BackupDirectory, the same condition the custom daily
    /// directory scheme uses to derive mirror mode.
    /// </summary>
    public bool IsMirrorMode
    {
      get { return true; }
    }

    /// <summary>
    /// Returns empty and ignores assignments, unlike the fixed schemes whose BackupDirectory
    /// throws.
    /// </summary>
    public string BackupDirectory
    {
      get { return string.Empty; }
      set { }
    }

    #endregion
  }
}
