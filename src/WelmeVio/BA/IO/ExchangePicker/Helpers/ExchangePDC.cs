/*
 * Pairs a domain controller name with the result of testing a logon against it. LoginResult is a
 * mutable field that EPHelper2.GetPDCandAuthFromDomain sets after construction. GetServers walks
 * organisations, then administrative groups, then servers on this controller and wraps each server
 * with the given logon.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangePDC
    {
        public AuthResult LoginResult;
        public readonly string Name;

        public ExchangePDC(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Name stays null with this constructor.
        /// </summary>
        public ExchangePDC(AuthResult result)
        {
            LoginResult = result;
        }

        /// <summary>
        /// Domains whose PDC lookup throws are skipped silently, so the result can be shorter than
        /// the domain list.
        /// </summary>
        public static ArrayList GetPDCsForAllDomains()
        {
            ArrayList pdcs = new ArrayList();
            string[] domains = Winnt.EnumerateDomains();
            for (int i = 0; i < domains.Length; i++)
            {
                try
                {
                    string pdc = Winnt.GetPDC(domains[i]);
                    pdcs.Add(new ExchangePDC(pdc));
                }
                catch
                {
                }
            }
            return pdcs;
        }

        public ExchangeServer[] GetServers(LogonUPD logon)
        {
            ArrayList servers = new ArrayList();

            // A failure at any level ends the whole walk silently; servers gathered before it are
            // still returned, so an empty array can mean either no servers or an error.
            try
            {
                foreach (string organisation in ExchangeQuery.EnumerateExchangeOrganisationsWithAuth(Name, logon.LDAPUsername, logon.Password))
                {
                    bool exchange2000OrLower;
                    // The exchange2000OrLower output is not used.
                    foreach (string administrativeGroup in ExchangeQuery.EnumerateExchangeAdministrativeGroupsWithAuth(Name, organisation, logon.LDAPUsername, logon.Password, out exchange2000OrLower))
                    {
                        foreach (ServerInfo server in ExchangeQuery.EnumerateExchangeServersWithAuth(Name, organisation, administrativeGroup, logon.LDAPUsername, logon.Password))
                        {
                            servers.Add(new ExchangeServer(server,logon));
                        }
                    }
                }
            }
            catch
            {
            }

            return (ExchangeServer[])servers.ToArray(typeof(ExchangeServer));
        }

    }
}
