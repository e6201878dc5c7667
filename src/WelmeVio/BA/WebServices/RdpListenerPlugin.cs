/*
 * Recognizes incoming TCP connections that carry an RDP load-balance cookie and forwards them
 * through a tunnel to the named machine's RDP port. Handle peeks at the start of the stream and
 * takes the id from the cookie. In standalone mode it checks that id as an RDP permission, maps it
 * to its target machine, and rewrites the buffered cookie to name that machine.
 * StartPortRedirection then finds a tunnel for the machine's local or remote site, retries briefly
 * if none is available, and closes the channel if all attempts fail.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Sockets;
using System.Text;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices
{
    class RdpListenerPlugin : ITcpListenerPlugin
    {
        private const int DefaultRdpPort = 3389;


        /// <summary>
        /// Returns true once the client has been passed to StartPortRedirection, even if that
        /// method ends up closing the channel. False means no cookie was found. Permission failures
        /// in standalone mode throw out of this method.
        /// </summary>
        public bool Handle(TcpClient client, PeekableNetworkStream peekableStream)
        {
            var rdpConnectionDetails = CheckForRdpConnectionRequest(peekableStream);
            // MachineId is a Maybe, so this loop body runs at most once.
            foreach (var machineId in rdpConnectionDetails.MachineId)
            {
                ModifyRdpTargetId(peekableStream, machineId.ToString(), rdpConnectionDetails.PermissionId);

                StartPortRedirection(DefaultRdpPort, machineId, new TcpChannel(client, peekableStream));
                return true;
            }

            return false;
        }

        private void ModifyRdpTargetId(PeekableStream stream, string targetId, Id<BA.WebServices.Security.RdpPermission> rdpPermissionId)
        {
            if (!WebService.Instance.IsStandalone)
                return;

            // Rewrites the peeked cookie so the forwarded stream names the target machine instead
            // of the permission. Outside standalone mode the cookie already carries the machine id
            // and is left unchanged.
            string cookiePrefix = "Cookie: bammid=";
            stream.ModifyContent($"{cookiePrefix}{rdpPermissionId}", $"{cookiePrefix}{targetId}");
        }

        class RdpConnectionRequestDetails
        {
            public Maybe<MachineId> MachineId;
            public Id<BA.WebServices.Security.RdpPermission> PermissionId;
        }

        private RdpConnectionRequestDetails CheckForRdpConnectionRequest(PeekableStream stream)
        {
            // read the bytes that are in the buffer
            byte[] buffer = new byte[stream.MaxPeekBytes];
            // Peek leaves the bytes in the stream, so the whole request, cookie included, is still
            // there to be forwarded later.
            int read = stream.Peek(buffer, 0, stream.MaxPeekBytes);

            var sr = new StreamReader(new MemoryStream(buffer, 0, read, false), Encoding.ASCII);
            const string LoadBalanceCookie = "Cookie: bammid=";

            // scan the buffer for any load balance cookies
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    return new RdpConnectionRequestDetails { MachineId = Maybe<MachineId>.Nothing };

                int loadBalanceIndex = line.IndexOf(LoadBalanceCookie);
                // Lines where the cookie text is not found after the first character are skipped;
                // the id is everything from the end of the cookie prefix to the end of the line.
                if (loadBalanceIndex <= 0)
                    continue;

                // get the id
                Id<BA.WebServices.Security.RdpPermission> permissionId = Id<WebServices.Security.RdpPermission>.Parse(line.Substring(loadBalanceIndex + LoadBalanceCookie.Length));

                if (WebService.Instance.IsStandalone)
                {
                    WebServices.Security.RdpPermission permission;
                    bool isExpired;

                    // A valid permission yields its RdpTargetMachine, while an expired or refused
                    // one throws, and that exception escapes Handle.
                    if (WebServices.Security.RdpPermissionManager.Instance.CheckPermission(permissionId, out permission, out isExpired))
                    {
                        return new RdpConnectionRequestDetails { MachineId = MachineId.UnsafeFromString(permission.RdpTargetMachine), PermissionId = permissionId };
                    }
                    else if(isExpired)
                    {
                        throw new Exception("RDP permission expired");
                    }

                    throw new Exception("RDP not permitted");
                }
                else
                {
                    // Outside standalone mode the cookie value itself is taken as the machine id.
                    MachineId machineId = MachineId.UnsafeFromString(permissionId.ToString());
                    return new RdpConnectionRequestDetails { MachineId = machineId, PermissionId = permissionId };
                }
            }
        }

        private void StartPortRedirection(int port, MachineId machineId, TcpChannel channel)
        {
            WebService webService = WebService.Instance;

            // The body runs at most ten times, because the decrement takes retries from 9 down to
            // 0. The pass that leaves it at 0 closes the channel instead of sleeping, so there are
            // at most nine one-second waits.
            int retries = 10;
            while (retries-- > 0)
            {
                // we first look in our own site first
                // if the machineId isn't in our own site, we check the other sites
                Maybe<TcpTunnelSenderReceiver> sender;

                SiteId siteId = default(SiteId);
                var localMachine = webService.LookupMachine(machineId);
                // A machine in this site is reached through its own tunnel; otherwise the WAN
                // lookup supplies the remote site whose tunnel is used.
                if (!localMachine.IsEmpty)
                {
                    sender = localMachine.SelectMany(mi => mi.Tunnel.Get);
                    siteId = webService.SiteId;
                }
                else
                {
                    var remoteMachine = webService.LookupMachineForWAN(machineId);
                    var remoteSite = remoteMachine.Select(p => p.Item2);

                    // An unknown machine is not retried; the channel is closed at once.
                    if (remoteSite.IsEmpty)
                    {
                        channel.Close();
                        EventLog.LogError(this, ErrorLevel.Low, string.Empty, "StartPortRedirection", string.Format("Unknown machine ID: {0}", machineId));
                        return;
                    }

                    sender = remoteSite.SelectMany(si => si.Tunnel.Get);
                    siteId = remoteSite.Select(si => si.SiteId).FromMaybe(siteId);
                }

                // Again a Maybe: if a tunnel is present it takes the channel and the method
                // returns.
                foreach (var tunnel in sender)
                {
                    int connectionId = tunnel.StartPortRedirection(port, machineId, channel);

                    EventLog.LogDebug(this, "StartPortRedirection",
                        string.Format("Started remote port redirection to port {0} of machine {1} on site {2}, connection id: {3}",
                                      port, machineId, siteId, connectionId));
                    return;
                }

                // no tunnels yet...
                if (retries <= 0)
                {
                    channel.Close();
                    EventLog.LogError(this, ErrorLevel.Low, string.Empty, "StartPortRedirection", string.Format("No tunnel connection for site {0}", siteId));
                    return;
                }
                else
                {
                    // there might not be a tunnel available yet...
                    EventLog.LogDebug(this, "StartPortRedirection",
                                      string.Format("No tunnel connection for site {0}, {1} attempts remaining", siteId, retries));

                    Functional.Async.Async.TaskSleep(TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
