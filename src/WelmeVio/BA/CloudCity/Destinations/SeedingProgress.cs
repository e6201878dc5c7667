namespace WelmeVio.BA.CloudCity.Destinations {
  using System;
  using System.Runtime.Serialization;
  using WelmeVio.Settings;

  [Serializable]
  [ClassSetting( ClassSectionType.Enhanced | ClassSectionType.SmartStorage )]
  public class SeedingProgress : SettingsBase {
    /// <summary>
    /// These fields stay only so existing serialized settings still load; nothing here reads them.
    /// </summary>
    [ObsoleteSetting]
    Guid guid;
    [ObsoleteSetting]
    SeedingStage stage;
    [ObsoleteSetting]
    String drive;

/// <summary>
/// Create the default instance
/// </summary>
    public SeedingProgress() {}

    public Guid Id {
      get { return guid; }
      set { guid = value; }
    }

    public SeedingStage Stage {
      get { return stage; }
      set { stage = value; }
    }

    /// <summary>
    /// The drive the seed is written to before it is shipped.
    /// </summary>
    public String Drive {
      get { return drive; }
      set { drive = value; }
    }

    /// <summary>
    /// ctor for deserialization support
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public SeedingProgress( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
  }
}
