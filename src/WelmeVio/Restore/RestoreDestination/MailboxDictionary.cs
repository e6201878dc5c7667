/*
 * Groups Exchange mailboxes by server, with one list of mailboxes for each ServerInfo key.
 */
using System.Collections.Generic;

using WelmeVio.SupportedApplications;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.Restore.RestoreDestination
{
    public class MailboxDictionary : Dictionary<ServerInfo, List<ExchangeMailbox>>
    {
        public MailboxDictionary()
            : base()
        {
        }
    }
}
