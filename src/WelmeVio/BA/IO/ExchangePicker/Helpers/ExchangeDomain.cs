using System;
using System.Collections;
using WelmeVio.BA.Core.IO.ExchangePicker;
using WelmeVio.UserId;

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    /// <summary>
    /// Lazily resolves and caches its PDC per logon, and holds the last server list fetched.
    /// </summary>
    [Serializable]
    public class ExchangeDomain
    {
        private ArrayList servers;
        private string name;
        private ExchangePDC PDC;

        public ExchangeDomain(string domainName)
        {
            name = domainName;
        }

        public string Name
        {
            get { return name; }
        }
        
        /// <summary>
        /// passes back an ArrayList of ExchangeServer
        /// </summary>
        /// <param name="logon"></param>
        /// <returns></returns>
        public ArrayList GetExchangeServers(LogonUPD logon)
        {
            ExchangePDC pdc = GetPDC(logon);

            // Anything short of full success, including AuthPartial, yields null rather than an
            // empty list.
            if (pdc.LoginResult == AuthResult.Successful)
            {
                servers = EPHelper2.GetExchangeServersFromPDC(pdc, logon);
                return servers;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The logon the tree signs in to this domain with: the backup identity until
        /// ConfirmAuth asks for another.
        /// </summary>
        private LogonUPD logon = new LogonUPD(true);

        /// <summary>
        /// Like ExchangeServer.ConfirmAuth: while the domain controller refuses the logon, asks
        /// for another; false when the user cancels or the domain cannot be reached.
        /// </summary>
        public bool ConfirmAuth()
        {
            AuthResult result = GetPDC(logon).LoginResult;
            if (result == AuthResult.Successful)
            {
                return true;
            }
            if (result == AuthResult.Error)
            {
                return false;
            }

            using (var f = new ExchangeAuthForm(name, logon))
            {
                f.ShowDialog();
                if (f.DialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                logon = f.Logon;
            }
            return ConfirmAuth();
        }

        public ArrayList GetExchangeServers()
        {
            return GetExchangeServers(logon);
        }

        public bool IsDomain()
        {
            return IsDomain(logon);
        }

        public static ArrayList GetAllDomainsAndWorkGroups()
        {
            return EPHelper2.GetAllDomainsAndWorkGroups();
        }

        /// <summary>
        /// if this throws an error, its probably because its not a windows domain - ie for instance an NIS domain.
        /// </summary>
        /// <param name="logon"></param>
        /// <returns></returns>
        public bool IsDomain(LogonUPD logon)
        {
            // Only Error counts as not a domain. Auth failures still report true, because the
            // controller was found.
            ExchangePDC pdc = GetPDC(logon);
            if (pdc.LoginResult == AuthResult.Error)
            {
                return false;
            }

            return true;
        }

        private ExchangePDC GetPDC(LogonUPD logon)
        {
            // Only a successful result is cached. Failed or partial results are retried on every
            // call, possibly with different credentials.
            if (PDC != null && PDC.LoginResult == AuthResult.Successful)
            {
                return PDC;
            }

            ExchangePDC result = null;

            result = EPHelper2.GetPDCandAuthFromDomain(this, logon);

            PDC = result;

            return result;
        }
    }
}
