using System;
using WelmeVio.Daemons.StandardLogging.Commands;
using WelmeVio.Logging;

namespace WelmeVio.Daemons.StandardLogging
{
  /// <summary>
  /// Summary description for StandardLoggingCommandDaemon.
  /// </summary>
  [Serializable]
  public class StandardLoggingCommandDaemon : CommandDaemon
  {
    /// <summary>
    /// Holds the one running daemon. Kill clears it so a later CreateInstanceAndStart can start a
    /// fresh one.
    /// </summary>
    private static StandardLoggingCommandDaemon StaticInstance;

    /// <summary>
    /// Gets the event logger.
    /// </summary>
    /// <value>The event logger.</value>
    public IEventLogger EventLogger
    {
      get
      {
        // Returns the in-process log service, not the proxy, so commands run on the daemon side
        // log directly.
        return StandardLogService.GetInstance();
      }
    }

    private StandardLoggingCommandDaemon() : base("Logging Command Daemon")
    {
    }

    /// <summary>
    /// Creates the instance and start.
    /// </summary>
    public static StandardLoggingCommandDaemon CreateInstanceAndStart()
    {
      // Creation and Start happen only once per lifetime. This check has no lock, so two threads
      // calling at the same time could each create a daemon.
      if (StaticInstance == null)
      {
        StaticInstance = new StandardLoggingCommandDaemon();
        StaticInstance.Start();
      }

      return StaticInstance;
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static StandardLoggingCommandDaemon GetInstance()
    {
      // Returns null before CreateInstanceAndStart has run or after Kill.
      return StaticInstance;
    }

    /// <summary>
    /// Kills this instance.
    /// </summary>
    public override void Kill()
    {
      base.Kill();
      // Cleared after base.Kill so the daemon is shut down before the slot becomes free again.
      StaticInstance = null;
    }
  }
}
