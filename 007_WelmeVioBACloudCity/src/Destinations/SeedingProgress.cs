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

    /// <summary>
    /// ctor for deserialization support
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public SeedingProgress( SerializationInfo info, StreamingContext context ) : base( info, context ) { }
  }
}
