/*
 * Static helpers that turn Winnt domain lookups and ExchangeQuery directory searches into picker
 * objects: ExchangeDomain, ExchangeWorkgroup, ExchangePDC, ExchangeServer and
 * ExchangeStorageGroup. GetAllDomainsAndWorkGroups classes each enumerated name as a domain or a
 * workgroup, depending on whether its PDC can be found. GetPDCandAuthFromDomain resolves a
 * domain's PDC and then grades the logon with TestLogonForPDC. That test walks organisations,
 * administrative groups, servers and storage groups until it reaches one storage group. The
 * message templates are localized settings, which the static constructor loads before any static
 * member runs.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.VBUtils.SupportedApplications.Exchange;

#region Helpers

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    [IgnoreLocalizedSettings]
    public class EPHelper2 : ILoggable
    {
        /// <summary>
        /// Template with the domain name as {0}; LocalizedSettings.Load in the static constructor
        /// may replace this text before it is first formatted.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        static string CouldntFindPDCText = "Couldn't find PDC for domain: {0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        static string CouldntAuthToPDCText = "Couldn't authenticate to PDC for domain: {0}";

        /// <summary>
        /// A static constructor runs before the first use of any static member, so both templates
        /// are loaded before any log message is built from them.
        /// </summary>
        static EPHelper2()
        {
            //let's load all the LocalizedSettings in this class
            LocalizedSettings.Load(typeof(EPHelper2));
        }

        public static string GetCurrentDomain()
        {
            // Returns the domain of the user the process runs as; on a machine outside a domain
            // this is normally the machine name.
            return Environment.UserDomainName;
        }

        /// <summary>
        /// will use current user to try and find domains
        /// </summary>
        /// <returns>returns and ArrayList of ExchangeDomain</returns>
        public static ArrayList GetAllDomainsAndWorkGroups()
        {
            var domains = new ArrayList();

            var Domains = Winnt.EnumerateDomains(true);
            //first add the winnt info.
            foreach (string domain in Domains)
            {
                string pdc;
                try
                {
                    // Only the call's success matters here: a name whose PDC lookup throws is
                    // listed as an ExchangeWorkgroup, and the returned pdc value is never used.
                    pdc = Winnt.GetPDC(domain);
                }
                catch (Exception exception)
                {
                    EventLog.UnsavedLog(exception.ToString());
                    domains.Add(new ExchangeWorkgroup(domain));
                    continue;
                }

                // Reached only when GetPDC returned without throwing.
                domains.Add(new ExchangeDomain(domain));
            }

            return domains;
        }

        /// <summary>
        /// Unlike ExchangePDC.GetPDCsForAllDomains, this does not catch GetPDC failures, so one
        /// unreachable domain stops the whole list.
        /// </summary>
        private static ArrayList GetPDCsForAllDomains()
        {
            var pdcs = new ArrayList();
            string[] domains = Winnt.EnumerateDomains();
            for (int i = 0; i < domains.Length; i++)
            {
                string pdc = Winnt.GetPDC(domains[i]);
                pdcs.Add(new ExchangePDC(pdc));
            }
            return pdcs;
        }

        public static ExchangePDC GetPDCandAuthFromDomain(ExchangeDomain domain, LogonUPD logon)
        {
            //so we can pass in a variety of logon details
            string pdc = Winnt.GetPDC(domain.Name);
            var PDC = new ExchangePDC(pdc);

            // Storing the result on the returned object lets ExchangeDomain.GetPDC reuse it once
            // it is Successful; a GetPDC exception above propagates to the caller instead.
            PDC.LoginResult = TestLogonForPDC(PDC, logon);

            // Refused or partial logons are logged only at debug level; Error gets an error entry
            // with the could-not-find-PDC text.
            if (PDC.LoginResult == AuthResult.AuthFailure || PDC.LoginResult == AuthResult.AuthPartial)
            {
                EventLog.LogDebug(thisLogCategory.Category, string.Format(CouldntAuthToPDCText, domain.Name));
            }

            if (PDC.LoginResult == AuthResult.Error)
            {
                EventLog.LogError(ErrorLevel.Error, thisLogCategory.Category, thisLogCategory.CouldntFindPDCForDomain, string.Format(CouldntFindPDCText, domain.Name));
            }
            return PDC;
        }

        public static ArrayList GetExchangeServersFromPDC(ExchangePDC PDC, LogonUPD logon)
        {
            var servers = new ArrayList();

            // Every ServerInfo is wrapped with the same logon, so later storage-group and mailbox
            // queries on these servers reuse these credentials.
            foreach (ServerInfo si in ExchangeQuery.EnumerateExchangeServersWithAuth(PDC.Name, logon.LDAPUsername, logon.Password))
            {
                servers.Add(new ExchangeServer(si, logon));
            }

            return servers;
        }

        public static ArrayList GetStorageGroupsForExchangeServer(ExchangeServer server)
        {
            ArrayList result = new ArrayList();
            try
            {
                // Storage groups are queried on the server's own directory server and path, not on
                // the PDC.
                foreach (StorageGroupInfo sgi in ExchangeQuery.EnumerateExchangeStorageGroupsWithAuth(server.ServerInfo.DirectoryServer, server.ServerInfo.ADsPath, server.Logon.LDAPUsername, server.Logon.Password))
                {
                    result.Add(new ExchangeStorageGroup(sgi, server.Logon));
                }
            }
            catch (Exception e)
            {
                EventLog.UnsavedLog(e.ToString());
                // Any failure gives null rather than an empty list, so callers can tell a failed
                // query apart from a server with no storage groups.
                return null;
            }

            return result;
        }

        public static AuthResult TestLogonForPDC(ExchangePDC pdc, LogonUPD logon)
        {

            bool logonSuccessOnOrg = false;
            try
            {
                // Credentials count as fully working only once a storage group can be read; the
                // first storage group found returns Successful at once and ends the walk.
                foreach (string organisation in ExchangeQuery.EnumerateExchangeOrganisationsWithAuth(pdc.Name, logon.LDAPUsername, logon.Password))
                {
                    // Set as soon as one organisation can be listed, so reading organisations but
                    // never reaching a storage group gives AuthPartial below.
                    logonSuccessOnOrg = true;
                    foreach (string administrativeGroup in ExchangeQuery.EnumerateExchangeAdministrativeGroupsWithAuth(pdc.Name, organisation, logon.LDAPUsername, logon.Password))
                    {
                        foreach (ServerInfo server in ExchangeQuery.EnumerateExchangeServersWithAuth(pdc.Name, organisation, administrativeGroup, logon.LDAPUsername, logon.Password))
                        {
                            StorageGroupInfo[] sgis = ExchangeQuery.EnumerateExchangeStorageGroupsWithAuth(pdc.Name, server.ADsPath, logon.LDAPUsername, logon.Password);
                            foreach (StorageGroupInfo sgi in sgis)
                            {
                                return AuthResult.Successful;
                            }
                        }
                    }
                }
            }
            catch (DirectoryServicesCOMException dsce)
            {
                EventLog.UnsavedLog(dsce.ToString());
                // An error code whose hex form ends in 8007052E counts as a refused logon; any
                // other directory error is Error.
                if (dsce.ErrorCode.ToString("X").EndsWith("8007052E"))
                {
                    return AuthResult.AuthFailure;
                }
                return AuthResult.Error;
            }
            catch (COMException com)
            {
                EventLog.UnsavedLog(com.ToString());
                // Same rule as above, plus one more numeric code that also counts as a refused
                // logon.
                if (com.ErrorCode.ToString("X").EndsWith("8007052E") || com.ErrorCode == -2147016672)
                {
                    return AuthResult.AuthFailure;
                }
                return AuthResult.Error;
            }
            
            // Reached without an exception: AuthPartial if at least one organisation was listed,
            // AuthFailure if none were.
            if (logonSuccessOnOrg)
            {
                return AuthResult.AuthPartial;
            }
            
            return AuthResult.AuthFailure;
        }

        /// <summary>
        /// Explicit interface member that forwards to the IOLC-typed LogCategory.
        /// </summary>
        ILogCategory ILoggable.LogCategory
        {
            get { return LogCategory; }
        }

        public IOLC LogCategory
        {
            get { return thisLogCategory; }
        }

        /// <summary>
        /// Static so the static methods can log; a new IOLC is built on each access.
        /// </summary>
        private static IOLC thisLogCategory
        {
            get { return new IOLC(); }
        }
    }
}

#endregion
