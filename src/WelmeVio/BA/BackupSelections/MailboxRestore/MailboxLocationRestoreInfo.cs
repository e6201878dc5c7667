/*
 * Represents a location node under a period in the mailbox restore tree and holds the mailbox
 * nodes found there. LoadMailbox finds or creates the child matching an output's mailbox and
 * passes the output down to it. UpdateOverallMailboxes forwards the same list to every child. The
 * child list is not persisted and starts empty in each constructor, so it is filled only by
 * loading outputs. Equality and ToString extend the period's with the location string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections.MailboxRestore
{
    /*
     * MailboxJobRestoreInfo
     *      serverList
     *          MailboxServerRestoreInfo
     *              periodList
     *                  MailboxPeriodRestoreInfo
     *                      mailboxList
     *                          MailboxRestoreInfo
     */

    [Serializable, ClassSetting(ClassSectionType.Full)]
    public class MailboxLocationRestoreInfo : MailboxPeriodRestoreInfo
    {
        /// <summary>
        /// Separates this node from siblings under the same period, and takes part in Equals and
        /// ToString.
        /// </summary>
        [Setting]
        private string location;
        /// <summary>
        /// Child mailbox nodes, filled by LoadMailbox rather than stored.
        /// </summary>
        [NonSetting]
        private List<MailboxRestoreInfo> mailboxList;

        public MailboxRestoreInfo[] Mailboxes
        {
            get { return this.mailboxList.ToArray(); }
        }

        public string Location { get { return location; } }

        public MailboxLocationRestoreInfo(MailboxPeriodRestoreInfo periodInfo, string location)
            : base(periodInfo)
        {
            this.location = location;
            this.mailboxList = new List<MailboxRestoreInfo>();
        }

        /// <summary>
        /// Copies only the location, not the children, so the copy starts with an empty list.
        /// </summary>
        protected MailboxLocationRestoreInfo(MailboxLocationRestoreInfo locationInfo)
            : base(locationInfo)
        {
            this.location = locationInfo.Location;
            this.mailboxList = new List<MailboxRestoreInfo>();
        }

        public MailboxLocationRestoreInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.mailboxList = new List<MailboxRestoreInfo>();
        }

        public override void LoadMailbox(MailboxOutputRestoreInfo output)
        {
            MailboxRestoreInfo matchingMailbox = this.GetMatchingMailbox(output);
            if (matchingMailbox == null) // then create a new one
            {
                matchingMailbox = new MailboxRestoreInfo(this, output.Mailbox);
                this.mailboxList.Add(matchingMailbox);
            }

            // The output reaches the child whether the child was matched or just created.
            matchingMailbox.LoadMailbox(output);
        }

        public override void RemoveMailbox(MailboxOutputRestoreInfo output)
        {
            MailboxRestoreInfo mailbox = this.GetMatchingMailbox(output);
            if (mailbox == null)
                return; // no need to remove...
            this.mailboxList.Remove(output);
        }

        private MailboxRestoreInfo GetMatchingMailbox(MailboxOutputRestoreInfo output)
        {
            // Two null mailboxes match. Otherwise the child's mailbox Equals decides, and the
            // first match is returned.
            return this.mailboxList.Find(delegate(MailboxRestoreInfo tryMailbox)
                {
                    return (tryMailbox.Mailbox == null && output.Mailbox == null || tryMailbox.Mailbox != null && tryMailbox.Mailbox.Equals(output.Mailbox));
                });
        }

        protected override void UpdateOverallMailboxes(List<MailboxRestoreInfo> list)
        {
            foreach (MailboxRestoreInfo mailbox in this.mailboxList)
            {
                mailbox.UpdateOverallMailboxes(list);
            }
        }

        public override bool Equals(object obj)
        {
            // The type check comes first so the cast below cannot fail. The base call compares the
            // inherited fields.
            if (!(obj is MailboxLocationRestoreInfo))
                return false;

            if (!base.Equals(obj))
                return false;

            return this.location == ((MailboxLocationRestoreInfo)obj).Location;
        }

        public override int GetHashCode()
        {
            // Hashes the ToString text, which joins the base text and the location.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            // Example: base text "P" and location "L" give "P:L".
            return String.Format("{0}:{1}", base.ToString(), this.location);
        }
    }
}
