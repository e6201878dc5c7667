using System;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.Settings.Commands;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.Settings
{
  /// <summary>
  /// Custom daemon command invoker for the settings daemon.
  /// </summary>
  /// <remarks>
  /// We need these classes because of our use of .NET remoting. We can't remote a ServiceBase-derived class. So we
  /// create a new class using the <see cref="RemoteCommandInvoker"/> template. By implementing the method
  /// <see cref="RemotableCommandInvokerRetriever"/> we wrap our remoting-wrapper class to allow remote command execution
  /// </remarks>
  [Serializable]
  public class SettingsDaemonCommandInvoker : RemoteCommandInvoker
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsDaemonCommandInvoker"/> class.
    /// </summary>
    /// <param name="connection">The connection.</param>
    public SettingsDaemonCommandInvoker(IRemoteConnectionSpecification connection)
      : base(connection, new RemotableCommandInvokerRetriever(SettingsDaemonCommandInvoker.GetDaemonRemotableCommandInvoker))
    {
    }

    /// <summary>
    /// Gets the remotable instance of the settings daemon command invoker.
    /// </summary>
    /// <value>The remotable instance of the settings daemon command invoker.</value>
    protected static IRemotableCommandInvoker GetDaemonRemotableCommandInvoker(IRemoteConnectionSpecification connection)
    {
      // Called when a remote invoker is needed, and builds the client proxy for the remote
      // settings daemon.
      return SettingsDaemonInvoker.CreateInstance(connection);
    }
  }

  /// <summary>
  /// Custom invoker for the settings daemon.
  /// </summary>
  [Serializable]
  public class SettingsDaemonInvoker : DaemonRemotableCommandInvoker
  {
    [StaticSetting]
    public static string ServiceUri = "settingsdaemoninvoker";

    static SettingsDaemonInvoker()
    {
      
      StaticSettings.Load(typeof(SettingsDaemonInvoker));
    }

    /// <summary>
    /// Registers the remoting service.
    /// </summary>
    public static void RegisterRemotingService()
    {
      // SingleCall makes a new server object for each call, so the daemon is reached through
      // GetInstance.
      System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(SettingsDaemonInvoker), ServiceUri, System.Runtime.Remoting.WellKnownObjectMode.SingleCall);
    }

    /// <summary>
    /// Registers the remoting client.
    /// </summary>
    /// <param name="baseUrl">The base URL.</param>
    public static void RegisterRemotingClient(string baseUrl)
    {
      // A type can be registered as a well-known client only once, so later base URLs are ignored.
      if (System.Runtime.Remoting.RemotingConfiguration.IsWellKnownClientType(typeof(SettingsDaemonInvoker)) == null)
      {
        // baseUrl must end with a separator, because the service URI is appended as is.
        System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(SettingsDaemonInvoker), baseUrl + SettingsDaemonInvoker.ServiceUri);
      }
    }

    /// <summary>
    /// Creates an instance with the corresponding URI
    /// </summary>
    public static SettingsDaemonInvoker CreateInstance(IRemoteConnectionSpecification connection)
    {
      return (SettingsDaemonInvoker)connection.CreateRemoteInstance(typeof(SettingsDaemonInvoker), SettingsDaemonInvoker.ServiceUri);
    }

    public SettingsDaemonInvoker()
    {
    }

    /// <summary>
    /// Gets the command daemon.
    /// </summary>
    /// <value>The command daemon.</value>
    public override CommandDaemon CommandDaemon
    {
      get
      {
        // Returns null when the settings daemon is not running in this process.
        return SettingsCommandDaemon.GetInstance();
      }
    }
  }
}
