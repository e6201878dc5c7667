namespace WelmeVio.WebServices
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading;

    using WelmeVio.Functional;
    using WelmeVio.Logging;

    #endregion

    /// <summary>
    /// The header line that names who opens a tunnel: the header name (with its ": ") and the id.
    /// </summary>
    public class TunnelIdHeader
    {
        public TunnelIdHeader(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public override string ToString()
        {
            return this.Name + this.Value;
        }
    }

    public class TcpTunnelClientOptions
    {
        /// <summary>
        /// Picks the local port for a connection the other side asks to redirect; none keeps the asked port.
        /// </summary>
        public PortRedirectionHandler PortRedirectionHandler { get; set; }

        /// <summary>
        /// Opens the tunnel again whenever it closes or cannot be opened.
        /// </summary>
        public bool KeepConnected { get; set; }
    }

    /// <summary>
    /// The opening side of a tunnel: connects to another web service's public port (its
    /// TcpTunnelListener), names itself with the id header, answers the listener's challenge by
    /// signing the hash with the tunnel's RSA key, and then serves each request the other side sends
    /// through the tunnel from the local web service on the internal port. A tunnel the other side
    /// does not know (404) is given up for good.
    /// </summary>
    public class TcpTunnelClient : IDisposable
    {
        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(10);

        private readonly ITunnelInfo tunnelInfo;
        private readonly int internalPort;
        private readonly TunnelIdHeader idHeader;
        private readonly TcpTunnelClientOptions options;
        private readonly ManualResetEvent disposed = new ManualResetEvent(false);
        private volatile TcpTunnelSenderReceiver tunnel;
        private volatile bool ended;

        public TcpTunnelClient(ITunnelInfo tunnelInfo, int internalPort, TunnelIdHeader idHeader, TcpTunnelClientOptions options)
        {
            this.tunnelInfo = tunnelInfo;
            this.internalPort = internalPort;
            this.idHeader = idHeader;
            this.options = options;
            new Thread(this.Run) { IsBackground = true, Name = "Tunnel to " + tunnelInfo.Hostname }.Start();
        }

        /// <summary>
        /// True while the tunnel is open or being opened again.
        /// </summary>
        public bool IsAlive
        {
            get { return !this.ended; }
        }

        public bool DiedBecauseOfSiteNotFoundException { get; private set; }

        /// <summary>
        /// Whether the endpoint is one of the tunnel's connections to the local web service.
        /// </summary>
        public bool HasEndPoint(IPEndPoint endPoint)
        {
            var current = this.tunnel;
            return current != null && current.HasReceiverEndPoint(endPoint);
        }

        private void Run()
        {
            do
            {
                try
                {
                    this.Open();
                    this.tunnel.Wait();
                }
                catch (FileNotFoundException e)
                {
                    EventLog.LogDebug(this, "Tunnel", e.Message);
                    this.DiedBecauseOfSiteNotFoundException = true;
                    break;
                }
                catch (Exception e)
                {
                    EventLog.LogDebug(this, "Tunnel", string.Format("Tunnel to {0}:{1} ended: {2}", this.tunnelInfo.Hostname, this.tunnelInfo.Port, e.Message));
                }

                this.tunnel = null;
            }
            while (this.options.KeepConnected && !this.disposed.WaitOne(RetryInterval));

            this.ended = true;
        }

        private void Open()
        {
            var manager = new TcpClientManager(this.tunnelInfo);
            var stream = manager.NetworkStream;
            var channel = new TcpChannel(manager.Client, stream);
            channel.WriteUtf8String(string.Format("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n{2}\r\n\r\n", this.tunnelInfo.Hostname, this.tunnelInfo.Port, this.idHeader));

            while (true)
            {
                var head = TcpTunnelListener.ReadHead(stream);
                var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0)
                {
                    throw new IOException("The other side closed the tunnel before it was set up");
                }

                if (lines[0].StartsWith(TcpTunnelListener.TunnelAuthRequest))
                {
                    var hash = Convert.FromBase64String(lines[0].Substring(TcpTunnelListener.TunnelAuthRequest.Length).Trim());
                    var formatter = new RSAPKCS1SignatureFormatter(this.tunnelInfo.RsaKey);
                    formatter.SetHashAlgorithm(TcpTunnelListener.RsaHashAlgorithm);
                    channel.WriteUtf8String(TcpTunnelListener.TunnelAuthResponseHeader + Convert.ToBase64String(formatter.CreateSignature(hash)) + "\r\n\r\n");
                    continue;
                }

                if (lines[0].StartsWith("HTTP/1.1 404"))
                {
                    throw new FileNotFoundException(string.Format("{0}:{1} does not know {2}", this.tunnelInfo.Hostname, this.tunnelInfo.Port, this.idHeader));
                }

                if (!lines[0].StartsWith("HTTP/1.1 200"))
                {
                    throw new IOException("Tunnel refused: " + lines[0]);
                }

                var version = lines.Where(l => l.StartsWith(TcpTunnelListener.TunnelProtocolVersionHeader))
                    .Select(l => int.Parse(l.Substring(TcpTunnelListener.TunnelProtocolVersionHeader.Length)))
                    .DefaultIfEmpty(TcpTunnelImpl.LatestProtocolVersion).First();
                var redirection = this.options.PortRedirectionHandler == null ? Maybe<PortRedirectionHandler>.Nothing : Maybe.Create(this.options.PortRedirectionHandler);
                this.tunnel = TcpTunnelSenderReceiver.CreateAsReceiver(manager, new TunnelOptions(version), this.internalPort, redirection);
                return;
            }
        }

        public void Dispose()
        {
            this.disposed.Set();
            var current = this.tunnel;
            if (current != null)
            {
                current.Dispose();
            }
        }
    }
}
