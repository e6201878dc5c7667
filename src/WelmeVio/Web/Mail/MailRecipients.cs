using System;
using System.Collections;

namespace WelmeVio.Web.Mail
{
    /// <summary>
    /// This class holds a collection of recipients to be used in
    /// an email transaction.
    /// </summary>
    [Serializable]
    public class MailRecipients
    {
        private ArrayList toList;
        private ArrayList ccList;
        private ArrayList bccList;

        public MailRecipients()
        {
            toList = new ArrayList();
            ccList = new ArrayList();
            bccList = new ArrayList();
        }
        /// <summary>
        /// All given addresses go to the TO list; CC and BCC start empty.
        /// </summary>
        public MailRecipients(params MailAddress[] toAddresses) : this()
        {
            toList.AddRange(toAddresses);
        }

        /// <summary>
        /// The lists are taken over as they are and not copied; this is used only for the new
        /// filtered lists from GetRecipientsByContentType.
        /// </summary>
        private MailRecipients(ArrayList toRecipients,
          ArrayList ccRecipients, ArrayList bccRecipients)
        {
            toList = toRecipients;
            ccList = ccRecipients;
            bccList = bccRecipients;
        }

        /// <summary>
        /// Returns the ArrayList of TO MailAddress items
        /// </summary>
        public ArrayList ToList
        {
            get { return toList; }
        }

        /// <summary>
        /// Returns the ArrayList of CC MailAddress items
        /// </summary>
        public ArrayList CcList
        {
            get { return ccList; }
        }

        /// <summary>
        /// Returns the ArrayList of BCC MailAddress items
        /// </summary>
        public ArrayList BccList
        {
            get { return bccList; }
        }

        public void AppendRecipients(MailRecipients additionalRecipients)
        {
            // Add the new TO's
            foreach (MailAddress ma in additionalRecipients.toList)
            {
                // Duplicates are checked only within the same list, so an address can still appear
                // in both TO and CC. Contains uses MailAddress.Equals.
                if (!toList.Contains(ma))
                    toList.Add(ma);
            }

            // Add the new CC's
            foreach (MailAddress ma in additionalRecipients.ccList)
            {
                if (!ccList.Contains(ma))
                    ccList.Add(ma);
            }

            // Add the new BCC's
            foreach (MailAddress ma in additionalRecipients.bccList)
            {
                if (!bccList.Contains(ma))
                    bccList.Add(ma);
            }
        }

        /// <summary>
        /// Removes the specified MailAddress item from this MailRecipients object
        /// </summary>
        public void RemoveRecipient(MailAddress addressToRemove)
        {
            // The address is removed from every list, but ArrayList.Remove removes only the first
            // match in each one.
            toList.Remove(addressToRemove);
            ccList.Remove(addressToRemove);
            bccList.Remove(addressToRemove);
        }

        /// <summary>
        /// Returns a merged collection of all MailAddress items in this collection
        /// </summary>
        public ArrayList GetAllRecipients()
        {
            // Order is TO, then CC, then BCC, and an address that is in several lists appears more
            // than once.
            ArrayList returnVal
              = new ArrayList(toList.Count + ccList.Count + bccList.Count);
            returnVal.AddRange(toList);
            returnVal.AddRange(ccList);
            returnVal.AddRange(bccList);

            return returnVal;
        }

        /// <summary>
        /// Unlike GetRecipientsByContentType, this returns a flat list and loses which list each
        /// address came from.
        /// </summary>
        public ArrayList GetAllRecipientsByContentType(MailContentType contentType)
        {
            ArrayList recipients = new ArrayList();

            ArrayList allRecipients = GetAllRecipients();
            foreach (MailAddress recipient in allRecipients)
            {
                if (recipient.ContentType == contentType)
                {
                    recipients.Add(recipient);
                }
            }
            return recipients;
        }

        /// <summary>
        /// Returns new MailRecipients object with recipients of specified content
        /// </summary>
        public MailRecipients GetRecipientsByContentType(MailContentType contentType)
        {
            return new MailRecipients(
              GetToListByContentType(contentType),
              GetCCListByContentType(contentType),
              GetBCCListByContentType(contentType));
        }

        /// <summary>
        /// Adds a MailAddress object to the TO list
        /// </summary>
        public void AddTo(MailAddress recipient)
        {
            // Unlike AppendRecipients, the Add methods do not check for duplicates.
            toList.Add(recipient);
        }

        /// <summary>
        /// Adds a MailAddress object (created from the passed params)
        /// to the TO list
        /// </summary>
        public void AddTo(string name, string emailAddress)
        {
            AddTo(new MailAddress(name, emailAddress));
        }

        /// <summary>
        /// Adds a MailAddress object to the CC list
        /// </summary>
        public void AddCC(MailAddress recipient)
        {
            ccList.Add(recipient);
        }

        /// <summary>
        /// Adds a MailAddress object (created from the passed params)
        /// to the CC list
        /// </summary>
        public void AddCC(string name, string emailAddress)
        {
            AddCC(new MailAddress(name, emailAddress));
        }

        /// <summary>
        /// Adds a MailAddress object to the BCC list
        /// </summary>
        public void AddBCC(MailAddress recipient)
        {
            bccList.Add(recipient);
        }

        /// <summary>
        /// Adds a MailAddress object (created from the passed params)
        /// to the BCC list
        /// </summary>
        public void AddBCC(string name, string emailAddress)
        {
            AddBCC(new MailAddress(name, emailAddress));
        }

        /// <summary>
        /// Removes all recipients from all collections
        /// </summary>
        public void Clear()
        {
            toList.Clear();
            ccList.Clear();
            bccList.Clear();
        }

        /// <summary>
        /// Returns true if there are no addresses in the
        /// TO, CC or BCC list
        /// </summary>
        public bool IsEmpty()
        {
            return ((toList.Count == 0)
              && (ccList.Count == 0)
              && (bccList.Count == 0));
        }

        /// <summary>
        /// Returns an ArrayList of MailAddress objects that represent
        /// the TO addresses by the specified content type
        /// </summary>
        private ArrayList GetToListByContentType(MailContentType contentType)
        {
            ArrayList recipients = new ArrayList();

            foreach (MailAddress recipient in toList)
            {
                if (recipient.ContentType == contentType)
                {
                    recipients.Add(recipient);
                }
            }
            return recipients;
        }

        /// <summary>
        /// Returns an ArrayList of MailAddress objects that represent
        /// the CC addresses by the specified content type
        /// </summary>
        private ArrayList GetCCListByContentType(MailContentType contentType)
        {
            ArrayList recipients = new ArrayList();

            foreach (MailAddress recipient in ccList)
            {
                if (recipient.ContentType == contentType)
                {
                    recipients.Add(recipient);
                }
            }
            return recipients;
        }

        /// <summary>
        /// Returns an ArrayList of MailAddress objects that represent
        /// the BCC addresses by the specified content type
        /// </summary>
        private ArrayList GetBCCListByContentType(MailContentType contentType)
        {
            ArrayList recipients = new ArrayList();

            foreach (MailAddress recipient in bccList)
            {
                if (recipient.ContentType == contentType)
                {
                    recipients.Add(recipient);
                }
            }
            return recipients;
        }

        /// <summary>
        /// Returns a multiple-recipient string separated by commas
        /// of all TO recipients
        /// </summary>
        internal String ToHeaderString()
        {
            return JoinList(toList);
        }

        /// <summary>
        /// Returns a multiple-recipient string separated by commas
        /// of all CC recipients
        /// </summary>
        internal String CCHeaderString()
        {
            return JoinList(ccList);
        }

        /// <summary>
        /// Returns a multiple-recipient string separated by commas
        /// of all BCC recipients
        /// </summary>
        internal String BCCHeaderString()
        {
            return JoinList(bccList);
        }

        /// <summary>
        /// Given an ArrayList of MailAddress objects this method returns
        /// a string join of all the address strings separated by a comma
        /// </summary>
        private String JoinList(ArrayList l)
        {
            String[] tos = new String[l.Count];
            for (int i = 0; i < l.Count; i++)
            {
                // Every item must be a MailAddress, otherwise the cast throws
                // InvalidCastException.
                tos[i] = ((MailAddress)l[i]).ToAddressString();
            }
            // Items are joined with a comma and no space; an empty list gives an empty string.
            return String.Join(",", tos);
        }

        /// <summary>
        /// Overrides ToString method to provide formatted string
        /// of recipient addresses
        /// </summary>
        public override string ToString()
        {
            return
              "TO:\n" + this.ToHeaderString() + "\n\n" +
              "CC:\n" + this.CCHeaderString() + "\n\n" +
              "BCC:\n" + this.BCCHeaderString() + "\n";
        }
    }
}
