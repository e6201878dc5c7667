/*
 * Client-side logger that forwards IEventLogger and log-maintenance calls to the standard logging
 * daemon. Each call becomes a ParameterizedStandardLoggingDaemonCommand named after the service
 * method and is sent through the command invoker. A shared instance must be set with SetInstance
 * before GetInstance() is called, while GetInstance(ICommandInvoker) builds a separate, unshared
 * proxy. UseServer decides whether calls reach the daemon by combining a settable opt-in flag with
 * an appSettings opt-out read once in the static constructor. Without the server, AddEvent writes
 * a flattened string through EventLog.AlternateLog and the other methods return empty or default
 * values. Most server calls also fall back this way after logging a RemotingServerException.
 */
using System;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Daemons.StandardLogging.Commands;
using WelmeVio.Diagnostics;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.StandardLogging
{
  /// <summary>
  /// Summary description for StandardLoggingDaemonProxy.
  /// </summary>
  [Serializable]
  public class StandardLoggingDaemonProxy : CommandService, IEventLogger
  {
    private static StandardLoggingDaemonProxy StaticInstance;
    /// <summary>
    /// Set once at type initialization; when true, IsEnabled reports false without contacting the
    /// daemon.
    /// </summary>
    [NonSetting]
    private static bool InDesigner;
    [NonSetting]
    private static bool useServer = false;
    /// <summary>
    /// Only the static constructor sets this, and there is no setter, so a configuration opt-out
    /// overrides any later UseServer = true.
    /// </summary>
    [NonSetting]
    private static bool dontUseServer = false;

    /// <summary>
    /// Gets the instance of the singleton
    /// </summary>
    public static StandardLoggingDaemonProxy GetInstance()
    {

      // Throws InvalidOperationException when SetInstance has not been called yet.
      return StandardLoggingDaemonProxy.GetInstance(false);
    }

    public static StandardLoggingDaemonProxy GetInstance(bool dontCauseException)
    {
      if (StaticInstance == null)
      {
        // Lets callers probe for the singleton and receive null instead of an exception.
        if (dontCauseException == true)
        {
          return null;
        }

        throw new InvalidOperationException("Please call SetInstance before calling GetInstance");
      }

      return StaticInstance;
    }

    public static StandardLoggingDaemonProxy GetInstance(ICommandInvoker commandInvoker)
    {
      // The new proxy is not stored, so GetInstance() still returns the shared instance.
      return new StandardLoggingDaemonProxy(commandInvoker);
    }

    /// <summary>
    /// Sets the instance of the singleton
    /// </summary>
    /// <param name="commandInvoker"></param>
    public static void SetInstance(ICommandInvoker commandInvoker)
    {
      StaticInstance = new StandardLoggingDaemonProxy(commandInvoker);
    }

    /// <summary>
    /// Gets a value indicating whether [use server].
    /// </summary>
    /// <value><c>true</c> if [use server]; otherwise, <c>false</c>.</value>
    public static bool UseServer
    {
      get
      {
        // Example: useServer true with appSettings useLoggingService " False " makes dontUseServer
        // true, so this returns false.
        return !dontUseServer && useServer;
      }
      set
      {
        useServer = value;
      }
    }

    static StandardLoggingDaemonProxy()
    {
      // A missing key yields null and leaves dontUseServer false.
      string dont = System.Configuration.ConfigurationSettings.AppSettings["useLoggingService"];
      if ((dont != null) && (dont.ToLower().Trim() == "false"))
      {
        dontUseServer = true;
      }

      StaticSettings.Load(typeof(StandardLoggingDaemonProxy));
      // True when the current process is named devenv.
      InDesigner = (System.Diagnostics.Process.GetCurrentProcess().ProcessName == "devenv");
    }

    public StandardLoggingDaemonProxy(ICommandInvoker commandInvoker)
      : base(commandInvoker)
    {
    }

    /// <summary>
    /// Gets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    public bool IsEnabled
    {
      get
      {
        if (InDesigner == true) return false;

        ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("IsEnabled");
        command = Invoke(command);
        // A null command reads as false, and otherwise the daemon's ReturnValue must be a bool.
        return (command != null) && ((bool) command.ReturnValue);
      }
    }

    #region IEventLogger Members

    public void AddEvent(string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context)
    {
      // Local fallback that joins the non-blank parts with ':' and sends no command.
      if (!UseServer)
      {
        // Mimic default behaviour - log strings
        System.Text.StringBuilder message = new System.Text.StringBuilder();
        message.Append(title);
        if (!string.IsNullOrWhiteSpace(description))
        {
          message.Append(":" + description);
        }
        if (!string.IsNullOrWhiteSpace(errorNumber))
        {
          message.Append(":" + errorNumber);
        }
        if (exception != null)
        {
          message.Append(":" + exception.ToStringEx());
        }
        // Null attachments become an empty array, so the join gives an empty string, which is then
        // skipped.
        string attach = string.Join("/", attachments ?? new string[] { });
        if (!string.IsNullOrWhiteSpace(attach))
        {
          message.Append(":" + attach);
        }
        if (!string.IsNullOrWhiteSpace(context))
        {
          message.Append(":" + context);
        }
        // Example: level "Error", category "Db", title "T", description "D", others blank gives
        // key "Error:Db" and message "T:D".
        EventLog.AlternateLog(string.Format("{0}:{1}", level, category), message.ToString());
        return;
      }

      ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand(
        "AddEvent",
        new CommandParameter[] {
          new CommandParameter("level", level),
          new CommandParameter("category", category),
          new CommandParameter("title", title),
          new CommandParameter("description", description),
          new CommandParameter("errorNumber", errorNumber),
          new CommandParameter("exception", exception),
          new CommandParameter("attachments", attachments),
          new CommandParameter("context", context)
        }
      );
      // The result is discarded, and no exception is caught here, so invoke failures reach the
      // caller.
      command = Invoke(command);
    }

    public ILogEntry[] GetCurrentEntries(int num)
    {
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand(
            "GetCurrentEntries",
            new CommandParameter[] { new CommandParameter("num", num) }
          );
          command = Invoke(command);

          // The 'as' cast returns null when ReturnValue is not an ILogEntry array. Only
          // RemotingServerException is caught, so other exceptions propagate.
          return command.ReturnValue as ILogEntry[];
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.GetCurrentEntries", ex.ToString());
        }
      }
      // Reached when the server is off or after a logged remoting failure.
      return new ILogEntry[0];
    }

    public string[] GetLogFiles()
    {
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("GetLogFiles");
          command = Invoke(command);

          return command.ReturnValue as string[];
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.GetLogFiles", ex.ToString());
        }
      }
      return new string[0];
    }

    public bool DeleteAll()
    {
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("DeleteAll");
          command = Invoke(command);
          // The unboxing cast requires the daemon to return a bool.
          return (bool) (command.ReturnValue);
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.DeleteAll", ex.ToString());
        }
      }
      return false;
    }

    #endregion

    public void Rotate()
    {
      // Without the server, Rotate does nothing.
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("Rotate");
          command = Invoke(command);
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.Rotate", ex.ToString());
        }
      }
    }

    public virtual DateTime GetLastUpdatedTime()
    {
      // No UseServer check and no catch, so this always sends the command and lets failures
      // propagate.
      ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("GetLastUpdatedTime");
      command = Invoke(command);

      return (DateTime) command.ReturnValue;
    }

    public DateTime EnableVerboseLogging()
    {
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("EnableVerboseLogging");
          command = Invoke(command);

          return (DateTime) command.ReturnValue;
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.EnableVerboseLogging", ex.ToString());
        }
      }
      // DateTime.MinValue is what callers receive when the server is off or the remote call
      // failed.
      return DateTime.MinValue;
    }

    public void DisableVerboseLogging()
    {
      // Without the server there is nothing to disable, so the method returns before building a
      // command.
      if (!UseServer)
      {        
        return;
      }

      try
      {
        ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("DisableVerboseLogging");
        command = Invoke(command);
      }
      catch (RemotingServerException ex)
      {
        EventLog.AlternateLog("StandardLoggingDaemonProxy.DisableVerboseLogging", ex.ToString());
      }
    }

    public DateTime GetVerboseLoggingExpiry()
    {
      if (UseServer)
      {
        try
        {
          ParameterizedStandardLoggingDaemonCommand command = new ParameterizedStandardLoggingDaemonCommand("GetVerboseLoggingExpiry");
          command = Invoke(command);

          return (DateTime) command.ReturnValue;
        }
        catch (RemotingServerException ex)
        {
          EventLog.AlternateLog("StandardLoggingDaemonProxy.GetVerboseLoggingExpiry", ex.ToString());
        }
      }
      // Same fallback as EnableVerboseLogging: DateTime.MinValue when the server is off or the
      // call failed.
      return DateTime.MinValue;
    }
  }
}
