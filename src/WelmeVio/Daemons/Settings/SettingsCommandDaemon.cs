/*
 * Singleton command daemon that owns the settings service. On each pass of its loop, it issues a
 * ProcessRequestsCommand whenever the service has pending requests, before the base class
 * processes its queue. CreateInstanceAndStart builds and starts the single instance. GetInstance
 * only returns it, giving null before creation and after Kill.
 */
using System;
using WelmeVio.Daemons.Settings.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.Settings
{
  /// <summary>
  /// Summary description for SettingsCommandDaemon.
  /// </summary>
  [Serializable]
  public class SettingsCommandDaemon : CommandDaemon
  {
    private static SettingsCommandDaemon StaticInstance;

    /// <summary>
    /// The service reference is excluded when the daemon is serialized.
    /// </summary>
    [NonSerialized]
    protected SettingsService settingsService;

    public SettingsService SettingsService
    {
      get
      {
        return settingsService;
      }
    }

    private SettingsCommandDaemon() : base("Settings Command Daemon")
    {
      settingsService = SettingsService.GetInstance();
    }

    protected override void ProcessQueue(out bool exitNow)
    {
      // Checked on every loop pass, so queued settings requests are picked up without an explicit
      // trigger.
      if (SettingsService.IsListEmpty == false)
      {
        ProcessRequest(new ProcessRequestsCommand());
      }

      base.ProcessQueue(out exitNow);
    }

    /// <summary>
    /// Creates the instance and start.
    /// </summary>
    public static SettingsCommandDaemon CreateInstanceAndStart()
    {
      if (StaticInstance == null)
      {
        StaticInstance = new SettingsCommandDaemon();
        StaticInstance.Start();
      }

      return StaticInstance;
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static SettingsCommandDaemon GetInstance()
    {
      return StaticInstance;
    }

    protected override int MainLoopWait
    {
      get
      {
        return 100;
      }
    }

    /// <summary>
    /// Kills this instance.
    /// </summary>
    public override void Kill()
    {
      base.Kill();
      // Cleared after base.Kill so a later CreateInstanceAndStart builds and starts a fresh
      // daemon.
      StaticInstance = null;
    }
  }
}
