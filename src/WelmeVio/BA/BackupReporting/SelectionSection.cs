using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// A section of an HTML report that shows information about the
	/// backup of a specific selection.
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.ClassSettingAttribute(WelmeVio.Settings.ClassSectionType.SaveOnlySectionItemsNoConfirm)]
	[WelmeVio.Settings.SettingContextAttribute("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_netconnect.jpg")]
	public class SelectionSection : BackupReportSection
	{
		#region Default Constructor

		/// <summary>
		/// Initializes a new instance of SelectionSection
		/// </summary>
		public SelectionSection() { }

		#endregion

		#region Serialization Constructor

		/// <summary>
		/// Initializes a new instance of the SelectionSection class
		/// with serialized data.
		/// </summary>
		public SelectionSection ( SerializationInfo info, StreamingContext context )
				: base( info, context ) { }

		#endregion

		#region Localized Constants

		[LocalizedSetting]
		private static string lsSectionHeader = "Backup Selection";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsComputerFormat = "Computer: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsSelectionFormat = "Selection: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsDataTypeFormat = "Data type: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsBytesFormat = "Bytes: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsFilesFormat = "Files: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsDirectoriesFormat = "Directories: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsNumberSkippedFormat = "Skipped: {0}\n";
		[LocalizedSettingVerification(1, new string[] { })]
		[LocalizedSetting]
		private static string lsNumberDifferencesFormat = "Different: {0}\n";
		[LocalizedSetting]
		private static string lsBackupLog = "Backup Log";
		[LocalizedSetting]
		private static string lsVerifyLog = "Verify Log";
		[LocalizedSetting]
		private static string lsSelectionsHeader = "Selections";
		[LocalizedSetting]
		private static string lsBackup = "Backup";
		[LocalizedSetting]
		private static string lsVerify = "Verify";
		[LocalizedSetting]
		private static string lsNotAvailable = "-";
		[LocalizedSetting]
		private static string lsReportHeader = "Report";

		#endregion

		#region Static Constructor

		/// <summary>
		/// Initializes static elements of the SelectionSection class
		/// </summary>
		static SelectionSection() { LocalizedSettings.Load( typeof ( SelectionSection ) ); }

		#endregion

		#region Instance Variables

		/// <summary>
		/// The name of the computer the backup will happen on.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private string computerName;

		/// <summary>
		/// The name of the selection the backup is for.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private string selectionName;

		/// <summary>
		/// The data type of the selection backed up.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private DataType selectionDataType;

		/// <summary>
		/// Backup section of the report.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private BackupSelectionSection backupSelection;

		/// <summary>
		/// Verification section of the report.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private VerifySelectionSection verifySelection;

		#endregion

		#region Public Properties

		/// <summary>
		/// Friendlier name for display in reports.
		/// </summary>
		public override string ShortName {
			get { return SelectionName; }
		}

		/// <summary>
		/// Report status
		/// </summary>
		public override BackupReportStatus Status {
			get {
				// Unknown acts as "not yet computed": the status is derived once from the child
				// sections and cached in the field, and a later explicit set replaces it.
				if (status == BackupReportStatus.Unknown) {
					// Not previously set, check...
					if (this.BackupSelection != null)
						this.status = this.BackupSelection.Status;

					// The verify status wins only when it ranks higher than the backup status, so
					// the combined status is the more severe of the two given the enum ordering.
					if (this.VerifySelection != null) {
						// Status over rides passed values
						if ( VerifySelection.Status > status )
							status = VerifySelection.Status;
					}
				}

				return status;
			}
			// Setting Unknown makes the next read recompute the status from the child sections.
			set { status = value; }
		}

		/// <summary>
		/// The computer the backup is for.
		/// </summary>
		public string ComputerName {
			get { return computerName; }
			set { computerName = value; }
		}

		/// <summary>
		/// Set <seealso cref="ComputerName"/> for the current computer.
		/// </summary>
		public void SetLocalComputer () {
			this.computerName = System.Environment.MachineName;
		}

		/// <summary>
		/// The selection being backed up.
		/// </summary>
		public string SelectionName {
			get { return selectionName; }
			set { selectionName = value; }
		}

		/// <summary>
		/// The data type of the selection.
		/// </summary>
		public DataType SelectionDataType {
			get { return selectionDataType; }
			set { selectionDataType = value; }
		}

		/// <summary>
		/// Section of this section for backup activity.
		/// </summary>
		public BackupSelectionSection BackupSelection {
			get { return backupSelection; }
			set { backupSelection = value; }
		}

		/// <summary>
		/// Log of the backup section.
		/// </summary>
		public string BackupLog {
			// An absent backup section yields an empty string rather than null, which ToPlainText
			// relies on when comparing with string.Empty.
			get { return (backupSelection != null) ? backupSelection.Log : string.Empty; }
		}

		/// <summary>
		/// Section of this section for verify activity.
		/// </summary>
		public VerifySelectionSection VerifySelection {
			get { return verifySelection; }
			set { verifySelection = value; }
		}

		/// <summary>
		/// Log of the verify section.
		/// </summary>
		public string VerifyLog {
			get { return ( verifySelection != null ) ? verifySelection.Log : string.Empty; }
		}

		/// <summary>
		/// Bytes successfully backed up
		/// </summary>
		public ulong Bytes {
			// The totals read as zero when no backup section is attached, so a selection that
			// never ran prints zeros rather than failing.
			get { return (backupSelection != null) ? backupSelection.Bytes : 0; }
		}

		/// <summary>
		/// Files successfully backed up
		/// </summary>
		public ulong Files {
			get { return (backupSelection != null) ? backupSelection.Files : 0; }
		}

		/// <summary>
		/// Directories successfully created
		/// </summary>
		public ulong Directories {
			get { return (backupSelection != null) ? backupSelection.Directories : 0; }
		}

		/// <summary>
		/// Number of files/directories that were skipped
		/// </summary>
		public ulong NumberSkipped {
			get { return (backupSelection != null) ? backupSelection.NumberSkipped : 0; }
		}

		public System.Collections.ArrayList SkippedFiles {
			// A fresh empty list is returned when no backup section exists, so items added to it
			// are not kept anywhere.
			get { return ( backupSelection != null ) ? backupSelection.SkippedFiles : new System.Collections.ArrayList(); }
		}

		/// <summary>
		/// Bytes verfied
		/// </summary>
		public ulong VerifyBytes {
			get { return ( verifySelection != null ) ? verifySelection.Bytes : 0; }
		}

		/// <summary>
		/// Files that failed to verify
		/// </summary>
		public ulong NumberDifferences {
			get { return ( verifySelection != null ) ? verifySelection.NumberDifferences : 0; }
		}

		public System.Collections.ArrayList DifferentFiles {
			// As with SkippedFiles, the empty list returned without a verify section is new on
			// each read and is not stored.
			get { return ( verifySelection != null ) ? verifySelection.DifferentFiles : new System.Collections.ArrayList() ; }
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Format the backup performance information for a plaintext report.
		/// </summary>
		/// <returns>A plaintext representation of the backup performance information.</returns>
		public override string ToPlainText () {
			StringBuilder text = new StringBuilder();
			// The header contains no placeholders, so AppendFormat passes it through unchanged
			// unless it holds braces, which would make the format call throw.
			text.AppendFormat( TextMajorHeader( lsSectionHeader, Status ) );

			text.AppendFormat( lsComputerFormat, this.computerName );
			text.AppendFormat( lsSelectionFormat, this.selectionName );
			text.AppendFormat( lsDataTypeFormat, this.selectionDataType.ToString() );

			text.AppendFormat( lsBytesFormat, Bytes );
			text.AppendFormat( lsFilesFormat, Files );
			text.AppendFormat( lsDirectoriesFormat, Directories );
			text.AppendFormat( lsNumberSkippedFormat, NumberSkipped );
			text.AppendFormat( lsNumberDifferencesFormat, NumberDifferences );

			// The log header is written only when there is log text, which also covers a missing
			// backup section.
			if ( this.BackupLog != string.Empty ) {
				text.Append( TextMinorHeader( lsBackupLog ) + this.BackupLog );
			}

			if ( this.VerifyLog != string.Empty ) {
				text.Append( TextMinorHeader( lsVerifyLog ) + this.VerifyLog );
			}

			text.Append( TextSmallBreak() );

			return text.ToString();
		}

		/// <summary>
		/// Summarise the section
		/// </summary>
		public override string ToSmallSummary () {
			return "To do";
		}

		/// <summary>
		/// Write the target as an element.
		/// </summary>
		/// <param name="writer">An XmlTextWriter to write the element to.</param>
		protected override void WriteSectionElements ( XmlTextWriter writer ) {
			WritePropertyElement( writer, "selection", selectionName );
			// Size uses the backup byte count, so it shows zero when only verification ran.
			WritePropertyElement( writer, "size", SimpleByteSizeFormatter.FormatSize( Bytes ) );

			if (this.backupSelection != null)
				this.backupSelection.WriteXml( writer );
			if (this.verifySelection != null)
				this.verifySelection.WriteXml( writer );
		}

		/// <summary>
		/// Conditions from the backup and verify child sections are written in that order after a
		/// detailed log entry recording how many each holds.
		/// </summary>
		protected override void WriteSectionConditions ( XmlTextWriter writer ) {

			if (this.backupSelection != null) {
				WelmeVio.Logging.EventLog.LogEvent( WelmeVio.Logging.EventLevel.Debug, "BackupSelectionSection", this.GetType().Name + ".WriteSectionConditions(" + this.backupSelection.Conditions.Count + " condition(s))" );
				WriteSectionConditions( writer, this.backupSelection.Conditions );
			}

			if (this.verifySelection != null) {
				WelmeVio.Logging.EventLog.LogEvent( WelmeVio.Logging.EventLevel.Debug, "VerifySelectionSection", this.GetType().Name + ".WriteSectionConditions(" + this.verifySelection.Conditions.Count + " condition(s))" );
				WriteSectionConditions( writer, this.verifySelection.Conditions );
			}
		}

		public override IList<BackupCondition> Conditions {
			get {
				// A new list is built on every read, so adding to the returned list changes
				// neither this section nor its children.
				var conditions = new List<BackupCondition>( base.Conditions );

				if (this.BackupSelection != null) {
					conditions.AddRange( this.BackupSelection.Conditions );
				}
				if (this.VerifySelection != null) {
					conditions.AddRange( this.VerifySelection.Conditions );
				}

				return conditions;
			}
		}
		#endregion
	}
}
