/*
 * Picker node for one Exchange server that pairs the directory's ServerInfo with the logon used
 * for every query about it. CheckExchangeServer grades those credentials by trying to list storage
 * groups. ConfirmAuth repeats that check and asks for new credentials through ExchangeAuthForm
 * until the check succeeds or the user cancels. Mailboxes are read over LDAP first, with CDOEXM as
 * an optional fallback. GetDBs lists databases in a way that depends on the server version, and
 * RefreshStorageGroups merges fresh storage groups into a saved ExchangeServerSelection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Core.IO.ExchangePicker;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;
using System.DirectoryServices;
using WelmeVio.VBUtils.SupportedApplications.Exchange;
using System.Runtime.InteropServices;
using WelmeVio.Logging;

#region Helpers

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangeServer
    {
        /// <summary>
        /// Only ConfirmAuth replaces this, after the dialog returns OK; all later queries and new
        /// storage groups use the current value.
        /// </summary>
        private LogonUPD logon;
        private ServerInfo serverInfo;

        /// <summary>
        /// Rebuilds the node from a saved selection and reuses its ServerInfo and logon.
        /// </summary>
        public ExchangeServer(ExchangeServerSelection selection)
        {
            serverInfo = selection.ServerInfo;
            logon = selection.Logon;
        }

        public ExchangeServer(ServerInfo serverInfo, LogonUPD logon)
        {
            this.serverInfo = serverInfo;
            this.logon = logon;
        }

        public ServerInfo ServerInfo
        {
            get { return serverInfo; }
        }

        public string Name
        {
            get { return serverInfo.Name; }
        }

        public LogonUPD Logon
        {
            get { return logon; }
        }

        public bool Is2007
        {
            // Version strings are matched by prefix, so a null Version makes all three checks
            // false, and one "Version 15." prefix covers both 2013 and 2016.
            get { return (ServerInfo.Version != null && ServerInfo.Version.StartsWith("Version 8.")); }
        }

        public bool Is2010
        {
            get { return (ServerInfo.Version != null && ServerInfo.Version.StartsWith("Version 14.")); }
        }

        public bool Is2013or2016
        {
            get { return (ServerInfo.Version != null && ServerInfo.Version.StartsWith("Version 15.")); }
        }

        public ExchangeServerSelection GetExchangeServerSelection()
        {
            return new ExchangeServerSelection(serverInfo, logon);
        }

        /// <summary>
        /// Only Error means not a server; AuthFailure still returns true, because refused
        /// credentials show the server exists.
        /// </summary>
        public bool IsServer()
        {
            AuthResult result = CheckExchangeServer();
            if (result == AuthResult.Error)
            {
                return false;
            }
            return true;
        }

        public AuthResult CheckExchangeServer()
        {
            StorageGroupInfo[] sgis = new StorageGroupInfo[0];
            try
            {
                // Success means only that this call did not throw; a null or empty result still
                // gives Successful.
                sgis = ExchangeQuery.EnumerateExchangeStorageGroupsWithAuth(serverInfo.DirectoryServer, serverInfo.ADsPath, Logon.LDAPUsername, Logon.Password);
            }
            catch (DirectoryServicesCOMException dsce)
            {
                EventLog.UnsavedLog(dsce.ToString());
                // Same hex-suffix rule as EPHelper2.TestLogonForPDC; refused logons go only to the
                // unsaved log, not to the error log.
                if (dsce.ErrorCode.ToString("X").EndsWith("8007052E"))
                {
                    return AuthResult.AuthFailure;
                }
                EventLog.LogError(ErrorLevel.Error, new ExchangeLC().Category, new ExchangeLC().DETECTION_ERROR, "Could not reach storage groups for server" + Name, dsce);
                return AuthResult.Error;
            }
            catch (COMException com)
            {
                EventLog.UnsavedLog(com.ToString());
                if (com.ErrorCode.ToString("X").EndsWith("8007052E") || com.ErrorCode == -2147016672)
                {
                    return AuthResult.AuthFailure;
                }
                EventLog.LogError(ErrorLevel.Error, new ExchangeLC().Category, new ExchangeLC().DETECTION_ERROR, "Could not reach storage groups for server: " + Name, com);
                return AuthResult.Error;
            }
            catch
            {
                // Any other exception is reported without its details.
                EventLog.LogError(ErrorLevel.Error, new ExchangeLC().Category, new ExchangeLC().DETECTION_ERROR, "Could not reach storage groups for server: " + Name + " .  No available exception information");
                return AuthResult.Error;
            }
            return AuthResult.Successful;
        }

        /// <summary>
        /// Unlike ExchangeDomain.ConfirmAuth, an Error result also opens the dialog. SuppressPopup
        /// returns false on the first failure without asking.
        /// </summary>
        public bool ConfirmAuth(bool SuppressPopup)
        {
            AuthResult result = CheckExchangeServer();
            if (result == AuthResult.Successful)
            {
                return true;
            }
            if (SuppressPopup)
            {
                return false;
            }

            using (var f = new ExchangeAuthForm(serverInfo.Name, logon))
            {
                f.ShowDialog();
                if (f.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // The new logon replaces the old one before the retry, so the next dialog
                    // opens with the credentials just entered.
                    logon = f.Logon;
                }
                else
                {
                    return false;
                }
            }

            // Recursion repeats the check with the new logon; it ends only on success or when the
            // user does not press OK.
            return ConfirmAuth();
        }

        public bool ConfirmAuth()
        {
            return ConfirmAuth(false);
        }

        /// <summary>
        /// Recovery storage groups are left out. A null query result gives null, and query
        /// exceptions propagate.
        /// </summary>
        public ExchangeStorageGroup[] GetStorageGroups()
        {
            ArrayList storageGroups = new ArrayList();
            StorageGroupInfo[] sgis = ExchangeQuery.EnumerateExchangeStorageGroupsWithAuth(this.ServerInfo.DirectoryServer, this.ServerInfo.ADsPath, this.Logon.LDAPUsername, this.Logon.Password);
            if (sgis == null) { return null; }
            foreach (StorageGroupInfo sgi in sgis)
            {
                if (!sgi.IsRecoveryStorageGroup)
                {
                    storageGroups.Add(new ExchangeStorageGroup(sgi, logon));
                }
            }
            return (ExchangeStorageGroup[])storageGroups.ToArray(typeof(ExchangeStorageGroup));
        }

        /// <summary>
        /// LDAP is tried first. If it returns null or throws and attemptCDOEXM is true, CDOEXM is
        /// tried. If the result is still null, the exception recorded from LDAP is thrown.
        /// </summary>
        public ExchangeMailbox[] GetMailBoxes(bool attemptCDOEXM)
        {
            ExchangeMailbox[] mailboxes = null;
            Exception ae = null;

            try
            {
                mailboxes = GetMailBoxesUsingLDAP();

                if (mailboxes == null)
                {
                    WelmeVio.Logging.EventLog.LogDebug("ExchangeServer(picker)", "Getting mailboxes via LDAP failed", "Null was returned.");
                }
            }
            catch (Exception e)
            {
                ae = e;
                WelmeVio.Logging.EventLog.LogDebug("ExchangeServer(picker)", "Getting mailboxes via LDAP failed", e.ToString());
            }


            // The non-short-circuit & on two bools gives the same result as && here.
            if (mailboxes == null & attemptCDOEXM)
            {
                WelmeVio.Logging.EventLog.LogDebug("ExchangeServer(picker)", "Getting mailboxes using CDOEXM");
                try
                {
                    mailboxes = GetMailBoxesUsingCDOEXM();
                }
                catch (Exception e)
                {
                    WelmeVio.Logging.EventLog.LogDebug("ExchangeServer(picker)", "Getting mailboxes via CDOEXM failed", e.ToString());
                }

            }

            if (mailboxes == null)
            {
                throw ae;
            }

            return mailboxes;
        }

        public ExchangeMailbox[] GetMailBoxesUsingLDAP()
        {
            ArrayList mailboxes = new ArrayList();
            ExchangeQuery.Mailbox[] mbs = null;
            // Only IsExchange2010 selects the 2010 enumerator; every other version uses the
            // general one.
            if (serverInfo.IsExchange2010)
            {
                mbs = ExchangeQuery.EnumerateMailboxesWithAuth2010(serverInfo.DirectoryServer, serverInfo.ADsPath, Logon.LDAPUsername, Logon.Password);
            }
            else
            {
                mbs = ExchangeQuery.EnumerateMailboxesWithAuth(serverInfo.DirectoryServer, serverInfo.ADsPath, Logon.LDAPUsername, Logon.Password);
            }
            if (mbs == null)
            {
                // Null is passed on so GetMailBoxes can fall back to CDOEXM.
                return null;
            }

            foreach (ExchangeQuery.Mailbox mb in mbs)
            {
                mailboxes.Add(new ExchangeMailbox(mb));
            }
            return (ExchangeMailbox[])mailboxes.ToArray(typeof(ExchangeMailbox));
        }

        public ExchangeMailbox[] GetMailBoxesUsingCDOEXM()
        {
            ArrayList mailboxes = new ArrayList();

            WelmeVio.VBUtils.SupportedApplications.Exchange.ExchangeServer exs = new WelmeVio.VBUtils.SupportedApplications.Exchange.ExchangeServer();
            // Connects by server name through its directory server; failures propagate to
            // GetMailBoxes, which catches them.
            exs.ConnectRemote(this.serverInfo.Name, this.serverInfo.DirectoryServer);
            WelmeVio.VBUtils.SupportedApplications.Exchange.Mailbox[] mbs = exs.AllMailboxes;


            foreach (WelmeVio.VBUtils.SupportedApplications.Exchange.Mailbox mb in mbs)
            {
                mailboxes.Add(new ExchangeMailbox(mb));
            }
            return (ExchangeMailbox[])mailboxes.ToArray(typeof(ExchangeMailbox));
        }

        /// <summary>
        /// One mailbox database: its server, display name, directory path, and the msExchEDBFile
        /// value read from the directory.
        /// </summary>
        public class ExchangeDB
        {
            public ServerInfo Server;
            public string DatabaseName;
            public string ADsPath;
            public string LocalEDBPath;
        }

        public static IEnumerable<ExchangeDB> GetDBs(ServerInfo server, LogonUPD logon)
        {
            List<ExchangeDB> result = new List<ExchangeDB>();

            // 2010 and later list databases directly; older servers go through storage groups
            // below and name each database "StorageGroup\Database", for example "SG1\Mailbox
            // Store".
            if (server.IsExchange2010 || server.IsExchange2013OrHigher)
            {
                foreach (string ADsPath in ExchangeQuery.EnumerateExchangeDatabasePathsWithAuth2010(server.DirectoryServer, server.ADsPath, logon.LDAPUsername, logon.Password))
                {
                    ExchangeDB db = new ExchangeDB();
                    db.ADsPath = ADsPath;
                    db.DatabaseName = WelmeVio.SupportedApplications.ExchangeQuery.GetDisplayName(server.DirectoryServer, ADsPath, logon.LDAPUsername, logon.Password);
                    db.Server = server;
                    db.LocalEDBPath = WelmeVio.SupportedApplications.ExchangeQuery.GetStringProperty("msExchEDBFile", server.DirectoryServer, ADsPath, logon.LDAPUsername, logon.Password);
                    result.Add(db);
                }
                return result;
            }
            
            // Null query results become empty arrays, so a server with no storage groups or stores
            // gives an empty list rather than an exception.
            foreach (StorageGroupInfo sg in ExchangeQuery.EnumerateExchangeStorageGroupsWithAuth(server.DirectoryServer, server.ADsPath, logon.LDAPUsername, logon.Password) ?? new StorageGroupInfo[0])
            {
                string[] paths = ExchangeQuery.EnumerateExchangeStoresWithAuth(server.DirectoryServer, sg.StorageGroupName, server.ADsPath, logon.LDAPUsername, logon.Password) ?? new string[0];
                foreach (string ADsPath in paths)
                {
                    string dbname = WelmeVio.SupportedApplications.ExchangeQuery.GetDisplayName(server.DirectoryServer, ADsPath, logon.LDAPUsername, logon.Password);
                    ExchangeDB db = new ExchangeDB();
                    db.ADsPath = ADsPath;
                    db.DatabaseName = String.Format("{0}\\{1}", sg.StorageGroupName, dbname);
                    db.Server = server;
                    db.LocalEDBPath = WelmeVio.SupportedApplications.ExchangeQuery.GetStringProperty("msExchEDBFile", server.DirectoryServer, ADsPath, logon.LDAPUsername, logon.Password);
                    result.Add(db);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits at the first dot, so "mail.corp.example" gives server "mail" and domain
        /// "corp.example", and the PDC of "corp.example" is looked up. With no dot, GetPDC(null) is
        /// used and domain stays null.
        /// </summary>
        public static string[] GetPossibleDirectoryServersForFQDN(string fqdn, out string server, out string domain)
        {
            server = fqdn;
            domain = null;
            string pdc = null;
            int i = fqdn.IndexOf('.');
            if (i == -1)
            {
                try
                {
                    pdc = WelmeVio.SupportedApplications.Winnt.GetPDC(null);
                }
                catch
                {
                    pdc = null;
                }
            }
            else
            {
                server = fqdn.Substring(0, i);
                domain = fqdn.Substring(i + 1);

                try
                {
                    pdc = WelmeVio.SupportedApplications.Winnt.GetPDC(domain);
                }
                catch
                {
                    pdc = null;
                }
            }

            string[] result;

            // The names are compared without regard to case, so "MAIL" and "mail" count as the
            // same machine and only the server is returned.
            if(pdc == null || pdc.ToLower() == server.ToLower())
            {
                //well, the pdc was something wierd, so lets just supply the server we already know about
                result = new string[] { server};
            }
            else
            {
                // The server comes first and its domain's PDC second.
                result = new string[] { server, pdc };
            }

            return result;
        }

        /// <summary>
        /// Replaces selection.StorageGroupSelections with one entry per storage group now on the
        /// server. An existing entry with the same name is kept with its state. A new group becomes
        /// active only when the whole server is selected. Groups no longer present are dropped. The
        /// method returns false and leaves the selection unchanged if the listing throws or returns
        /// null.
        /// </summary>
        public static bool RefreshStorageGroups(ExchangeServerSelection selection)
        {
            ExchangeStorageGroup[] sgs = new ExchangeStorageGroup[0];
            ArrayList sgSels = new ArrayList();
            ExchangeStorageSelection[] current = new ExchangeStorageSelection[0];
            try
            {
                sgs = new ExchangeServer(selection).GetStorageGroups();
                current = selection.StorageGroupsArray;
            }
            catch
            {
                return false;
            }
            if (sgs == null)
            {
                return false;
            }
            foreach (ExchangeStorageGroup sg in sgs)
            {
                bool found = false;
                for (int i = 0; i < current.Length; i++)
                {
                    // Names are compared with == (ordinal and case-sensitive), and the first match
                    // wins.
                    if (current[i].Name == sg.Name)
                    {
                        sgSels.Add(current[i]);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    ExchangeStorageSelection s = sg.GetStorageSelection();
                    // A new group follows the server's select-all state, so groups added to a
                    // fully selected server are backed up too.
                    s.IsActive = selection.IsAllSelected;
                    sgSels.Add(s);
                }
            }
            selection.StorageGroupSelections = sgSels;
            return true;
        }
    }
}

#endregion
