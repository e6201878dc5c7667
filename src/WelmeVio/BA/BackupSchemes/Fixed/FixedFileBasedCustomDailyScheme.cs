/*
 * Gives the custom daily scheme file-based storage: a daily backup file name plus names for
 * weekly, monthly, quarterly and yearly backups, all persisted. A new instance defaults the daily
 * name to the %WEEKDAYLONG% token followed by the engine's backup file extension and creates a
 * DeleteAsNecessary cache. That cache is shared by the destination and wizard storage controls and
 * returned by GetBackupCache. CustomiseScheduleInstance sets each schedule instance's BackupPath
 * from the name matching its frequency, and only the daily name passes through RequestTranslate.
 */
using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Globalization;
using WelmeVio.Serialization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
  [Serializable]
  [ClassSetting(ClassSectionType.BinaryProp)]
  public abstract class FixedFileBasedCustomDailyScheme : FixedCustomDailyScheme, IFileBasedScheme, INamedBackupCustomScheme, IFileBasedCustomScheme, ICacheScheme
  {
    /// <summary>
    /// Created only by the engine constructor; the serialization constructor does not set it.
    /// </summary>
    [Setting]
    protected BackupCache cache;
    [Setting]
    protected string backupFilename;
    [Setting]
    protected string weeklyBackupName;
    [Setting]
    protected string monthlyBackupName;
    [Setting]
    protected string quarterlyBackupName;
    [Setting]
    protected string yearlyBackupName;

    /// <summary>
    /// Constructs a new instance of the FixedFileBasedCustomDailyScheme
    /// </summary>
    public FixedFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
      : base(engineCapabilities)
    {
      this.cache = new BackupCache();
      this.cache.Type = BackupCacheType.DeleteAsNecessary;
      // For an extension ".zip" this stores "%WEEKDAYLONG%.zip"; the token stays in the field and
      // BackupFilename passes it through RequestTranslate on read.
      this.backupFilename = "%WEEKDAYLONG%" + engineCapabilities.BackupFileExtension;
    }
    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="info">The serialization information</param>
    /// <param name="context">The streaming context</param>
    public FixedFileBasedCustomDailyScheme(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }

    #region IFileBasedScheme Members

    /// <summary>
    /// There is no mirror mode here, so the stored cache is returned as is.
    /// </summary>
    public virtual BackupCache GetBackupCache()
    {
      return this.cache;
    }

    public string BackupFilename
    {
      get { return RequestTranslate(this.backupFilename); }
      set { this.backupFilename = value; }
    }

    /// <summary>
    /// True, unlike FixedNWeekDaily, so the file name may be changed.
    /// </summary>
    public bool AllowFileNaming
    {
      get { return true; }
    }

    /// <summary>
    /// Returned raw, without RequestTranslate, unlike BackupFilename; the same holds for the other
    /// period names.
    /// </summary>
    public string WeeklyBackupName
    {
      get { return this.weeklyBackupName; }
      set { this.weeklyBackupName = value; }
    }

    public string MonthlyBackupName
    {
      get { return this.monthlyBackupName; }
      set { this.monthlyBackupName = value; }
    }

    public string QuarterlyBackupName
    {
      get { return this.quarterlyBackupName; }
      set { this.quarterlyBackupName = value; }
    }

    public string YearlyBackupName
    {
      get { return this.yearlyBackupName; }
      set { this.yearlyBackupName = value; }
    }

    #endregion

    /// <summary>
    /// The storage control gets both the cache and the destination.
    /// </summary>
    public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
    {
      return new ExpandableSettingControl[] { 
        new BackupStorageControl(cache,backupDestination)
      };
    }

    /// <summary>
    /// The wizard version gets only the cache, with no destination.
    /// </summary>
    public override SettingContainer UI_GetWizardControl()
    {
      return new BackupStorageControlForWizard(this.cache);
    }

    protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
    {
      // Frequencies not listed leave si.BackupPath unchanged and mediumLabel is unused; only the
      // daily path is translated.
      switch (si.FrequencyType)
      {
        case FrequencyType.Daily: si.BackupPath = this.BackupFilename; break;
        case FrequencyType.Weekly: si.BackupPath = this.WeeklyBackupName; break;
        case FrequencyType.Monthly: si.BackupPath = this.MonthlyBackupName; break;
        case FrequencyType.Quarterly: si.BackupPath = this.QuarterlyBackupName; break;
        case FrequencyType.Yearly: si.BackupPath = this.YearlyBackupName; break;
      }
    }
  }
}
