/*
 * Handles both ends of TCP tunnels. TunnelHeaderProcessor reads an incoming connection's id header
 * and returns a connector. When invoked, the connector checks that the site or machine is known,
 * runs an RSA challenge for each public key on record, answers the handshake, registers the new
 * sender tunnel with the web service and pings the peer. TunnelInfo is a persisted endpoint
 * description whose identity is hostname (case-insensitive) plus port. TunnelManager keeps a map
 * from TunnelInfo to outgoing TcpTunnelClient: Start builds it from the saved array,
 * Add/Replace/Remove edit it, a timer prunes it every minute, Save copies it back, and Stop tears
 * it down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using WelmeVio;
using WelmeVio.Core;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Web;
using ServiceStack.Common.Web;
using ServiceStack.Text;
using WelmeVio.Functional;
using WelmeVio.Functional.Async;
using ServiceStack.ServiceInterface.ServiceModel;

using WelmeVio.WebServices;
using WelmeVio.BA.WebServices.Api;
using System.Threading.Tasks;

namespace WelmeVio.BA.WebServices
{
    class TunnelHeaderProcessor : IProcessTunnelHeader
    {
        /// <summary>
        /// Both header names end in ": ", so Substring leaves just the id text. A line matching
        /// neither name falls through to a null connector.
        /// </summary>
        public Maybe<TunnelConnector> ProcessHeaderLine (string headerLine) 
        {
            if (headerLine.StartsWith (TunnelManager.BacaSiteIdHeaderName))
            {
                var siteId = SiteId.UnsafeFromString (headerLine.Substring (TunnelManager.BacaSiteIdHeaderName.Length));
                // Looking up and authenticating the site is deferred until the connector is
                // invoked with the client, stream, channel and protocol version.
                return new TunnelConnector((client, stream, channel, protocolVersion) => connectSiteTunnel(client, stream, channel, protocolVersion, siteId));
            } 
            else if (headerLine.StartsWith (TunnelManager.BacaMachineIdHeaderName))
            {
                var machineId = MachineId.UnsafeFromString (headerLine.Substring (TunnelManager.BacaMachineIdHeaderName.Length));
                // Unlike the site path, the client and stream are wrapped in a TcpClientManager
                // here, before the machine method runs.
                return new TunnelConnector((client, stream, channel, procotolVersion) => connectMachineTunnel(new TcpClientManager(client, stream, null), channel, procotolVersion, machineId));
            } else
            {
                return (TunnelConnector)null;
            }
        }

        /// <summary>
        /// Provisional machines are accepted as well as known ones; anything else throws before any
        /// bytes are written. Every key on record must pass the challenge. When no key is found,
        /// the loop body never runs and the handshake proceeds without a challenge.
        /// </summary>
        void connectMachineTunnel (TcpClientManager tcpClientManager, TcpChannel channel, int protocolVersion, MachineId machineId)
        {
            var service = WebService.Instance;
            if (!(service.HasMachine (machineId) || service.IsProvisionalMachine (machineId))) {
                throw new ApplicationException (string.Format ("Unknown machine {0}", machineId));
            }

            foreach (var rsa in service.LookupMachineOrProvisionalMachine (machineId).SelectMany (mi => mi.TunnelRsaPublicKey)) {
                if (!doTunnelAuthentication (rsa, channel)) {
                    // Returning here skips the handshake response and registration, so the peer is
                    // left without a tunnel.
                    return;
                }
            }

            TcpTunnelListener.WriteConnectHandshakeResponse (channel, protocolVersion, new string[] { });
            EventLog.LogDebug (this, "Tunnel Setup", string.Format ("Protocol version: {0}, Remote MachineId: {1}", protocolVersion, machineId));

            TcpTunnelSenderReceiver newTunnel = TcpTunnelSenderReceiver.CreateAsSender (tcpClientManager, new TunnelOptions (protocolVersion));

            // The handler is attached before registration, so the web service's entry is cleared
            // whenever this tunnel closes after this point.
            newTunnel.OnClose += () => service.UpdateMachineTunnel (machineId, null);
            service.UpdateMachineTunnel (machineId, newTunnel);

            try
            {
                // The outer catch swallows synchronous throws from PingMachine or LogMachines, so
                // a failed ping never undoes the registration above.
                service.PingMachine (machineId).IgnoreExceptions<Task> ();    // Response not processed here - handled by response feed handler
                service.LogMachines ();
            }
            catch { 
            }
        }

        /// <summary>
        /// Same sequence as the machine path, but HasSite and LookupSite are called with true,
        /// there is no LogMachines call, and the raw client and stream are wrapped only when the
        /// sender is created.
        /// </summary>
        void connectSiteTunnel (TcpClient client, Stream stream, TcpChannel channel, int protocolVersion, SiteId siteId)
        {
            var service = WebService.Instance;
            if (!service.HasSite (siteId, true)) {
                throw new ApplicationException (string.Format ("Unknown site {0}", siteId));
            }

            foreach (var rsa in service.LookupSite (siteId, true).SelectMany (si => si.TunnelRsaPublicKey)) {
                if (!doTunnelAuthentication (rsa, channel)) {
                    return;
                }
            }

            TcpTunnelListener.WriteConnectHandshakeResponse (channel, protocolVersion, new string[] { });
            EventLog.LogDebug (this, "Tunnel Setup", string.Format ("Protocol version: {0}, Remote SiteId: {1}", protocolVersion, siteId));

            TcpTunnelSenderReceiver newTunnel = TcpTunnelSenderReceiver.CreateAsSender (new TcpClientManager (client, stream, null), new TunnelOptions (protocolVersion));

            newTunnel.OnClose += () => service.UpdateSiteTunnel (siteId, null);
            service.UpdateSiteTunnel (siteId, newTunnel);

            try
            {
                service.PingSite (siteId).IgnoreExceptions<Task> ();    // Response not processed here - handled by response feed handler
            }
            catch { 
            }
        }

        /// <summary>
        /// The challenge is the SHA-256 of the current UTC time in round-trip ("o") format, sent
        /// base64-encoded after TunnelAuthRequest and ended by a blank line. The reply header block
        /// is scanned for the first TunnelAuthResponseHeader line. Its base64 payload must be a
        /// PKCS#1 signature over those same hash bytes. The method returns false on no reply, a
        /// missing header, or a failed check. A payload that is not valid base64 makes
        /// Convert.FromBase64String throw instead.
        /// </summary>
        bool doTunnelAuthentication (RSA rsa, TcpChannel channel)
        {
            byte[] hash = System.Security.Cryptography.SHA256.Create ().ComputeHash (System.Text.Encoding.UTF8.GetBytes (DateTimeEx.UtcNow.ToString ("o")));
            string hashString = Convert.ToBase64String (hash);
            channel.WriteUtf8String (string.Format ("{0}{1}\r\n\r\n", TcpTunnelListener.TunnelAuthRequest, hashString));

            string headerLines;
            if (!channel.ReadHttpHeaderLines (out headerLines)) {
                EventLog.LogError (this, ErrorLevel.Error, string.Empty, "doTunnelAuthentication", "No response");
                return false;
            }

            var sr = new System.IO.StringReader (headerLines);
            string responseLine;
            while ((responseLine = sr.ReadLine ()) != null) {
                if (responseLine.StartsWith (TcpTunnelListener.TunnelAuthResponseHeader)) {
                    byte[] signature = Convert.FromBase64String (responseLine.Substring (TcpTunnelListener.TunnelAuthResponseHeader.Length).Trim ());

                    RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter (rsa);
                    RSADeformatter.SetHashAlgorithm (TcpTunnelListener.RsaHashAlgorithm);
                    if (!RSADeformatter.VerifySignature (hash, signature)) {
                        // Only a failed signature gets an error written back to the peer; the
                        // other false returns just log.
                        channel.WriteUtf8String (TcpTunnelListener.TunnelAuthError);
                        EventLog.LogError (this, ErrorLevel.Error, string.Empty, "doTunnelAuthentication", "Signature not verified");
                        return false;
                    }

                    return true;
                }
            }

            EventLog.LogError (this, ErrorLevel.Error, string.Empty, "doTunnelAuthentication", "Missing X-TunnelAuthSignedHash header in response");
            return false;
        }
    }

    /// <summary>
    /// The fields marked Setting are what gets persisted. Equality, hashing and ordering use only
    /// hostname and port, so the flags and thumbprint ride along without affecting identity.
    /// </summary>
    [Serializable]
    [ClassSetting (ClassSectionType.Data)]
    class TunnelInfo : SettingsBase, ITunnelInfo, ITunnelId, IEquatable<TunnelInfo>, IComparable<TunnelInfo>, IComparable
    {
        [Setting]
        bool useHttps;
        [Setting]
        string hostname;
        [Setting]
        int port = 8464;
        [Setting]
        bool isMachineTunnel;
        [Setting]
        bool isProvisional;

        [EncryptedSetting]
        string thumbprintToAllow = string.Empty;

        /// <summary>
        /// Not persisted; RsaKey opens it lazily.
        /// </summary>
        [NonSetting]
        [NonSerialized]
        RSA rsaKey;

        public bool UseHttps { get { return useHttps; } }
        public string Hostname { get { return hostname; } }
        public int Port { get { return port; } }
        public bool IsMachineTunnel { get { return isMachineTunnel; } }
        public bool IsProvisional { get { return isProvisional; } }
        public string ThumbprintToAllow { get { return thumbprintToAllow; } }

        [ObsoleteSetting]
        int tunnelPort;

        TunnelInfo (bool useHttps, string hostname, int port, bool isMachineTunnel, bool isProvisional, string thumbprintToAllow)
        {
            this.useHttps = useHttps;
            this.hostname = hostname;
            this.port = port;
            this.isMachineTunnel = isMachineTunnel;
            this.isProvisional = isProvisional;
            this.thumbprintToAllow = thumbprintToAllow;
        }

        /// <summary>
        /// MachineOnly becomes isMachineTunnel and ProvisionalMachine becomes isProvisional; a null
        /// thumbprint is stored as an empty string.
        /// </summary>
        public TunnelInfo (Tunnel tunnel)
            : this(tunnel.UseHttps, tunnel.Hostname, tunnel.Port, tunnel.MachineOnly, tunnel.ProvisionalMachine, string.IsNullOrEmpty(tunnel.ThumbprintToAllow)? string.Empty : tunnel.ThumbprintToAllow)
        {
        }

        public override string ToString ()
        {
            return string.Format ("{0}://{1}:{2}", UseHttps ? "https" : "http", Hostname, Port);
        }

        /// <summary>
        /// Returns a copy and leaves this instance unchanged. The copy has the same hostname and
        /// port, so it compares equal and can replace the original as a map key. Its rsaKey is not
        /// copied and is reopened on first use.
        /// </summary>
        public TunnelInfo UpdateProvisionalStatus(bool isProvisional)
        {
            return new TunnelInfo (useHttps, hostname, port, isMachineTunnel, isProvisional, thumbprintToAllow);
        }

        /// <summary>
        /// The container name uses the upper-cased hostname, so "host" and "HOST" on the same port
        /// share one key, matching Equals. RSACryptoServiceProvider with a named container reuses
        /// the stored key pair, or creates and stores one if the container is empty.
        /// </summary>
        public RSA RsaKey
        {
            get {
                if (rsaKey == null)
                {
                    string containerName = string.Format ("BammTunnelKey:{0}:{1}", Hostname.ToUpperInvariant (), Port);
                    var cp = new CspParameters ();
                    cp.KeyContainerName = containerName;
                    cp.KeyNumber = (int)KeyNumber.Signature;
                    rsaKey = new RSACryptoServiceProvider (cp);
                }

                return rsaKey;
            }
        }

        public TunnelInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

        /// <summary>
        /// UseHttps, the flags and the thumbprint are ignored. Two infos differing only in scheme
        /// are equal and occupy the same map slot.
        /// </summary>
        public bool Equals(TunnelInfo other)
        {
            return other != null &&  Hostname.Equals (other.Hostname, StringComparison.OrdinalIgnoreCase) && Port == other.Port;
        }

        public override bool Equals(object obj)
        {
            return Equals (obj as TunnelInfo);
        }

        public static bool operator== (TunnelInfo a, TunnelInfo b)
        {
            // Casting to object avoids calling this operator recursively when testing for null.
            if ((object)a == null)
            {
                return (object)b == null;
            }

            return a.Equals (b);
        }

        public static bool operator!= (TunnelInfo a, TunnelInfo b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Upper-casing keeps the hash consistent with the case-insensitive Equals. For
            // example, "Host":80 and "HOST":80 hash the same.
            return Hostname.ToUpperInvariant().GetHashCode() ^ Port;
        }

        public int CompareTo(TunnelInfo other)
        {
            // Orders by hostname case-insensitively, then by port; for example, a:9000 sorts
            // before b:80.
            var i = StringComparer.OrdinalIgnoreCase.Compare(Hostname, other.Hostname);
            if (i != 0)
            {
                return  i;
            }

            return Port.CompareTo(other.Port);
        }

        int IComparable.CompareTo(object other)
        {
            return CompareTo(other as TunnelInfo);
        }
    }

    /// <summary>
    /// Persists the list of outgoing tunnels and manages the live clients for them.
    /// </summary>
    [Serializable]
    [ClassSetting (ClassSectionType.Data)]
    class TunnelManager : SettingsBase
    {
        public static readonly string BacaSiteIdHeaderName = "X-BacaSiteId: ";
        public static readonly string BacaMachineIdHeaderName = "X-BacaMachineId: ";

        /// <summary>
        /// Persisted snapshot; it changes only when Save runs and is read only by Start.
        /// </summary>
        [Setting]
        TunnelInfo[] tunnelInfos = new TunnelInfo[0];

        [NonSetting]
        [NonSerialized]
        WebService webService;

        /// <summary>
        /// Write-only so the web service can be supplied after deserialization, since the field is
        /// not serialized and the deserialization constructor leaves it null.
        /// </summary>
        public WebService WebService
        {
            set {
                webService = value;
            }
        }

        /// <summary>
        /// Live state, null before Start and after Cleanup; every lookup method dereferences it
        /// directly.
        /// </summary>
        [NonSetting]
        [NonSerialized]
        AMRef<Map<TunnelInfo, TcpTunnelClient>> tunnelMap;
        System.Threading.Timer removeDeadTunnelTimer;

        public TunnelManager (WebService webService)
        {
            this.webService = webService;
        }

        public TunnelManager (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The id header mirrors what TunnelHeaderProcessor parses on the other end: machine
        /// tunnels send this machine's id, others send the site id. Redirect messages naming this
        /// machine keep their requested port; any other machine is sent to the web service's port.
        /// Requires the webService field to be set.
        /// </summary>
        TcpTunnelClient getClient(TunnelInfo ti)
        {
            PortRedirectionHandler portRedirectionHandler = (message) => MachineId.UnsafeFromString(message.MachineId).IsThisMachine() ? message.Port : webService.Port;

            var idHeader = ti.IsMachineTunnel ? new TunnelIdHeader(BacaMachineIdHeaderName, webService.MachineId.ToString()) : new TunnelIdHeader(BacaSiteIdHeaderName, webService.SiteId.ToString());

            var options = new TcpTunnelClientOptions { PortRedirectionHandler = portRedirectionHandler, KeepConnected = true };

            return new TcpTunnelClient(ti, webService.InternalHttpPort, idHeader, options); 
        }

        public void Start()
        {
            tunnelMap = new AMRef<Map<TunnelInfo, TcpTunnelClient>>(tunnelInfos.Aggregate(new Map<TunnelInfo, TcpTunnelClient>(), (tm, ti) => tm.Add(ti, getClient(ti))));

            // The first prune runs one minute after Start, then once a minute.
            removeDeadTunnelTimer = new System.Threading.Timer(_ => RemoveDeadTunnels(), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        public void AddTunnel (TunnelInfo tunnelInfo)
        {
            // A new TcpTunnelClient is built on every call, before the map is consulted; keys
            // match on hostname and port only.
            tunnelMap.Modify(tm => tm.LookupAndReplace(tunnelInfo, getClient(tunnelInfo))).Dispose();
        }

        /// <summary>
        /// If the old key is present, its client is moved under the new key instead of being
        /// rebuilt. The reused client keeps the TunnelInfo it was constructed with. Otherwise a
        /// fresh client is created.
        /// </summary>
        public void ReplaceTunnel (TunnelInfo oldTunnelInfo, TunnelInfo newTunnelInfo)
        {
            tunnelMap.Modify (tm => {
                var t = tm.LookupAndRemove (oldTunnelInfo);
                // The loop runs at most once, over the removed client if there was one.
                foreach (var tc in t.Item1) {
                    // Re-use the TcpTunnelClient instance
                    return t.Item2.Add (newTunnelInfo, tc);
                }

                return t.Item2.Add (newTunnelInfo, getClient(newTunnelInfo));
            });
        }

        public void RemoveTunnel (TunnelInfo tunnelInfo)
        {
            tunnelMap.Modify(tm => tm.LookupAndRemove(tunnelInfo)).Dispose();
        }

        public Maybe<TunnelInfo> LookupTunnelInfo (TunnelInfo tunnelInfo)
        {
            // Returns the stored key, not the argument, so a probe carrying only hostname and port
            // gets back the stored scheme, flags and thumbprint.
            return tunnelMap.Value.Where (p => p.Key == tunnelInfo).Select(p => p.Key).FirstOrNothing();
        }

        public IEnumerable<TunnelInfo> ListTunnels()
        {
            // Unlike ListAllTunnels, this omits clients whose IsAlive is false, even before the
            // timer removes them.
            return tunnelMap.Value.Where (p => p.Value.IsAlive).Select(p => p.Key);
        }

        public IEnumerable<TunnelInfo> ListAllTunnels()
        {
            return tunnelMap.Value.Select(p => p.Key);
        }

        /// <summary>
        /// Does nothing before Start or after Cleanup, leaving the previous snapshot in place.
        /// </summary>
        public void Save()
        {
            if (tunnelMap != null)
            {
                tunnelInfos = tunnelMap.Value.Keys.ToArray ();
            }
        }

        public void Stop ()
        {
            Cleanup ();
        }

        protected override void Cleanup ()
        {
            // The timer is disposed first so no new prune tick starts while the clients are being
            // disposed.
            if (removeDeadTunnelTimer != null) {
                removeDeadTunnelTimer.Dispose ();
                removeDeadTunnelTimer = null;
            }

            if (tunnelMap != null) {
                foreach (var v in tunnelMap.Value.Values) {
                    v.Dispose ();
                }

                // With tunnelMap null, Save and RemoveDeadTunnels become no-ops.
                tunnelMap = null;   // This lets us know that Cleanup has been called
            }

            base.Cleanup ();
        }

        /// <summary>
        /// Only site tunnels that died with DiedBecauseOfSiteNotFoundException get a PUT to
        /// /tunnels/{host}/{port} on the internal client, and its outcome is ignored. Afterwards
        /// every dead entry, machine or site, is dropped from the map. This uses
        /// WebService.Instance rather than the injected field.
        /// </summary>
        void RemoveDeadTunnels ()
        {
            if (tunnelMap != null) {
                // If the tunnel died because the site was not found on the server, register the tunnel again
                foreach (var p in tunnelMap.Value.Where(p => !p.Value.IsAlive && p.Value.DiedBecauseOfSiteNotFoundException)) {
                    var tunnelInfo = p.Key;
                    if (!tunnelInfo.IsMachineTunnel) {
                        var ws = WebService.Instance;
                        Tunnel tunnel = new Tunnel
                        {
                            Hostname = tunnelInfo.Hostname,
                            Port = tunnelInfo.Port,
                            UseHttps = tunnelInfo.UseHttps,
                            Username = string.Empty,
                            Password = string.Empty,
                            SiteName = (ws.SiteName ?? string.Empty).IsNullOrEmpty ()? Dns.GetHostName() : ws.SiteName,
                            Comment = string.Empty,
                            MachineOnly = tunnelInfo.IsMachineTunnel,
                            ThumbprintToAllow = tunnelInfo.ThumbprintToAllow
                        };

                        var client = ws.GetInternalClient();

                        string method = string.Format("/tunnels/{0}/{1}", tunnel.Hostname, tunnel.Port);
                        client.Put<TunnelResponse>(method, tunnel).IgnoreExceptions();
                    }
                }

                // Remove dead tunnels
                tunnelMap.Modify(tm => new Map<TunnelInfo, TcpTunnelClient>(tm.Where(p => p.Value.IsAlive)));
            }
        }

        /// <summary>
        /// Locates the tunnel for the specified endpoint
        /// </summary>
        /// <returns>The tunnel</returns>
        /// <param name="endPoint">The end point</param>
        public Maybe<TunnelInfo> LookupEndPoint (System.Net.IPEndPoint endPoint)
        {
            // Returns Nothing when no client reports the endpoint.
            return tunnelMap.Value.Where (pair => pair.Value.HasEndPoint(endPoint)).Select(pair => pair.Key).FirstOrNothing();
        }
    }
}
