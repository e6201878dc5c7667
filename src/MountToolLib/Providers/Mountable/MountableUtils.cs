using WelmeVio.Config;

namespace MountToolLib.Providers.Mountable
{
  /// <summary>
  /// The mount tool's configuration values, read from the program's configuration (registry key
  /// or configuration file), section "MountTool".
  /// </summary>
  public static class MountableUtils
  {
    public const string ConfigSection = "MountTool";

    /// <summary>
    /// The folder under which temporary mount folders and differencing disks are made; null when
    /// none is configured (the temporary folder is used then).
    /// </summary>
    public static string GetWorkingDirectory()
    {
      string directory = ConfigHelper.Default.GetProperty(ConfigSection, "WorkingDirectory", null);
      return string.IsNullOrWhiteSpace(directory) ? null : directory;
    }

    /// <summary>
    /// Whether a mounting API may be used; each one is allowed unless its value (e.g.
    /// "AllowRealSCSI") turns it off.
    /// </summary>
    public static bool CheckRegistryForAllowedAPI(string valueName)
    {
      return ConfigHelper.Default.GetPropertyAsBool(ConfigSection, valueName, true);
    }
  }
}
