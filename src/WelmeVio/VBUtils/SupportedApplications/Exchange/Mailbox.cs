#region Imports

using System;
using System.DirectoryServices;

#endregion

namespace WelmeVio.VBUtils.SupportedApplications.Exchange
{

    /// <summary>
    /// A mailbox a store lists (by the distinguished name of its directory object), read from
    /// the server's directory server: its display name, Exchange address, whether it is a user
    /// and whether the account is disabled. The directory entry is read on first use.
    /// </summary>
    [Serializable()]
    public class Mailbox
    {
        #region Constants...

        private const int ADS_UF_ACCOUNTDISABLE = 2;

        #endregion

        #region Private Variables...

        private string mstrDistinguishedName;
        private ExchangeServer mobjExchangeServer;
        private bool mblnRead;
        private string mstrFullName;
        private string mstrLegacyExchangeDN;
        private bool mblnIsUser;
        private bool mblnIsDisabled;

        #endregion

        #region Constructors...

        public Mailbox(ExchangeServer exchangeServer, string distinguishedName)
        {
            mobjExchangeServer = exchangeServer;
            mstrDistinguishedName = distinguishedName;
        }

        #endregion

        #region Private Methods...

        private void EnsureRead()
        {
            if (mblnRead)
                return;
            using (DirectoryEntry entry = new DirectoryEntry(ADsPath))
            {
                mstrFullName = Convert.ToString(entry.Properties["displayName"].Value);
                mstrLegacyExchangeDN = Convert.ToString(entry.Properties["legacyExchangeDN"].Value);
                mblnIsUser = entry.Properties["objectClass"].Contains("user");
                object control = entry.Properties["userAccountControl"].Value;
                mblnIsDisabled = control != null && (Convert.ToInt32(control) & ADS_UF_ACCOUNTDISABLE) != 0;
            }
            mblnRead = true;
        }

        #endregion

        #region Properties...

        /// <summary>
        /// The LDAP path of the mailbox's object, on the server's directory server when one is
        /// known.
        /// </summary>
        public string ADsPath
        {
            get
            {
                string directoryServer = mobjExchangeServer == null ? null : mobjExchangeServer.DirectoryServer;
                return string.IsNullOrEmpty(directoryServer) ? "LDAP://" + mstrDistinguishedName : "LDAP://" + directoryServer + "/" + mstrDistinguishedName;
            }
        }

        public string FullName
        {
            get
            {
                EnsureRead();
                return mstrFullName;
            }
        }

        public string LegacyExchangeDN
        {
            get
            {
                EnsureRead();
                return mstrLegacyExchangeDN;
            }
        }

        public bool IsUser
        {
            get
            {
                EnsureRead();
                return mblnIsUser;
            }
        }

        public bool IsDisabled
        {
            get
            {
                EnsureRead();
                return mblnIsDisabled;
            }
        }

        #endregion

    }

}
