namespace WelmeVio.WebServices
{
    #region Using Directives

    using System.Net.Sockets;

    #endregion

    /// <summary>
    /// TCP Listener Plugin
    /// </summary>
    public interface ITcpListenerPlugin
    {
        /// <summary>
        /// Handles the request over a TCP connection
        /// </summary>
        /// <param name="client">TCP client</param>
        /// <param name="stream">Network stream</param>
        /// <returns>true if completed</returns>
        bool Handle(TcpClient client, IO.PeekableNetworkStream stream);
    }
}
