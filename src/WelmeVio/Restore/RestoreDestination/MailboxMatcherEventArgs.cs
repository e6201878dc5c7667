using System;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Information about available Exchange Server Mailboxes
    /// </summary>
    public class MailboxMatcherEventArgs : EventArgs
    {
        private MailboxDictionary serverMailboxes;
        private MailboxMatcherInfo info;
        private bool cancel;

        /// <summary>
        /// Keeps the references passed in rather than copies, so whoever raised the event sees any
        /// changes handlers make to the dictionary or the info.
        /// </summary>
        public MailboxMatcherEventArgs(MailboxMatcherInfo info, MailboxDictionary mailboxes)
        {
            serverMailboxes = mailboxes;
            this.info = info;
        }

        /// <summary>
        /// Dictionary of destination mailboxes for each server
        /// </summary>
        public MailboxDictionary MailboxDictionary
        {
            get
            {
                return serverMailboxes;
            }
        }

        /// <summary>
        /// Information class about source and destination mailboxes
        /// </summary>
        public MailboxMatcherInfo MailboxMatcherInfo
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// Cancel the restoration
        /// </summary>
        public bool Cancel
        {
            get
            {
                return cancel;
            }
            // Set by a handler to stop the restoration. It stays false unless a handler sets it.
            set
            {
                cancel = value;
            }
        }
    }
}
