using System;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Daemons.StandardLogging.Commands;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.StandardLogging
{
  /// <summary>
  /// A base class for standard logging daemon commands.
  /// </summary>
  [Serializable]
  public abstract class StandardLoggingDaemonCommand : DaemonCommand
  {
    static StandardLoggingDaemonCommand()
    {
      StaticSettings.Load(typeof(StandardLoggingDaemonCommand));
    }
    /// <summary>
    /// Gets the default standard logging daemon instance.
    /// </summary>
    /// <value>The default standard logging daemon instance.</value>

    protected override CommandDaemon DefaultDaemon
    {
      get
      {
        // Returns null when the logging daemon has not been started.
        return StandardLoggingCommandDaemon.GetInstance();
      }
    }

    public StandardLoggingDaemonCommand()
    {
    }
  }
}
