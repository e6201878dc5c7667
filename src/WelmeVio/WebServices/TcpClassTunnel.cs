namespace WelmeVio.WebServices
{
    using System.IO;
    using System.Net.Sockets;

    /// <summary>
    /// Receives a connected client with its stream, channel and negotiated protocol version.
    /// </summary>
    public delegate void TunnelConnector(TcpClient client, Stream stream, TcpChannel channel, int protocolVersion);

    /// <summary>
    /// Defines a supported role for web service functionality
    /// </summary>
    public static class Roles
    {
        /// <summary>
        /// The administrator role
        /// </summary>
        public const string Admin = "Admin";

        /// <summary>
        /// The user role
        /// </summary>
        public const string User = "User";
    }
}
