namespace WelmeVio.WebServices
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;

    using WelmeVio.Functional;
    using WelmeVio.Logging;
    using WelmeVio.Security.Cryptography;

    #endregion

    /// <summary>
    /// The public side of a web service: listens on the service's public port (over TLS with the
    /// certificate named by SslCertThumbprint when UseHttps is set) and passes each connection on to
    /// the service's internal HttpListener on the loopback InternalHttpPort, both ways, until either
    /// side closes. A connection with a header line that the header processor claims (a site or
    /// machine tunnel) goes to that tunnel connector instead, and one the listener plugin takes
    /// (a remote desktop connection) goes to the plugin before anything else reads it.
    /// </summary>
    public class TcpTunnelListener : IDisposable
    {
        /// <summary>
        /// The challenge line sent to a tunnel's opener: this header, then the base64 SHA-256 hash to sign.
        /// </summary>
        public const string TunnelAuthRequest = "X-TunnelAuthRequest: ";

        /// <summary>
        /// The opener's answer: this header, then the base64 signature of the hash with the tunnel's RSA key.
        /// </summary>
        public const string TunnelAuthResponseHeader = "X-TunnelAuthSignedHash: ";

        /// <summary>
        /// Sent when the signature does not verify; the connection then ends.
        /// </summary>
        public const string TunnelAuthError = "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n";

        /// <summary>
        /// Sent when no tunnel connector takes the opener (an unknown site or machine).
        /// </summary>
        public const string TunnelNotFound = "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n";

        public const string RsaHashAlgorithm = "SHA256";

        public const string TunnelProtocolVersionHeader = "X-TunnelProtocolVersion: ";

        /// <summary>
        /// Tells a tunnel's opener that the tunnel is set up, in the protocol version given, with
        /// any further header lines.
        /// </summary>
        public static void WriteConnectHandshakeResponse(TcpChannel channel, int protocolVersion, string[] headers)
        {
            var response = new StringBuilder("HTTP/1.1 200 Connection established\r\n");
            response.Append(TunnelProtocolVersionHeader).Append(protocolVersion).Append("\r\n");
            foreach (var header in headers)
            {
                response.Append(header).Append("\r\n");
            }

            channel.WriteUtf8String(response.Append("\r\n").ToString());
        }

        private readonly WebServiceBase service;
        private readonly IProcessTunnelHeader headerProcessor;
        private readonly ITcpListenerPlugin plugin;
        private TcpListener listener;

        public TcpTunnelListener(WebServiceBase service, IProcessTunnelHeader headerProcessor, ITcpListenerPlugin plugin)
        {
            this.service = service;
            this.headerProcessor = headerProcessor;
            this.plugin = plugin;
            this.Certificate = service.UseHttps
                ? service.SslCertThumbprint.GetCertificateFromThumbprint(StoreName.My, StoreLocation.LocalMachine)
                : Maybe<X509Certificate2>.Nothing;
        }

        /// <summary>
        /// The certificate served over TLS; empty when HTTPS is off or the thumbprint names no
        /// certificate in the machine's personal store.
        /// </summary>
        public Maybe<X509Certificate2> Certificate { get; private set; }

        /// <summary>
        /// Starts listening on the public port.
        /// </summary>
        public void Start()
        {
            this.listener = new TcpListener(IPAddress.Any, this.service.Port);
            this.listener.Start();
            EventLog.LogDebug("Web Service", "Tunnel listener", "Listening on port " + this.service.Port);
            this.AcceptNext();
        }

        private void AcceptNext()
        {
            var current = this.listener;
            if (current == null)
            {
                return;
            }

            current.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                if (accepted.Status != TaskStatus.RanToCompletion)
                {
                    return;
                }

                this.AcceptNext();
                this.Serve(accepted.Result);
            });
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var peekable = new WelmeVio.IO.PeekableNetworkStream(client.GetStream());
                if (this.plugin.Handle(client, peekable))
                {
                    return;
                }

                Stream stream = peekable;
                foreach (var certificate in this.Certificate)
                {
                    var sslStream = new SslStream(stream, false);
                    sslStream.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    stream = sslStream;
                }

                var head = ReadHead(stream);
                foreach (var line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
                {
                    var connector = this.headerProcessor.ProcessHeaderLine(line);
                    foreach (var connect in connector.Where(c => c != null))
                    {
                        var channel = new TcpChannel(client, stream);
                        try
                        {
                            connect(client, stream, channel, TcpTunnelImpl.LatestProtocolVersion);
                        }
                        catch
                        {
                            channel.WriteUtf8String(TunnelNotFound);
                            throw;
                        }

                        return;
                    }
                }

                using (var inner = new TcpClient())
                {
                    inner.Connect(IPAddress.Loopback, this.service.InternalHttpPort);
                    var innerStream = inner.GetStream();
                    var headBytes = Encoding.ASCII.GetBytes(head);
                    innerStream.Write(headBytes, 0, headBytes.Length);

                    var upstream = stream.CopyToAsync(innerStream).ContinueWith(_ => inner.Client.Shutdown(SocketShutdown.Send));
                    innerStream.CopyTo(stream);
                    upstream.Wait(TimeSpan.FromSeconds(5));
                }

                client.Close();
            }
            catch (Exception e)
            {
                EventLog.LogDebug("Web Service", "Tunnel listener", "Connection ended: " + e.Message);
                client.Close();
            }
        }

        /// <summary>
        /// Reads the request line and headers, up to and including the blank line.
        /// </summary>
        internal static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n") && stream.Read(one, 0, 1) == 1)
            {
                head.Append((char)one[0]);
            }

            return head.ToString();
        }

        public void Dispose()
        {
            var current = this.listener;
            this.listener = null;
            if (current != null)
            {
                current.Stop();
            }
        }
    }
}
