/*
 * Sets up a rotating imaging scheme with no weekly or monthly sets, based on a hard-drive pool.
 * Its localized name, description and audience text live in static fields that the static
 * constructor loads. Initialize then copies them into the instance fields that the base class's UI
 * properties return. Users can change neither the backup path nor the scheme details.
 */
using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Lazarus.LazarusEngine.Properties;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
  [Serializable, ClassSetting(ClassSectionType.Languagable)]
  public class DailyRotatingForLazarus : GenericRotatingForLazarus
  {
    [LocalizedSetting] private static string lsName = "Daily rotating";
    [LocalizedSetting] private static string lsDescription = "Daily backups on removable hard drives";
    [LocalizedSetting] private static string lsRecommendedFor = "Organizations who require daily images";

    /// <summary>
    /// The two false arguments turn off weekly and monthly sets. The base constructor has already
    /// run Initialize, so this body only replaces the pool size afterwards.
    /// </summary>
    public DailyRotatingForLazarus(EngineCapabilities engineCapabilities) : base(engineCapabilities, false, false)
    {
      poolSize = new SchOptHardDrivePoolSize(true, false, false);
    }

    public DailyRotatingForLazarus(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    static DailyRotatingForLazarus()
    {
      // This runs before the first instance is built, so the static texts are already loaded when
      // Initialize copies them.
      LocalizedSettings.Load(typeof(DailyRotatingForLazarus));
    }

    public override Control UI_GetViewControl()
    {
      return new ViewGraphicBackupSchemeExplanation { BackgroundImage = Resources.KaminoMultipleMediumScheme };
    }

    public override bool AllowCustomiseBackupPath
    {
      get { return false; }
    }

    public override bool AllowCustomizeSchemeDetails
    {
      get { return false; }
    }

    /// <summary>
    /// This runs from the base constructor and again after deserialization, so the texts are
    /// refilled on both paths. The base call sets the chain defaults only when the object is not
    /// being deserialized.
    /// </summary>
    protected override void Initialize(bool deserializing)
    {
      base.Initialize(deserializing);

      _lsDescription = lsDescription;
      _lsName = lsName;
      _lsRecommendedFor = lsRecommendedFor;
    }
  }
}
