/*
 * Represents one mailbox export run as a report section and renders it two ways. The export
 * results sit in setting-marked fields: server name, grouping period, run totals, section-level
 * error messages, and MAPI and configuration details, plus one ExbackupMailboxResult per mailbox.
 * ToPlainText turns these into a header, a summary and a fixed-width table whose mailbox column
 * widens to fit the longest name. WriteSectionAttributes and WriteSectionElements emit the same
 * data as XML attributes and child elements, with one mailbox element per result. Both renderings
 * cut each mailbox's joined error list to the same character limit.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;
using static WelmeVio.SupportedApplications.Exchange.ConsistencyChecker;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.OpenFiles)]
    [Serializable()]
	public class ExbackupSection : MailboxExportSection
    {
	    /// <summary>
	    /// Runs once before the type is first used. The static field initializers have already
	    /// assigned the English defaults below, so StaticSettings.Load can replace them before any
	    /// report text is built.
	    /// </summary>
	    static ExbackupSection()
		{
			// automatically load the settings for the class
			StaticSettings.Load(typeof(ExbackupSection));
		}

	    #region Localizable strings

		/// <summary>
		/// The verification count equals the number of placeholders in the string, here {0} for the
		/// server and {1} for the period. The counts on the other verified strings below follow the
		/// same pattern.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new String[] {})]
		private static string	lsShortName = "Exchange Mailbox for {0}: {1}";
		
		[LocalizedSetting]
		private static string	lsSectionHeader = "Exchange Mailbox Export Report";
		
		[LocalizedSetting]
		[LocalizedSettingVerification(2, new String[] {})]
		private static string	lsServerAndPeriod = "Exchange Server: {0} - Export Period: {1}\n";

		[LocalizedSetting]
		[LocalizedSettingVerification(4, new String[] {})]
		private static string	lsSummary = "Export summary - mailboxes: {0} - folders: {1}\n" +
		"Items successful: {2} - Items failed: {3}\n\n";

		[LocalizedSetting]
		[LocalizedSettingVerification(2, new String[] {})]
		private static string	lsTableHeader = 
		"Mailbox{0}| Folders  | Successful  | Failed   | Errors\n" +
		"-------{1}+----------+----------+----------+----------+------------\n";

		[LocalizedSetting]
		[LocalizedSettingVerification(5, new String[] {})]
		private static string	lsTableRow = "{0}| {1} | {2} | {3} | {4:}\n"; 
		
		[LocalizedSetting]
		private static string	lsLinkToLogFile = "View the original log file.";
			
		[LocalizedSetting]
		private static string	lsMapiConfigurationFile = "Mapi Configuration File";

		[LocalizedSetting]
		private static string	lsExbackupLogFile = "Exbackup Log File";
		
		[LocalizedSetting]
		private static string	lsLinkToMAPISVCFile = "View the MAPISVC.INF file.";

		[LocalizedSetting]
		private static string	lsPathToMAPISVCFile = "From path:";
		
		[LocalizedSetting]
		private static string	lsMailboxTableHeading = "Export Summary";
		
		[LocalizedSetting]
		private static string	lsMailboxTableRow1A = "Server:";
		
		[LocalizedSetting]
		private static string	lsMailboxTableRow1B = "grouping:";
		
		[LocalizedSetting]
		private static string	lsMailboxTableRow2 = "Configuration";
		
		[LocalizedSetting]
		private static string	lsSetup = "Setup:";
		
		[LocalizedSetting]
		private static string	lsExbackupVersion = "Exbackup version:";
		
		[LocalizedSetting]
		private static string	lsMapiDetailsVersion = "Mapi Details: version";
		
		[LocalizedSetting]
		private static string	lsMapiDetailsPath = "at";
		
		[LocalizedSetting]
		private static string	lsMapiInfPath = "Mapi Inf:";

		[LocalizedSetting]
		private static string	lsMailboxDetailTableHeading = "Details";
		
		[LocalizedSetting]
		private static string	lsMailboxDetailTableRow1A = "Mailboxes:";
		
		[LocalizedSetting]
		private static string	lsMailboxDetailTableRow1B = "Folders:";
		
		[LocalizedSetting]
		private static string	lsMailboxDetailTableRow2 = "Messages";
		
		[LocalizedSetting]
		private static string	lsMailboxDetailTableValue1 = "Successful:";
		
		[LocalizedSetting]
		private static string	lsMailboxDetailTableValue2 = "Failed:";
		
		[LocalizedSetting]
		private static string	lsSummaryTableHeading1 = "Mailbox";
		
		[LocalizedSetting]
		private static string	lsSummaryTableHeading2 = "Folders";
		
		[LocalizedSetting]
		private static string	lsSummaryTableHeading3A = "Messages";
		
		[LocalizedSetting]
		private static string	lsSummaryTableHeading3B = "(successful/failed)";
		
		[LocalizedSetting]
		private static string	lsSummaryTableHeading4 = "Errors";
		
		[LocalizedSetting]
		private static string	lsFailedTableHeading1 = "Mailbox";
		
		[LocalizedSetting]
		private static string	lsFailedTableHeading2 = "Subject";
		
		[LocalizedSetting]
		private static string	lsFailedTableHeading3 = "Folder";
		
		[LocalizedSetting]
		private static string	lsFailedExportMessage = "The following messages could not be exported (max 50):";
		
		#endregion Localizable strings

	    /// <summary>
	    /// Upper bound on the joined per-mailbox error text in both plain text and XML. Longer text
	    /// is cut to this many characters and gets "..." appended.
	    /// </summary>
	    private const Int32 MAX_MAILBOX_ERROR_MESSAGE_LENGTH = 1000;		
		
		#region Section Specific Settings
		[ SettingAttribute() ]
		protected GroupingPeriod	groupingPeriod;

		[ SettingAttribute() ]
		protected string serverName;
		
		/// <summary>
		/// One entry per exported mailbox. The default constructor sets it to an empty array, and
		/// the plain-text renderer skips null entries.
		/// </summary>
		[ SettingAttribute() ]
		protected ExbackupMailboxResult[]	mailboxResults;
		
		/// <summary>
		/// Run-wide totals, reported as they were set. Neither renderer sums them from
		/// mailboxResults.
		/// </summary>
		[ SettingAttribute() ]
		protected uint numMailboxesProcessed;
		
		[ SettingAttribute() ]
		protected uint numFolders;
		
		[ SettingAttribute() ]
		protected uint numItemsWritten;
		
		[ SettingAttribute() ]
		protected uint numItemsFailed;
		
		/// <summary>
		/// Section-level errors, kept apart from each mailbox's ErrorMessages. Their presence alone
		/// drives the hasfaileditems XML flag and the plain-text Errors line.
		/// </summary>
		[ SettingAttribute() ]
		protected string[] errorMessages;
		
		[ SettingAttribute() ]
		protected string mapiSvcInfPath;
		
		[ SettingAttribute() ]
		protected string mapiSvcInfContent;

		[ SettingAttribute() ]
		protected string mapiDllPath;

		[ SettingAttribute() ]
		protected string mapiVersion;

		[ SettingAttribute() ]
		protected string configuration;

		[ SettingAttribute() ]
		protected string versionString;

		#endregion Section Specific Settings
		

		#region Section Specific Properties
		public override string ServerName
		{
			get { return serverName; }
			set { serverName = value; }
		}

		public override GroupingPeriod GroupingPeriod
		{
			get { return groupingPeriod; }
			set { groupingPeriod = value; }
		}
		
		public override string ShortName
		{
			// Fills the server name and the grouping period's UI_Name into the two placeholders of
			// lsShortName.
			get { return String.Format(lsShortName, this.ServerName, this.GroupingPeriod.UI_Name); }
		}
		
		public string Configuration {
			get { return this.configuration; }
			set { this.configuration = value; }
		}
		#endregion Section Specific Properties

		
		#region Constructors
		//	Default constructor required for Serializalization
		public ExbackupSection() : base()
		{
			// Starting with an empty array lets both renderers iterate mailboxResults on a new
			// section that never had results assigned.
			this.mailboxResults = new ExbackupMailboxResult[0];
			this.numMailboxesProcessed = this.numFolders = this.numItemsWritten = this.numItemsFailed = 0;
		}

		// Serialization constructor
		public ExbackupSection(SerializationInfo info, StreamingContext context) : base(info, context)
        {

		}
	    #endregion Constructors

		#region ToPlaintext override
		// Plain-Text version
		public override string ToPlainText()
		{
			StringBuilder	sb = new StringBuilder();
			
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Writes the header first, then the server and period line, then the four totals in
			// the order lsSummary's placeholders expect them.
			sb.AppendFormat(culture, TextMajorHeader(lsSectionHeader, this.Status));
			sb.AppendFormat(culture, lsServerAndPeriod, this.serverName, this.groupingPeriod.UI_Name);
			sb.AppendFormat(culture, lsSummary, 
				this.numMailboxesProcessed, this.numFolders, this.numItemsWritten, this.numItemsFailed);
			// The Errors line appears only when section-level messages exist. Each message goes on
			// its own line with a "* " bullet.
			if (this.errorMessages != null && this.errorMessages.Length != 0)
			{
				sb.AppendFormat(culture, "Errors: {0}", "* " + String.Join("\n* ", this.errorMessages));
			}
			
			// get max mailbox column width
			int maxWidth = 10;
			// With no results, the table header and rows are left out entirely and only the
			// summary remains.
			if (this.mailboxResults != null && this.mailboxResults.Length != 0)
			{
				foreach (ExbackupMailboxResult result in this.mailboxResults)
				{
					if (result == null)
					{
						continue;
					}
					if (result.Name != null && result.Name.Length > maxWidth)
					{
						maxWidth = result.Name.Length;
					}
				}
				sb.AppendFormat(culture, lsTableHeader, new String(' ', maxWidth - 7), new String('-', maxWidth - 7));
				foreach (ExbackupMailboxResult result in this.mailboxResults)
				{
					if (result == null)
					{
						continue;
					}
					// Each message becomes a bulleted line, and an empty ErrorMessages array still
					// yields "* ". Text over the limit is cut to 1000 characters and "..." is
					// added, giving at most 1003.
					string errors = "* " + String.Join("\n* ", result.ErrorMessages);
					if (errors.Length > MAX_MAILBOX_ERROR_MESSAGE_LENGTH)
					{
						errors = errors.Substring(0, MAX_MAILBOX_ERROR_MESSAGE_LENGTH) + "...";
					}
					// A null name prints as the unknown text in angle brackets. Names are
					// left-aligned to the column width, and the three counts are right-aligned in
					// eight characters, so 42 becomes six spaces followed by 42.
					sb.AppendFormat(culture, lsTableRow,
						result.Name == null ? String.Format("<{0}>", CommonStrings.Unknown).PadRight(maxWidth) : result.Name.PadRight(maxWidth),
						result.Folders.ToString().PadLeft(8),
						result.ItemsWritten.ToString().PadLeft(8),
						result.ItemsFailed.ToString().PadLeft(8),
						errors);
				}
			}
			sb.Append(TextSmallBreak());
			
			return sb.ToString();
		}
		#endregion ToPlaintext override

		#region Section Implementations
        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
			// Base attributes are written first, then the run totals and details, each as a
			// string.
			base.WriteSectionAttributes(writer, type, isGroup, status);
			writer.WriteAttributeString("servername", this.serverName);
			writer.WriteAttributeString("groupingname", this.groupingPeriod.UI_Name);
			writer.WriteAttributeString("mailboxes", this.numMailboxesProcessed.ToString());
			writer.WriteAttributeString("totalfolders", this.numFolders.ToString());
			writer.WriteAttributeString("successfulitems", this.numItemsWritten.ToString());
			writer.WriteAttributeString("unsuccessfulitems", this.numItemsFailed.ToString());
			// Written as 1 or 0 and taken from errorMessages alone, so a run with failed items but
			// no section-level messages reports 0.
			writer.WriteAttributeString("hasfaileditems", (this.errorMessages != null && this.errorMessages.Length != 0 ? 1 : 0).ToString());
			// Null settings are written as empty attributes, so every attribute is present on the
			// element.
			writer.WriteAttributeString("mapisvcinfpath", this.mapiSvcInfPath ?? "");
			writer.WriteAttributeString("configuration", this.Configuration ?? "");
			writer.WriteAttributeString("mapidllpath", this.mapiDllPath ?? "");
			writer.WriteAttributeString("mapiversion", this.mapiVersion ?? "");
			writer.WriteAttributeString("exbackupversion", this.versionString ?? "");
		}

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// The original log goes through ForceWrap with 250, then through HTMLEncode, before it
			// is written as the originallog property.
			WritePropertyElement(writer, "originallog", 
				HTMLEncode(ForceWrap(this.OriginalLog, 250), true));
			WritePropertyElement(writer, "mapisvcinfcontent", 
				HTMLEncode(this.mapiSvcInfContent, true));
			// The errors property is written only when section-level messages exist, matching the
			// plain-text Errors line.
			if (this.errorMessages != null && this.errorMessages.Length != 0)
			{
				WritePropertyElement(writer, "errors",
					"* " + String.Join("\n* ", this.errorMessages));
			}
			// Unlike ToPlainText, this loop reads every entry's fields directly. It therefore
			// requires each entry to be non-null and to have a non-null ErrorMessages array.
			foreach (ExbackupMailboxResult result in this.mailboxResults)
			{
				string errors = "* " + String.Join("\n* ", result.ErrorMessages);
				if (errors.Length > MAX_MAILBOX_ERROR_MESSAGE_LENGTH)
				{
					errors = errors.Substring(0, MAX_MAILBOX_ERROR_MESSAGE_LENGTH) + "...";
				}
				// Each mailbox becomes one element: the counts, the completion code and the
				// ShowImageAgainstMailbox number as attributes, then its truncated errors as a
				// child property.
				writer.WriteStartElement("mailbox");
				writer.WriteAttributeString("name", result.Name);
				writer.WriteAttributeString("folders", result.Folders.ToString());
				writer.WriteAttributeString("successfulitems", result.ItemsWritten.ToString());
				writer.WriteAttributeString("unsuccessfulitems", result.ItemsFailed.ToString());
				writer.WriteAttributeString("completioncode", result.CompletionCode);
				writer.WriteAttributeString("showimageagainstmailbox", result.ShowImageAgainstMailbox.ToString());

				WritePropertyElement(writer, "errors", errors);
				writer.WriteEndElement();
			}
		}
		#endregion Section Implementations
	}

	/// <summary>
	/// Per-mailbox outcome of an export: counts, error messages, a completion code and the image
	/// number. The constructor starts every field at a non-null empty string or array, or at zero.
	/// </summary>
	[Serializable()]
	public class ExbackupMailboxResult : IComparable
	{
		public string	Name;
		public UInt32 Folders;
		public UInt32 ItemsWritten;
		public UInt32 ItemsFailed;
		public string[]	ErrorMessages;
		public string CompletionCode;
		public int ShowImageAgainstMailbox;

		/// <summary>
		/// The image the report shows against a mailbox (ShowImageAgainstMailbox): none, the
		/// export tool's user/port failure, or a backup error.
		/// </summary>
		public static class BackupSelectionResultImage
		{
			public const int None = 0;
			public const int UserportFailureError = 1;
			public const int BackupError = 2;
		}

		public ExbackupMailboxResult()
		{
			this.Name = String.Empty;
			this.Folders = this.ItemsWritten = this.ItemsFailed = 0;
			this.ErrorMessages = new string[0];
			this.CompletionCode = string.Empty;
			this.ShowImageAgainstMailbox = 0;
		}

		/// <summary>
		/// Orders results by Name using string.CompareTo. If obj isn't an ExbackupMailboxResult, or
		/// this Name is null, the resulting exception is caught and 0 is returned, so such pairs
		/// compare as equal.
		/// </summary>
		public int CompareTo(Object obj)
		{
			try
			{
				ExbackupMailboxResult other = obj as ExbackupMailboxResult;
				return this.Name.CompareTo(other.Name);
			}
			catch
			{
				return 0;
			}
		}
	}
}
