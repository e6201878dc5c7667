using System;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging.Commands;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.StandardLogging
{
  /// <summary>
  /// Custom daemon command invoker for the standard logging daemon.
  /// </summary>
  /// <remarks>
  /// We need these classes because of our use of .NET remoting. We can't remote a ServiceBase-derived class. So we
  /// create a new class using the <see cref="RemoteCommandInvoker"/> template. By implementing the method
  /// <see cref="RemotableCommandInvokerRetriever"/> we wrap our remoting-wrapper class to allow remote command execution
  /// </remarks>
  [Serializable]
  public class StandardLoggingDaemonCommandInvoker : RemoteCommandInvoker
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="StandardLoggingDaemonCommandInvoker"/> class.
    /// </summary>
    /// <param name="connection">The connection.</param>
    public StandardLoggingDaemonCommandInvoker(IRemoteConnectionSpecification connection)
      : base(connection, new RemotableCommandInvokerRetriever(StandardLoggingDaemonCommandInvoker.GetDaemonRemotableCommandInvoker))
    {
    }

    /// <summary>
    /// Gets the remotable instance of the standard logging daemon command invoker.
    /// </summary>
    /// <value>The remotable instance of the standard logging daemon command invoker.</value>
    protected static IRemotableCommandInvoker GetDaemonRemotableCommandInvoker(IRemoteConnectionSpecification connection)
    {
      // Called when a remote invoker is needed, and builds the client-side object for the remote
      // daemon.
      return StandardLoggingDaemonInvoker.CreateInstance(connection);
    }
  }

  /// <summary>
  /// Custom invoker for the standard logging daemon.
  /// </summary>
  [Serializable]
  public class StandardLoggingDaemonInvoker : DaemonRemotableCommandInvoker
  {
    [StaticSetting]
    public static string ServiceUri = "standardloggingdaemoninvoker";

    static StandardLoggingDaemonInvoker()
    {
      StaticSettings.Load(typeof(StandardLoggingDaemonInvoker));
    }

    /// <summary>
    /// Registers the remoting service.
    /// </summary>
    public static void RegisterRemotingService()
    {
      // SingleCall makes a new server object for every call, so no state is kept between calls;
      // the daemon is reached through static members.
      System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(StandardLoggingDaemonInvoker), ServiceUri, System.Runtime.Remoting.WellKnownObjectMode.SingleCall);
    }

    /// <summary>
    /// Registers the remoting client.
    /// </summary>
    /// <param name="baseUrl">The base URL.</param>
    public static void RegisterRemotingClient(string baseUrl)
    {
      // A second registration for the same type would fail, so this only registers the first base
      // URL.
      if (System.Runtime.Remoting.RemotingConfiguration.IsWellKnownClientType(typeof(StandardLoggingDaemonInvoker)) == null)
      {
        // baseUrl must end with a separator, because the service URI is appended as is.
        System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(StandardLoggingDaemonInvoker), baseUrl + StandardLoggingDaemonInvoker.ServiceUri);
      }
    }

    /// <summary>
    /// Creates an instance with the corresponding URI
    /// </summary>
    public static StandardLoggingDaemonInvoker CreateInstance(IRemoteConnectionSpecification connection)
    {
      return (StandardLoggingDaemonInvoker) connection.CreateRemoteInstance(typeof(StandardLoggingDaemonInvoker), StandardLoggingDaemonInvoker.ServiceUri);
    }

    public StandardLoggingDaemonInvoker()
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
        return StandardLoggingCommandDaemon.GetInstance();
      }
    }
  }
}
