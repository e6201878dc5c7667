using System;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.Settings.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.Settings
{
  /// <summary>
  /// A base class for settings daemon commands.
  /// </summary>
  [Serializable]
  public abstract class SettingsDaemonCommand : DaemonCommand
  {
    static SettingsDaemonCommand()
    {
      StaticSettings.Load(typeof(SettingsDaemonCommand));
    }
    /// <summary>
    /// Gets the settings service of the settings daemon.
    /// </summary>
    /// <value>The settings service.</value>     
    
    public SettingsService SettingsService
    {
      get
      {
        // The cast assumes the command runs on a SettingsCommandDaemon. Any other daemon makes it
        // throw.
        return ((SettingsCommandDaemon)CommandDaemon).SettingsService;
      }
    }

    protected override CommandDaemon DefaultDaemon
    {
      get
      {
        // Returns null when the settings daemon has not been started.
        return SettingsCommandDaemon.GetInstance();
      }
    }

    public SettingsDaemonCommand()
    {
    }
  }
}
