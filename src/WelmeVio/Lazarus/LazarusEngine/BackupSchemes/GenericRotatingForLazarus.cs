/*
 * Serves as the base for rotating full-image schemes that also keep limits on backup chains. A new
 * instance gets default limits from Initialize(false). A deserialized instance skips that step and
 * instead calls Initialize(true) from OnDeserialization, which keeps the stored limits and lets
 * subclasses refill their text fields. The destination and wizard views both show a disk-quantity
 * control over poolSize and a chain-settings control bound to this object. Each schedule instance
 * is forced to a full backup.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
  [Serializable, ClassSetting(ClassSectionType.Languagable)]
  public abstract class GenericRotatingForLazarus : GenericRotatingFullForImaging, ISchemeWithBackupChains
  {
    [NonSetting] protected string _lsRecommendedFor;
    [NonSetting] protected string _lsName;
    [NonSetting] protected string _lsDescription;

    [Setting] private int _maxNumberOfChains;
    [Setting] private int _maxChainLength;

    /// <summary>
    /// Initialize is virtual and is called here, so a subclass override runs before that subclass's
    /// own constructor body. It must not rely on anything that body sets.
    /// </summary>
    public GenericRotatingForLazarus(EngineCapabilities engineCapabilities, bool hasWeekly, bool hasMonthly) : base(engineCapabilities, hasWeekly, hasMonthly)
    {
      Initialize(false);
    }

    /// <summary>
    /// Initialize is not called here. OnDeserialization calls it once the object graph has been
    /// restored.
    /// </summary>
    public GenericRotatingForLazarus(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public override void OnDeserialization(object sender)
    {
      base.OnDeserialization(sender);
      Initialize(true);
    }

    public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
    {
      return new ExpandableSettingControl[] { new DiskQuantitiesControl(poolSize, this, true).ToExpandableControl(backupDestination.EngineCapabilities), new BackupChainsSettingsControl(this).ToExpandableControl() };
    }

    public override SettingContainer UI_GetWizardControl()
    {
      FlowSettingContainer cnt = new FlowSettingContainer();
      cnt.Add(new DiskQuantitiesControl(poolSize, this, true));
      cnt.Add(new BackupChainsSettingsControl(this));

      cnt.AllowAutoResize = true;
      cnt.AutoSize = true;

      return cnt;
    }

    public override bool AllowCustomizeSchemeDetails
    {
      get { return false; }
    }

    protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
    {
      base.CustomiseScheduleInstance(si, mediumLabel);

      // This is set after the base customization, so every scheduled backup is full whatever the
      // base class chose.
      si.Method = BackupMethod.Full;
    }

    protected virtual void Initialize(bool deserializing)
    {
      if (!deserializing)
      {
        // These defaults are written straight to the fields, which skips the property clamps.
        _maxChainLength = 5;
        _maxNumberOfChains = 2;
      }
    }
    public int MaxNumberOfChains
    {
      get { return _maxNumberOfChains; }
      set
      {
        // Values below 1 are raised to 1, so 0 or -3 are stored as 1.
        _maxNumberOfChains = Math.Max(1, value);
      }
    }

    public int MaxChainLength
    {
      get { return _maxChainLength; }
      set
      {
        _maxChainLength = Math.Max(1, value);
      }
    }

    public override string UI_RecommendedFor
    {
      get { return _lsRecommendedFor; }
    }

    public override string UI_Name
    {
      get { return _lsName; }
    }

    public override string UI_BriefDescription
    {
      get { return _lsDescription; }
    }
  }
}
