using System;
using System.Management.Automation.Runspaces;
using System.Management.Automation;

namespace WelmeVio.SupportedApplications.Exchange
{
    [Serializable]
    public class ExchangeMailbox : LDAPItem
	{
        /// <summary>
        /// Starts as an LDAPItem without a value, so a new mailbox entry starts empty.
        /// </summary>
        public ExchangeMailbox()
            : base()
        {
        }
    }
}
