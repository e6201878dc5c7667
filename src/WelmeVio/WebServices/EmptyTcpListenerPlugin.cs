using System.Net.Sockets;

namespace WelmeVio.WebServices
{
  /// <summary>
  /// A TCP listener plugin that handles no connections
  /// </summary>
  public class EmptyTcpListenerPlugin : ITcpListenerPlugin
  {
    /// <summary>
    /// Always declines, leaving the connection to other plugins.
    /// </summary>
    public bool Handle(TcpClient client, WelmeVio.IO.PeekableNetworkStream stream) { return false; }
  }
}
