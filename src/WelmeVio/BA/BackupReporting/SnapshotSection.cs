using System;
using System.Text;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// A section of an HTML report that shows information about the
	/// snapshot log.
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.ClassSettingAttribute(WelmeVio.Settings.ClassSectionType.SaveOnlySectionItemsNoConfirm)]
	[WelmeVio.Settings.SettingContextAttribute("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_snapshot.jpg")]
	public class SnapshotSection : GenericLogSection
	{
		#region Default Constructor

		/// <summary>
		/// Initializes a new instance of SnapshotSection.
		/// </summary>
		public SnapshotSection() { lsSectionHeader = this.ShortName; }

		#endregion

		#region Serialization Constructor

		/// <summary>
		/// Initializes a new instance of the SnapshotSection class
		/// with serialized data.
		/// </summary>
		public SnapshotSection ( SerializationInfo info, StreamingContext context )
			: base( info, context ) { }
		#endregion

		#region Localized Constants

		[WelmeVio.Settings.Setting]
		private string lsSectionHeader;

		[LocalizedSetting]
		private static string lsShortName = "Snapshot Log";
		[LocalizedSetting]
		private static string lsSnapshotHeader = "Snapshot Log";

		#endregion

		#region Static Constructor

		/// <summary>
		/// Initializes static elements of the SnapshotSection class
		/// </summary>
		static SnapshotSection() { LocalizedSettings.Load( typeof ( SnapshotSection ) ); }

		#endregion

		#region Overrides

		/// <summary>
		/// Friendlier name for display in reports.
		/// </summary>
		public override string ShortName
		{
			// The short name is the localized static, while the header field is copied from it
			// once per instance and saved with the section's settings.
			get { return lsShortName; }
		}

		/// <summary>
		/// Format the snapshot log information for a plaintext report.
		/// </summary>
		/// <returns>A plaintext representation of the snapshot information.</returns>
		public override string ToPlainText() {
			StringBuilder text = new StringBuilder();
			
			// The header comes from the per-instance setting, set to ShortName at construction; an
			// instance deserialized without it has no header text.
			text.Append( TextMajorHeader( lsSectionHeader, this.Status ) );
			// The log is written as stored, followed by a newline so the break starts on its own
			// line.
			text.Append( this.Log );
			text.Append( "\n" );
			text.Append( TextSmallBreak() );

			return text.ToString();
		}

		/// <summary>
		/// Summarise the section
		/// </summary>
		public override string ToSmallSummary () {
            return "To do";
        }

		#endregion
	}
}
