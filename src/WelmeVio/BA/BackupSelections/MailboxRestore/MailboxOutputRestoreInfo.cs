/*
 * Describes one PST file produced for a mailbox: its path, its date range and its PST format. It
 * is the flat record the restore tree is built from. The constructor nests the parent nodes from
 * server down to mailbox and hands them to the base, so one output carries its full place in the
 * tree. Loading another matching output widens the date range and takes that output's format.
 * Equality adds the PST path to the inherited comparison.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using WelmeVio.BA.Exmerge;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Settings;
using WelmeVio.SupportedApplications;
using WelmeVio.UserId;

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

    /// <summary>
    /// Contains the information for a single PST output
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.Full)]
    public class MailboxOutputRestoreInfo : MailboxRestoreInfo
    {
        /// <summary>
        /// Full path of the PST file. Exists checks it on disk, and Equals and ToString include it.
        /// </summary>
        [Setting]
        private string pstPath;
        [Setting]
        private DateTime minDate;
        [Setting]
        private DateTime maxDate;
        [Setting]
        private TargetPSTFormat pstFormat;

        public string PstPath { get { return this.pstPath; } }
        public override DateTime MinDate { get { return this.minDate; } }
        public override DateTime MaxDate { get { return this.maxDate; } }

        /// <summary>
        /// Checked on each read, so the answer reflects the file system at that moment.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(this.PstPath); }
        }

        public TargetPSTFormat PSTFormat { get { return pstFormat; } }

        /// <summary>
        /// Builds server, period, location and mailbox nodes, each wrapping the previous one, and
        /// passes the outermost to the base constructor.
        /// </summary>
        public MailboxOutputRestoreInfo(ServerInfo server, LogonUPD logon, GroupingPeriod period, string location, ExchangeMailbox mailbox, string pstPath, DateTime minDate, DateTime maxDate, TargetPSTFormat pstFormat)
            : base(new MailboxRestoreInfo(new MailboxLocationRestoreInfo(new MailboxPeriodRestoreInfo(new MailboxServerRestoreInfo(server, logon), period), location), mailbox))
        {
            this.pstPath = pstPath;
            this.minDate = minDate;
            this.maxDate = maxDate;
            this.pstFormat = pstFormat;
        }

        public MailboxOutputRestoreInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override void LoadMailbox(MailboxOutputRestoreInfo output)
        {
            // Update the timespans
            if (this.minDate > output.MinDate) this.minDate = output.MinDate;
            // Together with the line above, this only ever widens the range. Example: stored days
            // 5 to 10 and incoming days 3 to 8 give 3 to 10.
            if (this.maxDate < output.MaxDate) this.maxDate = output.MaxDate;
            // The format is overwritten, not compared, so the last loaded output decides.
            this.pstFormat = output.PSTFormat;
        }

        public override void RemoveMailbox(MailboxOutputRestoreInfo output)
        {
            // We aren't a primary object, so nothing to remove...
        }

        protected override void UpdateOverallMailboxes(List<MailboxRestoreInfo> list)
        {
            // Calling this on an output always throws NotSupportedException.
            throw new NotSupportedException("invalid operation to UpdateOverallMailboxes on an output");
        }

        public TimeSpan TimeSpan
        {
            get
            {
                // Length of the covered date range. The job's HandleSettingsUpgrade compares it to
                // keep the longer of two equal outputs. It is negative if maxDate is earlier than
                // minDate.
                return this.maxDate.Subtract(this.minDate);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MailboxOutputRestoreInfo))
                return false;

            if (!base.Equals(obj))
                return false;

            return this.pstPath == ((MailboxOutputRestoreInfo)obj).PstPath;
        }

        public override int GetHashCode()
        {
            // Hashes the ToString text, which ends with the PST path.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", base.ToString(), this.pstPath);
        }
    }
}
