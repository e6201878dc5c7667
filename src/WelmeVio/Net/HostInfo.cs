/*
 * Static helpers use DNS to find the local machine's identity and to expand a host name or address
 * into related names and addresses. IPAddress, IPAddresses and DomainName fall back to loopback or
 * empty values on any failure. Hostname joins the DNS host name with the domain name and caches
 * the result in a static field. GetAddresses resolves its input and yields the canonical name, a
 * short name or the input itself, then the resolved addresses. It adds the addresses of localhost
 * when the input resolves to the same name as localhost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;

namespace WelmeVio.Net
{
    public class HostInfo
    {

        #region # Fields

        /// <summary>
        /// Cache for Hostname. It is filled on the first read, with an address string if the lookup
        /// failed, and nothing in this class clears it.
        /// </summary>
        private static string hostname;

        #endregion

        #region # Properties

        public static string IPAddress
        {
            get
            {
                try
                {
                    // Takes the first address the lookup returns. Any failure, including an empty
                    // result array, falls back to the loopback address.
                    return Dns.GetHostAddresses("")[0].ToString();
                }
                catch
                {
                    return "127.0.0.1";
                }
            }
        }

        public static string[] IPAddresses
        {
            get
            {
                try
                {
                    return Dns.GetHostAddresses("").Select(x => x.ToString()).ToArray();
                }
                catch
                {
                    return new string[] { "127.0.0.1" };
                }
            }
        }

        public static string DomainName
        {
            get
            {
                try
                {
                    return IPGlobalProperties.GetIPGlobalProperties().DomainName;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static string Hostname
        {
            get
            {
                if (string.IsNullOrEmpty(hostname))
                {
                    try
                    {
                        hostname = Dns.GetHostName();
                        string domain = DomainName;
                        // Appends the domain unless the host name already contains it. For
                        // example, "pc1" with domain "corp.local" becomes "pc1.corp.local", while
                        // "pc1.corp.local" stays as it is.
                        if (!string.IsNullOrEmpty(domain) && !hostname.Contains(domain))
                        {
                            hostname = hostname + "." + domain;
                        }
                    }
                    catch
                    {
                        // If DNS fails, the cached name becomes an address string.
                        hostname = IPAddress;
                    }
                }
                return hostname;
            }
        }

        #endregion

        #region # Methods

        /// <summary>
        /// Yields the first dot-separated label only when it differs from the whole input. For
        /// example, "srv.corp.local" yields "srv", while "srv" yields nothing.
        /// </summary>
        private static IEnumerable<string> GetHostNameFromFqdn(string fqdn)
        {
            var hostname = fqdn.Split('.').FirstOrDefault();
            if (!string.IsNullOrEmpty(hostname) && !hostname.Equals(fqdn, StringComparison.OrdinalIgnoreCase))
            {
                yield return hostname;
            }
        }

        public static bool IsLocalHost(string hostOrIp)
        {
            // Only these three literal spellings count as the local host.
            return hostOrIp.Equals("localhost", StringComparison.OrdinalIgnoreCase) || hostOrIp.Equals("127.0.0.1") || hostOrIp.Equals("::1");
        }

        public static IEnumerable<string> GetAddresses(string hostOrIp)
        {
            var hostEntry = new IPHostEntry();
            var localHostname = hostOrIp ?? string.Empty;
            var localhostIpAddresses = new List<System.Net.IPAddress>();
            try
            {
                // Resolves localhost up front so that a localhost alias can be replaced by the
                // machine's real name, and so its addresses can be added at the end. Failures are
                // ignored, which leaves the input as localHostname and the address list empty.
                hostEntry = Dns.GetHostEntry("localhost");
                localHostname = hostEntry.HostName;
                localhostIpAddresses = Dns.GetHostEntry("localhost").AddressList.ToList();
            }
            catch (Exception) { }

            if (IsLocalHost(hostOrIp) && !string.IsNullOrEmpty(localHostname))
            {
                hostOrIp = localHostname;
            }

            var isBadHost = false;
            try
            {
                // If resolution fails for any reason, the input itself is the only value yielded.
                hostEntry = Dns.GetHostEntry(hostOrIp);
            }
            catch (System.Net.Sockets.SocketException) { isBadHost = true; }
            catch (ArgumentException) { isBadHost = true; }
            catch (Exception) { isBadHost = true; }

            if (isBadHost)
            {
                yield return hostOrIp;
                yield break;
            }
            {
                // The canonical name comes first. For an IP input, its short label follows; for a
                // name that differs from the canonical one, the input follows; otherwise the short
                // label follows. For example, "srv" resolving to "srv.corp.local" yields
                // "srv.corp.local", then "srv", then the addresses.
                yield return hostEntry.HostName;
                if (System.Net.IPAddress.TryParse(hostOrIp, out System.Net.IPAddress ipAddress))
                {
                    foreach (var name in GetHostNameFromFqdn(hostEntry.HostName))
                    {
                        yield return name;
                    }
                }
                else if (!hostOrIp.Equals(hostEntry.HostName, StringComparison.OrdinalIgnoreCase))
                {
                    yield return hostOrIp;
                }
                else
                {
                    foreach (var name in GetHostNameFromFqdn(hostEntry.HostName))
                    {
                        yield return name;
                    }
                }

                foreach (var address in hostEntry.AddressList)
                {
                    yield return address.ToString();
                }

                // When the target resolves to the same name as localhost, the localhost addresses
                // are appended as well, so an address can be yielded twice.
                if (localHostname.Equals(hostEntry.HostName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var address in localhostIpAddresses)
                    {
                        yield return address.ToString();
                    }
                }
            }
        }

        #endregion
    }    
    
}
