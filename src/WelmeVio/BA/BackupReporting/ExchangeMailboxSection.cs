/*
 * Collects the results of a mailbox export job and renders them as one report section, either as
 * fixed-width plain text or as XML. Per-mailbox results added through AddMailboxResult are held in
 * a hashtable keyed by name. FinishMailboxReporting must be called to copy them, sorted, into
 * MailboxResults, which is the only collection the text and XML writers read. SetSummary stores
 * the job totals, and AddFailedMessage appends to three parallel lists that stay aligned by index.
 * ToPlainText lays these out with localized format strings, while WriteSectionAttributes and
 * WriteSectionElements emit the same data as attributes and child elements.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupReporting {
    /// <summary>
	/// Summary description for ExchangeMailboxSection.
	/// </summary>
    [ClassSetting(ClassSectionType.DontAllocate), SettingContext("Information that may appear in the report for an Exmerge job, html or plaintext", "")]
    [Serializable]
	public class ExchangeMailboxSection : MailboxExportSection {
		/// <summary>
		/// Filled by ShortName with the server name and the grouping period's UI name.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		private static string lsShortName = "Exchange Mailbox for {0}: {1}";
		[LocalizedSetting]
		private static string lsSectionHeader = "Exchange Mailbox Export Report";
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		private static string lsServerAndPeriod = "Exchange Server: {0} - Export Period: {1}\n";
		[LocalizedSetting]
		[LocalizedSettingVerification(5, new string[] { })]
		private static string lsSummary = "Export summary - items: {0} - folders: {1}\nSuccessful mailboxes: {2} - Unsuccessful mailboxes: {3} - Warnings: {4}\n\n";
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new string[] { })]
		private static string lsTableHeader = "Mailbox{0}| Messages | Folders  | Errors\n-------{1}+----------+----------+------------\n";
		[LocalizedSetting]
		[LocalizedSettingVerification(4, new string[] { })]
		private static string lsTableRow = "{0}| {1} | {2} | {3:}\n";
		[LocalizedSetting]
		[LocalizedSettingVerification(4, new string[] { })]
		private static string lsMessageFailedTableHeader = "The following messages could not be exported (max 50):\n\nMailbox{0}| Subject{1}  | Folder\n-------{2}+----------{3}+---------------\n";
		[LocalizedSetting]
		[LocalizedSettingVerification(3, new string[] { })]
		private static string lsMessageFailedTableRow = "{0}| {1} | {2}\n";
		[LocalizedSetting]
		private static string lsFailedExportMessage = "The following messages could not be exported (max 50):";
		[LocalizedSetting]
		private static string lsExportSummaryHeader = "Export Summary";
		[LocalizedSetting]
		private static string lsExportSummaryServer = "Server:";
		[LocalizedSetting]
		private static string lsExportSummaryGrouping = "Grouping:";
		[LocalizedSetting]
		private static string lsDetailsHeader = "Details";
		[LocalizedSetting]
		private static string lsDetailsItems = "Items:";
		[LocalizedSetting]
		private static string lsDetailsFolders = "folders:";
		[LocalizedSetting]
		private static string lsMailboxesHeader = "Mailboxes";
		[LocalizedSetting]
		private static string lsMailboxesSuccessful = "Successful:";
		[LocalizedSetting]
		private static string lsMailboxesUnsuccessful = "unsuccessful:";
		[LocalizedSetting]
		private static string lsMailboxesWarnings = "warnings";
		[LocalizedSetting]
		private static string lsSummaryMailbox = "Mailbox";
		[LocalizedSetting]
		private static string lsSummaryMessages = "Messages";
		[LocalizedSetting]
		private static string lsSummaryFolders = "Folders";
		[LocalizedSetting]
		private static string lsSummaryErrors = "Errors";
		[LocalizedSetting]
		private static string lsSummaryFailedMailbox = "Mailbox";
		[LocalizedSetting]
		private static string lsSummaryFailedSubject = "Subject";
		[LocalizedSetting]
		private static string lsSummaryFailedFolder = "Folder";
		[SettingAttribute]
        BackupDestinations.Fixed.Exmerge.GroupingPeriod groupingPeriod;
		[SettingAttribute]
        public MailboxResult[] MailboxResults;
		/// <summary>
		/// Totals set through SetSummary; they are not derived from MailboxResults, so the summary
		/// and the table can disagree if the caller supplies different numbers.
		/// </summary>
		[SettingAttribute]
        int numItems, numFolders, numMailboxesSuccessful, numMailboxesUnsuccessful, numNonFatalErrors;
		
        
        [SettingAttribute]
        string serverName = String.Empty;
        /// <summary>
        /// Parallel lists where index i of each describes one failed message; all three are null
        /// until the first AddFailedMessage creates them together.
        /// </summary>
        [SettingAttribute]
        ArrayList failedMessagesNames, failedMessagesTitles, failedMessagesFolders;
        /// <summary>
        /// Keyed by mailbox name, so a later result for the same name replaces the earlier one; it
        /// is excluded from serialization.
        /// </summary>
        [NonSetting]
        [NonSerialized]
        Hashtable mailboxHashtable;

        #region Accessors and Mutator
        public int NumItems { get { return numItems; }}
		public int NumFolders { get { return numFolders; }}
		public int NumMailboxesSuccessful { get { return numMailboxesSuccessful; }}
		public int NumMailboxesUnsuccessful { get { return numMailboxesUnsuccessful; }}
		public int NumNonFatalErrors { get { return numNonFatalErrors; }}
        public override string ServerName { get { return serverName; } set { serverName = value; } }
		public override BackupDestinations.Fixed.Exmerge.GroupingPeriod GroupingPeriod { get { return groupingPeriod; } set{ groupingPeriod = value; }}
        /// <summary>
        /// Reads the counter passed to SetSummary, not the Status values of individual results.
        /// </summary>
        public bool HasUnsuccessfulMailboxes { get { return numMailboxesUnsuccessful > 0; } }
        public bool HasNonFatalErrors { get { return numNonFatalErrors > 0; } }
        
        #endregion

		/// <summary>
		/// MailboxResults starts as an empty array so the writers can iterate it before
		/// FinishMailboxReporting has run.
		/// </summary>
		public ExchangeMailboxSection() {
            mailboxHashtable = new Hashtable();
            MailboxResults = new MailboxResult[0];
        }

        /// <summary>
        /// Serialization constructor; all restoring work is handed to the base class constructor.
        /// </summary>
        public ExchangeMailboxSection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Loads the localized values of the ls fields once, before the type is first used.
        /// </summary>
        static ExchangeMailboxSection() {
            LocalizedSettings.Load(typeof(ExchangeMailboxSection));
        }

        /// <summary>
        /// Sorting uses MailboxResult.CompareTo, i.e. by Name; results added as "carol" then
        /// "alice" come out as [alice, carol]. Results added afterwards stay invisible to the
        /// writers until this runs again.
        /// </summary>
        public void FinishMailboxReporting() {
            ArrayList mailboxList = new ArrayList(mailboxHashtable.Values);
            mailboxList.Sort();
            MailboxResults = (MailboxResult[]) mailboxList.ToArray(typeof(MailboxResult));
        }

        public void SetSummary(int numItems, int numFolders, int numMailboxesSuccessful, int numMailboxesUnsuccessful, int numNonFatalErrors) {
			this.numItems = numItems;
			this.numFolders = numFolders;
			this.numMailboxesSuccessful = numMailboxesSuccessful;
			this.numMailboxesUnsuccessful = numMailboxesUnsuccessful;
            this.numNonFatalErrors = numNonFatalErrors;
		}

        /// <summary>
        /// Only an entry with no name and zero messages and folders is dropped; a nameless entry
        /// with counts is still stored.
        /// </summary>
        public void AddMailboxResult(string name, int messages, int folders, string errorMessages, BackupReportStatus status) {
            if (String.IsNullOrEmpty(name) && messages == 0 && folders == 0) return;    // empty, do not add      
            MailboxResult mailboxResult = new MailboxResult();
            mailboxResult.Name = name;
            mailboxResult.Messages = messages;
            mailboxResult.Folders = folders;
            mailboxResult.ErrorMessages = errorMessages;
            mailboxResult.Status = status;
            mailboxHashtable[name] = mailboxResult;
        }

		/// <summary>
		/// Only the folders list is null-checked because the three lists are always created
		/// together here.
		/// </summary>
		public void AddFailedMessage(string username, string title, string folder){
            if (failedMessagesFolders==null){
                failedMessagesFolders = new ArrayList();
                failedMessagesNames = new ArrayList();
                failedMessagesTitles = new ArrayList();
            }
            failedMessagesNames.Add(username);
            failedMessagesFolders.Add(folder);
			failedMessagesTitles.Add(title);
		}

        public int NumFailedMessages { get { return (failedMessagesNames!=null)?failedMessagesNames.Count:0; }}
        /*
         * BackupReportSection methods
         */

        public override string ShortName { get { return String.Format(lsShortName, ServerName, GroupingPeriod.UI_Name); } }

        /// <summary>
        /// Output order is header, server and period line, totals, the mailbox table (only if there
        /// are results), a break, then the failed-message table (only if any were recorded).
        /// </summary>
        public override String ToPlainText() {
            StringBuilder text = new StringBuilder();

            text.AppendFormat(TextMajorHeader(lsSectionHeader, Status));
            text.AppendFormat(lsServerAndPeriod, serverName, groupingPeriod.UI_Name);
            text.AppendFormat(lsSummary, numItems, numFolders, numMailboxesSuccessful, numMailboxesUnsuccessful, numNonFatalErrors);

            // Minimum width 10 is "Mailbox" (7) plus 3; with a longest name "administrator" (13)
            // the width becomes 13 and the header gets 6 padding characters.
            int maxNameLength = 7 + 3;
            if (MailboxResults.Length > 0) {
                foreach (MailboxResult mailboxResult in MailboxResults) {
                    if (mailboxResult.Name.Length > maxNameLength) maxNameLength = mailboxResult.Name.Length;
                }

                text.AppendFormat(lsTableHeader, new String(' ', maxNameLength - 7), new String('-', maxNameLength - 7));
                foreach (MailboxResult mailboxResult in MailboxResults) {
                    text.AppendFormat(lsTableRow,
                        mailboxResult.Name.PadRight(maxNameLength),
                        mailboxResult.Messages.ToString().PadLeft(8),
                        mailboxResult.Folders.ToString().PadLeft(8),
                        mailboxResult.ErrorMessages);
                }
            }
			text.Append(TextSmallBreak());

			// failed messages
			if(failedMessagesNames!=null && failedMessagesNames.Count>0){                
				// Subject column width, at least 12; a longest title of 20 characters gives id 20
				// and 12 spaces after "Subject". The Mailbox column reuses maxNameLength from the
				// mailbox table, which stays 10 when there are no mailbox results.
				int id = 12;
				foreach(string title in failedMessagesTitles)
				if (title.Length>id)
					id = title.Length;
				text.AppendFormat(lsMessageFailedTableHeader, new String(' ', maxNameLength - 7), new String(' ', id-8), new String('-', maxNameLength - 7), new String('-', id-8));
				// The text report shows at most the first 50 failed messages, matching the "(max
				// 50)" wording in the header.
				int shownRowCount = (failedMessagesNames.Count>50)?50:failedMessagesNames.Count;
				for (int i=0;i<shownRowCount;i++){					
					text.AppendFormat(lsMessageFailedTableRow, failedMessagesNames[i].ToString().PadRight(maxNameLength), 
						                           failedMessagesTitles[i].ToString().PadRight(id),
						                           failedMessagesFolders[i].ToString());
				}
                text.Append(TextSmallBreak());
            }

			return text.ToString();
        }

        /// <summary>
        /// Base attributes are written first, then the totals; hasFailedMessages is "1" when at
        /// least one failed message was recorded, otherwise "0".
        /// </summary>
        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status) {
            base.WriteSectionAttributes(writer, type, isGroup, status);

            writer.WriteAttributeString("servername", serverName);
            writer.WriteAttributeString("groupingname", groupingPeriod.UI_Name);
            writer.WriteAttributeString("totalitems", numItems.ToString());
            writer.WriteAttributeString("totalfolders", numFolders.ToString());
            writer.WriteAttributeString("successfulmailboxes", numMailboxesSuccessful.ToString());
            writer.WriteAttributeString("unsuccessfulmailboxes", numMailboxesUnsuccessful.ToString());
            writer.WriteAttributeString("warnings", numNonFatalErrors.ToString());
            writer.WriteAttributeString("hasFailedMessages", ((failedMessagesNames!=null && failedMessagesNames.Count>0)?1:0).ToString());
        }

        /// <summary>
        /// Emits one mailbox element per entry of MailboxResults, so results still only in the
        /// hashtable are omitted.
        /// </summary>
        protected override void WriteSectionElements(XmlTextWriter writer) {
            foreach (MailboxResult mailboxResult in MailboxResults) {
                writer.WriteStartElement("mailbox");
                writer.WriteAttributeString("name", mailboxResult.Name);
                writer.WriteAttributeString("messages", mailboxResult.Messages.ToString());
                writer.WriteAttributeString("folders", mailboxResult.Folders.ToString());
                WritePropertyElement(writer, "errors", mailboxResult.ErrorMessages);
                writer.WriteEndElement();
            }

			//failed messages per mailbox
			if(failedMessagesNames!=null && failedMessagesNames.Count > 0){				
				// Unlike the plain-text report, the XML lists every failed message with no 50-row
				// cap.
				for (int i=0;i<failedMessagesNames.Count;i++){
					writer.WriteStartElement("failedMessage");
					writer.WriteAttributeString("name", failedMessagesNames[i].ToString());
					writer.WriteAttributeString("subject", failedMessagesTitles[i].ToString());
					writer.WriteAttributeString("folder", failedMessagesFolders[i].ToString());
                	writer.WriteEndElement();
				}
			}
        }

        /// <summary>
        /// Outcome of one exported mailbox; IComparable orders it by Name for
        /// FinishMailboxReporting's sort.
        /// </summary>
        [Serializable]
        public class MailboxResult : IComparable {
            public string Name = String.Empty, ErrorMessages = String.Empty;
            public int Messages, Folders;
            public BackupReportStatus Status;

            /// <summary>
            /// Uses string.CompareTo, a culture-sensitive comparison; any exception, such as obj
            /// not being a MailboxResult or a null Name, yields 0, so the pair is treated as equal.
            /// </summary>
            public int CompareTo(Object obj) {
                try {
                    MailboxResult other = obj as MailboxResult;
                    return Name.CompareTo(other.Name);
                } catch {
                    return 0;
                }
            }
        }
    }
}
