/*
 * Reports the outcome of deleting old backups. In plain text, the successful and failed entries
 * from the inherited lists appear under their own headings, and a single line replaces both when
 * neither list has entries. FinaliseReport adds a minor warning when any deletion failed, so it
 * must run after the lists are filled.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.XPath;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.CS_SECTION)]
	[SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_backupselections.jpg")]
	[Serializable]
	public class DeleteOldBackupsSection : GenericListSection, IFinaliseReport
	{
		#region member variables
		[LocalizedSetting] private static string lsDeleted = "The following backups were successfully deleted";
		[LocalizedSetting] private static string lsNotDeleted = "The following backups could not be deleted";
		[LocalizedSetting] private static string lsNoBackupsToDelete = "No backups were scheduled for deletion";
		[LocalizedSetting] private static string lsNone = "(none)";
		[LocalizedSetting] private static string lsShortName = "Delete Old Backups";

		[LocalizedSetting] private static string lsBackupTableHeading1 = "Backups";
		[LocalizedSetting] private static string lsBackupTableHeading2 = "Report";
		[LocalizedSetting] private static string lsBackupTableRow1 = "Successfully deleted";
		[LocalizedSetting] private static string lsBackupTableRow2 = "Backups that were deleted:";
		[LocalizedSetting] private static string lsBackupTableRow3 = "Not deleted";
		[LocalizedSetting] private static string lsBackupTableRow4 = "Backups that could not be deleted:";
		[LocalizedSetting] private static string lsBackupTableRowValueNone = "(none)";

		/// <summary>
		/// Stored as a setting and filled from ShortName at construction, so a deserialized section
		/// keeps the header text it had when it was saved.
		/// </summary>
		[Setting] private string lsSectionHeader;
		#endregion

		// constructors

		public DeleteOldBackupsSection()
		{
			lsSectionHeader = ShortName;
		}
		
		public DeleteOldBackupsSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		// properties
		public override string ShortName
		{
			get { return lsShortName; }
		}
	
		//
		// ToPlainText methods and supporting member methods
		//

		public override string ToPlainText()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(TextMajorHeader(lsSectionHeader, Status));

			// if there were no backups to delete, report that
			if (SuccessfulList.Count == 0 && UnsuccessfulList.Count == 0)
			{
				// This line replaces both headings only when both lists are empty.
				sb.Append(lsNoBackupsToDelete);
			}
			else
			{
				sb.Append(TextMinorHeader(lsDeleted));

				// When only one list is empty, that list still gets its heading followed by
				// "(none)".
				if (SuccessfulList.Count == 0)
					sb.Append(lsNone + "\n");
				else foreach (string deleteResult in SuccessfulList)
						sb.Append(deleteResult + "\n");


				sb.Append(TextMinorHeader(lsNotDeleted));

				if (UnsuccessfulList.Count == 0)
					sb.Append(lsNone + "\n");
				else foreach (string deleteResult in UnsuccessfulList)
						sb.Append(deleteResult + "\n");
			}

			sb.Append(TextSmallBreak());

			return sb.ToString();
		}

		public override string ToSmallSummary()
		{
			return "To do";
		}

		//
		// IFinaliseReport interface implementation member methods
		//

		public void FinaliseReport()
		{
			// Checks the inherited unsuccessfulList field directly; a single warning covers any
			// number of failures.
			if (unsuccessfulList.Count > 0)
				AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.DELETE_OLD_BACKUP_FAILED, "", GetType().Name));
		}
	}
}
