/*
 * Read-only description of one mailbox. It is built by copying another ExchangeMailbox, from an
 * ExchangeQuery LDAP result, from a VBUtils Exchange mailbox, or from explicit values. Equality
 * and hashing both use the ToString text, which is the name plus the part of LegacyExchangeDN
 * after the last '='.
 */
using System;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.IO.ExchangePicker.Helpers
{
    [Serializable]
    public class ExchangeMailbox
    {
        public readonly string Name;
        public readonly string Location;
        public readonly string ADSPath;
        public readonly string LegacyExchangeDN;
        public readonly bool IsUser;
        public readonly bool IsHidden;
        public readonly bool IsDisabled;

        public string MailboxID
        {
            get
            {
                // For "/o=Org/cn=box1" this gives "box1"; a DN with no '=' has LastIndexOf -1 and
                // returns the whole string.
                if (String.IsNullOrEmpty(LegacyExchangeDN)) return string.Empty;
                return LegacyExchangeDN.Substring(LegacyExchangeDN.LastIndexOf('=') + 1);
            }
        }

        public ExchangeMailbox(ExchangeMailbox mailbox)
        {
            this.Name = mailbox.Name;
            this.Location = mailbox.Location;
            this.LegacyExchangeDN = mailbox.LegacyExchangeDN;
            this.ADSPath = mailbox.ADSPath;
            this.IsUser = mailbox.IsUser;
            this.IsHidden = mailbox.IsHidden;
            this.IsDisabled = mailbox.IsDisabled;
        }

        public ExchangeMailbox(ExchangeQuery.Mailbox mailbox)
        {
            this.Name = mailbox.Name;
            this.Location = mailbox.Location;
            this.ADSPath = mailbox.ADSPath;
            this.LegacyExchangeDN = mailbox.LegacyExchangeDN;
            this.IsUser = mailbox.IsUser;
            this.IsHidden = mailbox.IsHidden;
            this.IsDisabled = mailbox.IsDisabled;
        }

        /// <summary>
        /// The VBUtils mailbox supplies no location or hidden flag, so Location is "" and IsHidden
        /// is false; Name comes from FullName.
        /// </summary>
        public ExchangeMailbox(WelmeVio.VBUtils.SupportedApplications.Exchange.Mailbox mailbox)
        {
            this.Name = mailbox.FullName;
            this.Location = "";
            this.ADSPath = mailbox.ADsPath;
            this.LegacyExchangeDN = mailbox.LegacyExchangeDN;
            this.IsUser = mailbox.IsUser;
            this.IsHidden = false;
            this.IsDisabled = mailbox.IsDisabled;
        }

        /// <summary>
        /// Builds a visible, enabled user mailbox with a placeholder ADSPath.
        /// </summary>
        public ExchangeMailbox(string name, string location, string legacyExchangeDN)
        {
            this.Name = name;
            this.Location = location;
            this.LegacyExchangeDN = legacyExchangeDN;
            this.IsUser = true;
            this.IsHidden = false;
            this.IsDisabled = false;
            ADSPath = "not set for testing";
        }

        public override string ToString()
        {
            // An empty or missing DN leaves just the name, so ToString never ends in " - ".
            if (!String.IsNullOrEmpty(MailboxID))
            {
                return Name + " - " + MailboxID;
            }
            else
            {
                return Name;
            }
        }

        /// <summary>
        /// Two mailboxes are equal when their names and mailbox IDs match, even if paths or flags
        /// differ; a mailbox named "a - b" with no ID also equals one named "a" with ID "b".
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ExchangeMailbox) || obj == null) return false;

            return this.ToString().Equals(obj.ToString());
        }

        /// <summary>
        /// Hashes the same string that Equals compares, so equal mailboxes always hash alike in
        /// hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
    }
}
