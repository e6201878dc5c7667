#region Imports

using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

#endregion

namespace WelmeVio.VBUtils.SupportedApplications.Exchange
{

    /// <summary>
    /// An Exchange 2000/2003 server reached through CDOEXM: its storage groups and the user
    /// mailboxes in their stores. The directory server given to ConnectRemote is the one the
    /// mailboxes' directory entries are read from.
    /// </summary>
    [Serializable()]
    public class ExchangeServer
    {
        #region Private Variables...

        private string mstrDirectoryServer;
        private object server;

        #endregion

        #region Methods...

        /// <summary>
        /// Opens the named server through CDOEXM; a server that cannot be opened throws.
        /// </summary>
        public void ConnectRemote(string serverName, string directoryServer)
        {
            server = Interaction.CreateObject("CDOEXM.ExchangeServer");
            Interaction.CallByName(Interaction.CallByName(server, "DataSource", CallType.Get), "Open", CallType.Method, serverName);
            mstrDirectoryServer = directoryServer;
        }

        #endregion

        #region Properties...

        public string DirectoryServer
        {
            get
            {
                return mstrDirectoryServer;
            }
        }

        /// <summary>
        /// The storage groups of the server, by distinguished name.
        /// </summary>
        public StorageGroup[] StorageGroups
        {
            get
            {
                object oa = Interaction.CallByName(server, "StorageGroups", CallType.Get);
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                // VB array bounds are used because the COM array need not start at zero.
                for (int i = Information.LBound((Array)oa, 1); i <= Information.UBound((Array)oa, 1); i++)
                {
                    al.Add(new StorageGroup(Conversions.ToString(((Array)oa).GetValue(i)), this));
                }
                return (StorageGroup[])al.ToArray(typeof(StorageGroup));
            }
        }

        /// <summary>
        /// The enabled user mailboxes of every storage group, group by group.
        /// </summary>
        public Mailbox[] AllMailboxes
        {
            get
            {
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                foreach (StorageGroup sg in StorageGroups)
                {
                    al.AddRange(sg.Mailboxes);
                }
                return (Mailbox[])al.ToArray(typeof(Mailbox));
            }
        }

        #endregion

    }

}
