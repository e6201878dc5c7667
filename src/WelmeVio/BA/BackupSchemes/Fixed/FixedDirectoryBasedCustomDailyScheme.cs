/*
 * Gives the custom daily scheme directory-based storage: a daily backup directory plus separate
 * names for weekly, monthly, quarterly and yearly backups, all persisted. Mirror mode is derived
 * from the stored directory: a null or empty backupDirectory turns it on, and then the four period
 * names read as empty strings and GetBackupCache returns null. CustomiseScheduleInstance copies
 * the value matching each schedule instance's frequency into its BackupPath. Stored values are
 * kept raw and passed through RequestTranslate only when read.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;
using WelmeVio.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
  [Serializable]
  [ClassSetting(ClassSectionType.BinaryProp)]
  public abstract class FixedDirectoryBasedCustomDailyScheme : FixedCustomDailyScheme, IDirectoryBasedScheme, IDirectoryBasedCustomScheme, INamedBackupCustomScheme, ICacheScheme
  {
    /// <summary>
    /// Raw, untranslated directory; null or empty puts the scheme into mirror mode.
    /// </summary>
    [Setting]
    protected string backupDirectory;
    /// <summary>
    /// Period names are stored raw; their getters return empty in mirror mode even when these hold
    /// text.
    /// </summary>
    [Setting]
    protected string weeklyBackupName;
    [Setting]
    protected string monthlyBackupName;
    [Setting]
    protected string quarterlyBackupName;
    [Setting]
    protected string yearlyBackupName;

    [Setting]
    private bool useHardLinks = true;
    /// <summary>
    /// Created only by the engine constructor; the serialization constructor does not create one.
    /// </summary>
    [Setting]
    protected BackupCache cache;

    /// <summary>
    /// Constructs a new instance of the FixedDirectoryBasedCustomDailyScheme
    /// </summary>
    public FixedDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
      : base(engineCapabilities)
    {
      this.cache = new BackupCache();
      // A new scheme starts with a DeleteAsNecessary cache.
      this.cache.Type = BackupCacheType.DeleteAsNecessary;
    }
    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedDirectoryBasedCustomDailyScheme(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Paths are filled in by CustomiseScheduleInstance from the fields above, so per-schedule
    /// customisation is reported as not allowed.
    /// </summary>
    public override bool AllowCustomiseBackupPath
    {
      get { return false; }
    }

    /// <summary>
    /// The wizard page holds a single replication-mode control bound to this scheme.
    /// </summary>
    public override SettingContainer UI_GetWizardControl()
    {
      FlowSettingContainer ctrl = new FlowSettingContainer();
      ctrl.Add(new ReplicationModeControlForWizard(this));
      ctrl.AllowAutoResize = true;
      return ctrl;
    }

    /// <summary>
    /// Unlike the wizard control, this one also receives the cache object held by this scheme;
    /// backupDestination is not used.
    /// </summary>
    public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
    {
      return new ExpandableSettingControl[] { new ReplicationModeControl(this.cache, this) };
    }

    #region IDirectoryBasedScheme Members

    public bool UseHardLinks
    {
      get { return useHardLinks; }
      set { useHardLinks = value; }
    }

    public override Boolean SupportsReplication
    {
      get
      {
        return true;
      }
    }

    public string BackupDirectory
    {
      // Translated on each read; the setter stores the raw text.
      get { return RequestTranslate(backupDirectory); }
      set { backupDirectory = value; }
    }

    public bool IsMirrorMode
    {
      get
      {
        // Tests the raw field rather than the translated property, so any non-empty stored text
        // leaves mirror mode off, whatever it translates to.
        return string.IsNullOrEmpty(backupDirectory);
      }
    }

    public string WeeklyBackupName
    {
      // For example, with backupDirectory null and weeklyBackupName set, this still returns "".
      get { return IsMirrorMode ? "" : RequestTranslate(weeklyBackupName); }
      set { weeklyBackupName = value; }
    }

    public string MonthlyBackupName
    {
      get { return IsMirrorMode ? "" : RequestTranslate(monthlyBackupName); }
      set { monthlyBackupName = value; }
    }

    public string QuarterlyBackupName
    {
      get { return IsMirrorMode ? "" : RequestTranslate(quarterlyBackupName); }
      set { quarterlyBackupName = value; }
    }

    public string YearlyBackupName
    {
      get { return IsMirrorMode ? "" : RequestTranslate(yearlyBackupName); }
      set { yearlyBackupName = value; }
    }

    /// <summary>
    /// Null in mirror mode, so callers must cope with no cache; otherwise the same object handed to
    /// ReplicationModeControl.
    /// </summary>
    public virtual BackupCache GetBackupCache()
    {
      if (IsMirrorMode)
        return null;
      else
        return this.cache;
    }

    #endregion

    protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
    {
      // Frequencies not listed leave si.BackupPath unchanged, and mediumLabel is not used. In
      // mirror mode the weekly to yearly paths become "".
      switch (si.FrequencyType)
      {
        case FrequencyType.Daily: si.BackupPath = this.BackupDirectory; break;
        case FrequencyType.Weekly: si.BackupPath = this.WeeklyBackupName; break;
        case FrequencyType.Monthly: si.BackupPath = this.MonthlyBackupName; break;
        case FrequencyType.Quarterly: si.BackupPath = this.QuarterlyBackupName; break;
        case FrequencyType.Yearly: si.BackupPath = this.YearlyBackupName; break;
      }
    }
  }
}
