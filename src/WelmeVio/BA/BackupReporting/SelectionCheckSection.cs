using System;
using System.Text;
using WelmeVio.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// BackupReportingExpert Selection Check report section
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.ClassSettingAttribute(WelmeVio.Settings.ClassSectionType.SaveOnlySectionItemsNoConfirm)]
	[WelmeVio.Settings.SettingContextAttribute("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_backupselections.jpg")]
	public class SelectionCheckSection : GenericListSection
	{
		#region Default Constructor

		/// <summary>
		/// Initializes a new instance of SelectionCheckSection
		/// </summary>
		public SelectionCheckSection() { }

		#endregion

		#region Serialization Constructor

		/// <summary>
		/// Initializes a new instance of the SelectionCheckSection class
		/// with serialized data.
		/// </summary>
		public SelectionCheckSection ( SerializationInfo info, StreamingContext context )
			: base( info, context ) { }

		#endregion

		#region Localized Constants

		/// <summary>
		/// Each field marked LocalizedSetting is replaced by the static constructor's
		/// LocalizedSettings.Load call, so these literals are only defaults.
		/// </summary>
		[LocalizedSetting]
		private static string lsNoSelectionsToBackup = "There were no selections to back up.\n";
		[LocalizedSetting]
		private static string lsSelectionsCouldNotBeAccessed = "The following selections could not be accessed.";
		[LocalizedSetting]
		private static string lsAllAvailable = "All selections were available for backup.\n";
		[LocalizedSetting]
		private static string lsName = "Selection Check";
		[LocalizedSetting]
		private static string lsCheckHeading1 = "Location Selected";
		[LocalizedSetting]
		private static string lsCheckHeading2 = "Location Type";
		[LocalizedSetting]
		private static string lsCheckHeading3 = "Resource Available";
		[LocalizedSetting]
		private static string lsCheckPositive = "Yes";
		[LocalizedSetting]
		private static string lsCheckNegative = "No";

		#endregion

		#region Static Constructor

		/// <summary>
		/// Initializes static elements of the SelectionCheckSection class
		/// </summary>
		static SelectionCheckSection() { LocalizedSettings.Load( typeof ( SelectionCheckSection ) ); }

		#endregion

		#region Overrides

		/// <summary>
		/// Friendlier name for display in reports.
		/// </summary>
		public override string ShortName {
			get { return lsName; }
		}

		/// <summary>
		/// Format the backup performance information for a plaintext report.
		/// </summary>
		/// <returns>A plaintext representation of the backup performance information.</returns>
		public override string ToPlainText () {
			StringBuilder text = new StringBuilder();
			text.Append( TextMajorHeader( ShortName, Status ) );

			// Both lists empty means nothing was selected; this check runs before the unsuccessful
			// check so an empty job is not reported as all available.
			if (( SuccessfulList.Count == 0 ) &&
					( UnsuccessfulList.Count == 0 )) {
				text.Append( lsNoSelectionsToBackup );
			} else if (( UnsuccessfulList.Count > 0 )) {
				text.Append( TextMinorHeader( lsSelectionsCouldNotBeAccessed ) );
				foreach (string selection in UnsuccessfulList) {
					text.Append( selection + "\n" );
				}
			} else {
				// Reached only when every selection succeeded and at least one exists.
				text.Append( lsAllAvailable );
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
		/// Format the Backup Selections for an Xml report.
		/// </summary>
		/// <param name="writer">An XML writer</param>
		protected override void WriteSectionElements ( XmlTextWriter writer ) {
			foreach (string selection in completeList) {
				// A selection counts as available unless it appears in the unsuccessful list, so a
				// name listed in both lists is reported as unavailable.
				bool isAvailable = !unsuccessfulList.Contains( selection );
				// The type is always Unknown here, so the network branch below never runs and
				// every selection reports the localized Unknown type.
				DataType dataType = DataType.Unknown;
				string localizedDataType = LocalizedEnums.ToString( dataType );
				if (dataType == DataType.NetworkFiles) {
					localizedDataType += " - \\\\somewhere\\overtherainbow";
				}

				writer.WriteStartElement( "selection" );
				WritePropertyElement( writer, "location", selection );
				WritePropertyElement( writer, "type", localizedDataType );
				// Lower-cased so the XML carries "true" or "false" rather than "True" or "False".
				WritePropertyElement( writer, "isavailable", isAvailable.ToString().ToLower() );
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
