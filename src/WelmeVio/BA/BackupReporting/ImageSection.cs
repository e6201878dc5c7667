/*
 * Holds the drive image part of a backup report: a start time, the image log, and flags for index
 * recreation, encryption driver, protection and deduplicated volumes. It renders these as plain
 * text, and its overrides of WriteSectionAttributes and WriteSectionElements supply the XML form.
 * Callers fill the fields through the setters and the two dedup Add methods. An unset start time,
 * still DateTime.MinValue, is skipped in both outputs, and together with a blank log it marks the
 * section empty. GenerateStatistics exposes the two index flags only when at least one was set.
 */
using System;
using System.Linq;
using System.Text;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.Core;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.BA.Notifications;
using WelmeVio.Core;
using WelmeVio.BA.Statistics;


namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSettingAttribute(ClassSectionType.BACKUP_ENGINE_NTBACKUP)]
	public class ImageSection : GenericLogSection, IBackupEngineSection
	{
		[LocalizedSetting]
		static string lsShortName = "Drive Image";
		[LocalizedSetting]
		static string lsSectionHeader = "Drive Image Report";
		[LocalizedSetting]
		static string lsStartTime = "Start time:";
		[LocalizedSetting]
		static string lsImageLog = "Image Log";
		[LocalizedSetting]
		static string lsSPMProtectionEnabled = "Protection Enabled";
		
		/// <summary>
		/// Null means no value was recorded for this flag; GenerateStatistics treats both being
		/// null as having no statistics.
		/// </summary>
		[SettingAttribute]
		private bool? _reCreateIndexQuickOneTime = null;
		[SettingAttribute]
		private bool? _reCreateIndexOneTime = null;
		[SettingAttribute]
		private string encryptionDriverVersion;
		[SettingAttribute]
		private DateTime startDateTime;
		[SettingAttribute]
		private bool spmEnabledOnBackupTarget;
		[SettingAttribute]
		private string spmHandlingSetting;
		[SettingAttribute]
		private string dedupVolumesBackupOptimised = string.Empty;
		[SettingAttribute]
		private string dedupVolumesBackupNonOptimised = string.Empty;

		/// <summary>
		/// Loads the localized values of the ls strings for this type once, before any instance
		/// renders text.
		/// </summary>
		static ImageSection()
		{
			LocalizedSettings.Load(typeof(ImageSection));
		}

		public ImageSection()
		{
		}

		public ImageSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public bool? ReCreateIndexQuickOneTime
		{
			get { return _reCreateIndexQuickOneTime; }
			set { _reCreateIndexQuickOneTime = value; }
		}

		public bool? ReCreateIndexOneTime
		{
			get { return _reCreateIndexOneTime; }
			set { _reCreateIndexOneTime = value; }
		}

		public string EncryptionDriverVersion
		{
			get { return encryptionDriverVersion; }
			set { encryptionDriverVersion = value; }
		}

		public bool SPMEnabledOnBackupTarget
		{
			get { return spmEnabledOnBackupTarget; }
			set { spmEnabledOnBackupTarget = value; }
		}

		public string SPMHandlingSetting
		{
			get { return spmHandlingSetting; }
			set { spmHandlingSetting = value; }
		}

		public string DedupVolumesRestoreNonOptimised
		{
			get { return dedupVolumesBackupNonOptimised; }
		}

		public DateTime StartDateTime
		{
			get { return startDateTime; }
			set
			{
				startDateTime = value;
			}
		}

		public override string ShortName
		{
			get { return lsShortName; }
		}

		public override bool IsSectionEmpty
		{
			// The section is empty only when the start time was never set and the log is null,
			// empty or whitespace.
			get { return startDateTime == DateTime.MinValue && string.IsNullOrWhiteSpace(Log); }
		}

		public void AddDedupBackupOptimisedVolume(string volume)
		{
			// The ", " separator is added only after a non-blank list, so adding C: then D: gives
			// "C:, D:". A list holding only whitespace gets no separator.
			dedupVolumesBackupOptimised += string.IsNullOrWhiteSpace(dedupVolumesBackupOptimised) ? "" : ", ";
			dedupVolumesBackupOptimised += volume;
		}

		public void AddDedupBackupNonOptimisedVolume(string volume)
		{
			dedupVolumesBackupNonOptimised += string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised) ? "" : ", ";
			dedupVolumesBackupNonOptimised += volume;
		}

		public override string ToPlainText()
		{
			StringBuilder text = new StringBuilder();

			text.AppendFormat(
				TextMajorHeader(lsSectionHeader, Status));

			if (startDateTime != DateTime.MinValue)
			{
				// The start time is shown in local time, formatted by Notification and
				// HTML-encoded even in this plain text form.
				string startString = string.Format("{0} {1}", lsStartTime,
											   BackupReportSection.HTMLEncode(Notification.GetDateTimeString(startDateTime.ToLocalTime()),true));
				text.Append(startString);
				text.Append(TextSmallBreak());
			}

			text.Append(Log);
			text.Append(TextSmallBreak());


			return text.ToString();
		}

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			if (startDateTime != DateTime.MinValue)
			{
				string startString = string.Format("<p><b>{0}</b> {1}</p>", lsStartTime,
											   BackupReportSection.HTMLEncode(Notification.GetDateTimeString(startDateTime.ToLocalTime()),true));
				WritePropertyElement(writer, "startDateTime", startString);
			}
			else
			{
				// With no start time the element is still written, with empty content.
				WritePropertyElement(writer, "startDateTime", string.Empty);
			}
			WritePropertyElement(writer, "log", HtmlMarkupLogHighlightingErrors(Log));
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);
			// SPM state is written as "1" or "0". The dedup lists are written only when they hold
			// non-blank text, so a missing attribute means no volumes were added.
			writer.WriteAttributeString("spmenabled", SPMEnabledOnBackupTarget ? "1" : "0");
			writer.WriteAttributeString("spmhandlingsetting", SPMHandlingSetting);
			if (!string.IsNullOrWhiteSpace(dedupVolumesBackupOptimised))
			{
				writer.WriteAttributeString("dedupVolumesBackupOptimised", dedupVolumesBackupOptimised);
			}
			if (!string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised))
			{
				writer.WriteAttributeString("dedupVolumesBackupNonOptimised", dedupVolumesBackupNonOptimised);
			}
		}

		public BackupEngineStats GenerateStatistics()
		{
			// Returns null when neither index flag was set, so statistics exist only when at least
			// one flag was recorded.
			if (_reCreateIndexQuickOneTime.HasValue || _reCreateIndexOneTime.HasValue)
			{
				return new BackupEngineStats(_reCreateIndexQuickOneTime, _reCreateIndexOneTime);
			}
			return null;
		}
	}
}
