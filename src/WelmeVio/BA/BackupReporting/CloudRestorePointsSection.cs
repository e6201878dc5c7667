/*
 * Restore-points section for cloud media: each entry in contents writes its own XML elements. The
 * section's attributes add a message with the number of backups, and that message switches to a
 * warning wording when any entry reports a warning.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Windows.Forms;

#region WelmeVio

using WelmeVio.BA.Images;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Activities;
using WelmeVio.Settings;
using WelmeVio.Text;

#endregion

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_useage.jpg")]
	[ClassSetting(ClassSectionType.Internal)]
	public class CloudRestorePointsSection : MediaUsageSection
	{
		[LocalizedSetting]
		private static string lsShortName_Contents;
		[LocalizedSetting]
		private static string lsShowHideAll;
		[LocalizedSetting]
		private static string lsBackupsNewestBackup;
		[LocalizedSetting]
		private static string lsBackupsOldestBackup;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsNumBackupsAvailableMessageFormat;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsNumBackupsAvailableMessageWarningFormat;

		/// <summary>
		/// English defaults are assigned before LocalizedSettings.Load runs; the message formats
		/// take the backup count as {0}.
		/// </summary>
		static CloudRestorePointsSection()
		{
			lsShortName_Contents = "Backups (Restore Points)";
			lsShowHideAll = "Show/hide all";
			lsBackupsNewestBackup = "Newest backup";
			lsBackupsOldestBackup = "Oldest backup";
			lsNumBackupsAvailableMessageFormat = "{0} backups available on this medium.";
			lsNumBackupsAvailableMessageWarningFormat =
				"{0} backups available on this medium (Backups marked with * are only recoverable via Discover Backups).";

			LocalizedSettings.Load(typeof(CloudRestorePointsSection));
		}

		public CloudRestorePointsSection()
		{
			
		}

		public CloudRestorePointsSection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Each entry writes its own elements and receives this section as context.
		/// </summary>
		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			foreach (Content content in contents)
			{
				content.WriteSectionElements(writer, this);
			}
		}

		/// <summary>
		/// The base attributes are written first. A null list counts as zero backups. If a
		/// non-Content entry breaks the cast, the failure is logged, the warning flag stays false,
		/// and the plain message is still written with the full count; for example, five entries
		/// with one warning give "5 backups available on this medium (Backups marked with * ...)".
		/// </summary>
		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);

			var contentsSafe = contents ?? new ArrayList();
			int numContents = contentsSafe.Count;
			bool anyContentsHaveWarnings = false;
			try
			{
				anyContentsHaveWarnings = contentsSafe.Cast<Content>().Any(c => c.HasWarning);
			}
			catch (InvalidCastException ex)
			{
				EventLog.LogError(ErrorLevel.Major, "CloudRestorePointsSection", string.Empty, string.Format(
					"{0} contains non-Content entries.", nameof(contentsSafe)), ex);
			}
			string messageFormat = (anyContentsHaveWarnings) ? lsNumBackupsAvailableMessageWarningFormat : lsNumBackupsAvailableMessageFormat;
			writer.WriteAttributeString("numbackupsavailablemessage", String.Format(messageFormat, numContents));
		}
	}
}
