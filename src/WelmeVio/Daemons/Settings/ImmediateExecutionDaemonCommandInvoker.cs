using System;
using WelmeVio.Commands.Remoting;
using WelmeVio.Settings;

namespace WelmeVio.Daemons.Settings
{
  /// <summary>
  /// Custom daemon command invoker for the Immediate execution daemon.
  /// </summary>
  /// <remarks>
  /// We need these classes because of our use of .NET remoting. We can't remote a ServiceBase-derived class. So we
  /// create a new class using the <see cref="RemoteCommandInvoker"/> template. By implementing the method
  /// <see cref="RemotableCommandInvokerRetriever"/> we wrap our remoting-wrapper class to allow remote command execution
  /// </remarks>
  [Serializable]
  public class ImmediateExecutionDaemonCommandInvoker : RemoteCommandInvoker
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImmediateExecutionDaemonCommandInvoker"/> class.
    /// </summary>
    /// <param name="connection">The remote connection.</param>
    public ImmediateExecutionDaemonCommandInvoker(IRemoteConnectionSpecification connection)
      : base(connection, new RemotableCommandInvokerRetriever(ImmediateExecutionDaemonCommandInvoker.GetDaemonRemotableCommandInvoker))
    {
    }

    /// <summary>
    /// Gets the remotable instance of the immediate execution daemon command invoker.
    /// </summary>
    /// <value>The remotable instance of the immediate execution daemon command invoker.</value>
    protected static IRemotableCommandInvoker GetDaemonRemotableCommandInvoker(IRemoteConnectionSpecification connection)
    {
      // Called when a remote invoker is needed, and builds the client-side object for the remote
      // daemon.
      return ImmediateExecutionDaemonInvoker.CreateInstance(connection);
    }
  }

  /// <summary>
  /// Custom invoker for the immediate execution daemon.
  /// </summary>
  [Serializable]
  public class ImmediateExecutionDaemonInvoker : DaemonRemotableCommandInvoker
  {
    [StaticSetting]
    public static string ServiceUri = "immediateexecutiondaemoninvoker";

    static ImmediateExecutionDaemonInvoker()
    {
      StaticSettings.Load(typeof(ImmediateExecutionDaemonInvoker));
    }

    /// <summary>
    /// Registers the remoting service.
    /// </summary>
    public static void RegisterRemotingService()
    {
      // SingleCall makes a new server object for each call, so the daemon is found through its
      // static Instance.
      System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(ImmediateExecutionDaemonInvoker), ServiceUri, System.Runtime.Remoting.WellKnownObjectMode.SingleCall);
    }

    /// <summary>
    /// Registers the remoting client.
    /// </summary>
    /// <param name="baseUrl">The base URL.</param>
    public static void RegisterRemotingClient(string baseUrl)
    {
      // A type can be registered as a well-known client only once, so later base URLs are ignored.
      if (System.Runtime.Remoting.RemotingConfiguration.IsWellKnownClientType(typeof(ImmediateExecutionDaemonInvoker)) == null)
      {
        // baseUrl must end with a separator, because the service URI is appended as is.
        System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(ImmediateExecutionDaemonInvoker), baseUrl + ImmediateExecutionDaemonInvoker.ServiceUri);
      }
    }

    /// <summary>
    /// Creates an instance with the corresponding URI
    /// </summary>
    public static ImmediateExecutionDaemonInvoker CreateInstance(IRemoteConnectionSpecification connection)
    {
      return (ImmediateExecutionDaemonInvoker) connection.CreateRemoteInstance(typeof(ImmediateExecutionDaemonInvoker), ImmediateExecutionDaemonInvoker.ServiceUri);
    }

    public ImmediateExecutionDaemonInvoker()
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
        // The daemon is looked up on every call instead of being stored, since each SingleCall
        // object lasts for one call only.
        return ImmediateExecutionCommandDaemon.Instance;
      }
    }
  }
}
