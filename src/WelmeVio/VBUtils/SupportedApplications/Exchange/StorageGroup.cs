/*
 * Wraps one CDOEXM storage group, identified by its distinguished name, and reads its name, its
 * store names and its active user mailboxes through late-bound COM. The constructor only records
 * the name and server. Every property except DistinguishedName calls EnsureOpened, which creates
 * and opens a fresh COM object, so each read goes to the server again. OpenGroup runs the same
 * open step but turns any failure into false, while the other properties let such exceptions
 * propagate. The ExchangeServer reference is only handed on to each Mailbox built by Mailboxes.
 */
#region Imports

using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

#endregion

namespace WelmeVio.VBUtils.SupportedApplications.Exchange
{

    [Serializable()]
    public class StorageGroup
    {
        #region Private Variables...

        private string mstrName;
        private ExchangeServer mobjExchangeServer;
        private object sg;

        #endregion

        #region Private Methods...

        private void EnsureOpened()
        {
            // A new object replaces sg on each call, so no opened state is reused between property
            // reads.
            sg = Interaction.CreateObject("CDOEXM.StorageGroup");
            Interaction.CallByName(Interaction.CallByName(sg, "DataSource", CallType.Get), "Open", CallType.Method, mstrName);
        }

        #endregion

        #region Constructors...

        /// <summary>
        /// Works as a probe: an exception from creating or opening the group yields false instead
        /// of propagating.
        /// </summary>
        public bool OpenGroup()
        {
            try
            {
                EnsureOpened();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes no COM call, so an invalid name only surfaces at the first open.
        /// </summary>
        public StorageGroup(string distinguishedName, ExchangeServer exchangeServer)
        {
            mstrName = distinguishedName;
            mobjExchangeServer = exchangeServer;
        }

        #endregion

        #region Properties...

        public string DistinguishedName
        {
            get
            {
                return mstrName;
            }
        }

        public string Name
        {
            get
            {
                EnsureOpened();
                // Read from the opened group, so it can differ from the distinguished name kept in
                // mstrName.
                return Conversions.ToString(Interaction.CallByName(sg, "Name", CallType.Get));
            }
        }
        /// <summary>
        /// Lists mailbox store names first, then public store names. This getter calls
        /// EnsureOpened itself, so the group need not be opened beforehand.
        /// </summary>
        public string[] Stores
        {
            get
            {
                EnsureOpened();
                object oa;
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                oa = Interaction.CallByName(sg, "MailboxStoreDBs", CallType.Get);
                // The property is cast to Array and walked from its lower to its upper bound in
                // dimension 1. Each element is the identifier handed to Open.
                for (int i = Information.LBound((Array)oa, 1); i <= Information.UBound((Array)oa, 1); i++)
                {
                    // A separate COM object is created for each store; the public-store loop below
                    // does the same.
                    object msdb = Interaction.CreateObject("CDOEXM.MailboxStoreDB");
                    Interaction.CallByName(Interaction.CallByName(msdb, "DataSource", CallType.Get), "Open", CallType.Method, ((Array)oa).GetValue(i));
                    al.Add(Interaction.CallByName(msdb, "Name", CallType.Get));
                }
                oa = Interaction.CallByName(sg, "PublicStoreDBs", CallType.Get);
                for (int i = Information.LBound((Array)oa, 1); i <= Information.UBound((Array)oa, 1); i++)
                {
                    object psdb = Interaction.CreateObject("CDOEXM.PublicStoreDB");
                    Interaction.CallByName(Interaction.CallByName(psdb, "DataSource", CallType.Get), "Open", CallType.Method, ((Array)oa).GetValue(i));
                    al.Add(Interaction.CallByName(psdb, "Name", CallType.Get));
                }
                // ToArray with typeof(string) throws if any collected Name value cannot be cast to
                // string.
                return (string[])al.ToArray(typeof(string));
            }
        }

        public Mailbox[] Mailboxes
        {
            get
            {
                EnsureOpened();
                object mailboxStoreDbs;
                object mailboxStoreDb;
                mailboxStoreDbs = Interaction.CallByName(sg, "MailboxStoreDBs", CallType.Get);
                // Unlike Stores, this getter reuses a single MailboxStoreDB object and reopens it
                // for each store in turn.
                mailboxStoreDb = Interaction.CreateObject("CDOEXM.MailboxStoreDB");
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                for (int i = Information.LBound((Array)mailboxStoreDbs, 1); i <= Information.UBound((Array)mailboxStoreDbs, 1); i++)
                {
                    Interaction.CallByName(Interaction.CallByName(mailboxStoreDb, "DataSource", CallType.Get), "Open", CallType.Method, ((Array)mailboxStoreDbs).GetValue(i));
                    foreach (object @field in (System.Collections.IEnumerable)Interaction.CallByName(mailboxStoreDb, "Fields", CallType.Get))
                    {
                        // Binary comparison, so the field name must match "homeMDBBL" exactly,
                        // including case. Its value is enumerated as the list of mailbox entries
                        // for that store.
                        if (Operators.ConditionalCompareObjectEqual(Interaction.CallByName(@field, "Name", CallType.Get), "homeMDBBL", false))
                        {
                            object v = Interaction.CallByName(@field, "Value", CallType.Get);
                            foreach (object mailbox in (System.Collections.IEnumerable)v)
                            {
                                Mailbox m = new Mailbox(mobjExchangeServer, Conversions.ToString(mailbox));
                                // Non-short-circuit &, so both IsUser and IsDisabled are evaluated
                                // for every mailbox. Only enabled user mailboxes are kept.
                                if (m.IsUser & !m.IsDisabled) al.Add(m);
                            }
                        }
                    }
                }
                return (Mailbox[])al.ToArray(typeof(Mailbox));
            }
        }
        #endregion

    }

}
