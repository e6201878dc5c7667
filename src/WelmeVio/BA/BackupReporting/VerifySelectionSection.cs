using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// A section of an HTML report that shows information about the
	/// verification of a specific selection.
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.ClassSettingAttribute(WelmeVio.Settings.ClassSectionType.SaveOnlySectionItemsNoConfirm)]
	[WelmeVio.Settings.SettingContextAttribute("Information that may appear in the html report for an NTBackup job if verify is turned on", "")]
	public class VerifySelectionSection : BackupReportSection, IFinaliseReport
	{
		#region Default Constructor

		/// <summary>
		/// Initializes a new instance of VerifySelectionSection
		/// </summary>
		public VerifySelectionSection() { }

		#endregion

		#region Serialization Constructor

		/// <summary>
		/// Initializes a new instance of the VerifySelectionSection class
		/// with serialized data.
		/// </summary>
		public VerifySelectionSection ( SerializationInfo info, StreamingContext context )
				: base( info, context ) { }

		#endregion

		#region Localized Constants

		[LocalizedSetting]
		private static string lsShortName = "Verify Selection";

		#endregion

		#region Instance Variables

		/// <summary>
		/// When the verification of the backup started.
		/// </summary>
		[WelmeVio.Settings.Setting]
		public DateTime Started;

		/// <summary>
		/// When the verification of the backup completed.
		/// </summary>
		[WelmeVio.Settings.Setting]
		public DateTime Completed;

		/// <summary>
		/// How long the verification of the backup took.
		/// </summary>
		[WelmeVio.Settings.Setting]
		public string TimeTaken;

		/// <summary>
		/// Bytes verfied
		/// </summary>
		[WelmeVio.Settings.Setting]
		public ulong Bytes;

		/// <summary>
		/// Files that failed to verify
		/// </summary>
		[WelmeVio.Settings.Setting]
		public ulong NumberDifferences;

		/// <summary>
		/// Lines of the log file containing differences.
		/// </summary>
		[WelmeVio.Settings.Setting]
		private ArrayList differentFiles = new ArrayList();

		/// <summary>
		/// The complete verification log.
		/// </summary>
		[WelmeVio.Settings.Setting]
		public string Log;

		#endregion

		#region Public Properties

		/// <summary>
		/// Friendlier name for display in reports.
		/// </summary>
		public override string ShortName {
			get { return lsShortName; }
		}

		/// <summary>
		/// The complete list of  files that are different due to verification.
		/// </summary>
		public ArrayList DifferentFiles {
			get { return differentFiles; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Add an item to the differences.
		/// </summary>
		/// <param name="differentFile">The file that contains different files.</param>
		public void AddDifference ( string differentFile ) {
			differentFiles.Add( differentFile );
		}

		/// <summary>
		/// Add a number of differences.
		/// </summary>
		/// <param name="differentFiles">The differences to add.</param>
		public void AddDifferences ( ICollection differentFiles ) {
			// Every item must be a string; a non-string element makes the foreach cast throw
			// partway, leaving earlier items already added.
			foreach (string s in differentFiles) {
				AddDifference (s);
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Write the target as an element.
		/// </summary>
		/// <param name="writer">An XmlTextWriter to write the element to.</param>
		protected override void WriteSectionElements ( XmlTextWriter writer )
		{
			// Only the marked-up log is written; the byte, difference and time fields are not part
			// of this section's XML.
			WritePropertyElement( writer, "log", HtmlMarkupLog( this.Log ) );
		}

		/// <summary>
		/// Left empty so verify conditions are not written here; SelectionSection writes them
		/// through its own override.
		/// </summary>
		protected override void WriteSectionConditions(System.Xml.XmlTextWriter writer) {
		}

		public void FinaliseReport() {
			// Any recorded difference adds one minor warning per call, so calling this twice adds
			// the warning twice.
			if (this.differentFiles.Count > 0) {
				this.AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning,
					BackupConditionEnum.BACKUP_VERIFY_FILE_FAILED, string.Empty, base.GetType().Name));
			}
		}
		#endregion
	}
}
