/*
 * Collects the results of one cloud backup into a persisted section. The AddStatisticsToLog
 * overloads and the exception and lifecycle helpers each store counters or immutability details in
 * fields and append formatted lines to Log through AddLineToLog. The stored fields are then read
 * back through the IKnows* properties, GenerateStatistics and the destination size properties. Log
 * is rendered as plain text under a header and written to XML with error highlighting.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.Images;
using WelmeVio.BA.Statistics;
using WelmeVio.Globalization;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Statistics;
using WelmeVio.Text;
using Newtonsoft.Json;
using WelmeVio.Threading;
using WelmeVio.Logging;
using WelmeVio.BA.Properties;
using WelmeVio.Core;
using WelmeVio.IO;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// The section counts as empty when Log is null, empty or only whitespace, so appending even a
	/// single non-blank line makes it non-empty.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Internal)]
	public class CloudCitySection : GenericLogSection, IKnowsNumberOfFiles, IKnowsDataSize, IKnowsDataTransferred, IKnowsBytesChanged,
		IBackupEngineSection, IKnowsAllBackupsSizeOnMedium, IKnowsDestinationUsedSpace
	{
		[LocalizedSetting]
		private static string lsShortName;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsContainerName;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsBackupsProtectedByCloudImmutability;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsImmutabilityType;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsRetentionPeriodExpiresOn;
		[LocalizedSetting]
		private static string lsYes;
		[LocalizedSetting]
		private static string lsNo;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsStartTime;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsEndTime;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsTotalFiles;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsTotalSizeOfFiles;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsFilesChanged;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsSizeOfNewOrChangedFiles;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsSizeOfChunksUploadedCompressed;
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsEffectiveCompressionRatio;

		[LocalizedSetting]
		private static string lsLifecyclesNotConfigured;

		[LocalizedSetting]
		private static string lsLogTableHeading;

		/// <summary>
		/// These four counters are filled only by AddStatisticsToLog(ICloudStats); until then they
		/// stay 0.
		/// </summary>
		[Setting]
		private long numberOfFiles;
		[Setting]
		private long dataProcessed;
		[Setting]
		private long actualTransferredSize;
		[Setting]
		private long newOrChangedSize;
		[Setting]
		private bool isImmutabilityEnabled;
		[Setting]
		private string immutabilityType;
		/// <summary>
		/// Whole days until the retention period ends, rounded down; null when the stats carry no
		/// expiry date.
		/// </summary>
		[Setting]
		private int? daysToLockExpiry;
		/// <summary>
		/// Snapshot of the request statistics; stays null until
		/// AddStatisticsToLog(ICloudLimiterRequestsStats) gets a non-null argument.
		/// </summary>
		[Setting]
		private CloudLimiterRequestsStatsSettings requestsStats;
		/// <summary>
		/// This and destinationUsedSpace are set only through SetDestinationSizeStats.
		/// </summary>
		[Setting]
		private long allBackupsSizeOnMedium;
		[Setting]
		private long destinationUsedSpace;

		public CloudCitySection()
		{
		}

		public CloudCitySection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Each format string takes one argument; the compression ratio uses N2, so 3.456 prints as
		/// 3.46.
		/// </summary>
		static CloudCitySection()
		{
			lsShortName = "Cloud";
			lsContainerName = "Container name: {0}";
			lsBackupsProtectedByCloudImmutability = "Backups protected by Cloud Immutability: {0}";
			lsImmutabilityType = "Immutability type: {0}";
			lsRetentionPeriodExpiresOn = "Retention period expires on: {0}";
			lsYes = "Yes";
			lsNo = "No";
			lsStartTime = "Start time: {0}";
			lsEndTime = "End time: {0}";
			lsTotalFiles = "Total files: {0}";
			lsTotalSizeOfFiles = "Total size of files: {0}";
			lsFilesChanged = "Files new or changed: {0}";
			lsSizeOfNewOrChangedFiles = "Size of new or changed files: {0}";
			lsSizeOfChunksUploadedCompressed = "Size of chunks uploaded (compressed): {0}";
			lsEffectiveCompressionRatio = "Effective compression ratio: {0:N2}";
			lsLifecyclesNotConfigured = "Please ensure that object lifecycles are not configured against the backup container, as this test could not be completed by PrineRex.";
			lsLogTableHeading = "Cloud backup log";

			LocalizedSettings.Load(typeof(CloudCitySection));
		}

		public long NumberOFFiles
		{
			get { return numberOfFiles; }
		}

		public long DataSize
		{
			get { return dataProcessed; }
		}

		public long DataTransferred
		{
			get { return actualTransferredSize; }
		}

		public long BytesChanged
		{
			get { return newOrChangedSize; }
		}

		/// <summary>
		/// Bundles whatever the object-lock and request-stats calls last stored; with neither
		/// called it carries false, null, null and null.
		/// </summary>
		public BackupEngineStats GenerateStatistics()
		{
			return new BackupEngineStats(isImmutabilityEnabled, immutabilityType, daysToLockExpiry, requestsStats);
		}

		public override string ShortName
		{
			get
			{
				return lsShortName;
			}
		}

		public override bool IsSectionEmpty
		{
			get { return String.IsNullOrWhiteSpace(Log); }
		}

		public override string ToPlainText()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(TextMajorHeader(lsShortName, Status))
			  .Append(Log)
			  .Append(TextSmallBreak());

			return sb.ToString();
		}

		/// <summary>
		/// Casts the counters to long, then appends a blank separator line and one line per figure,
		/// with the start and end times converted to local time.
		/// </summary>
		public void AddStatisticsToLog(ICloudStats stats)
		{
			numberOfFiles = (long)stats.FilesProcessed;
			dataProcessed = (long)stats.BytesProcessed;
			actualTransferredSize = (long)stats.ActualTransferredSize;
			newOrChangedSize = (long)stats.NewOrChangedSize;

			AddLineToLog("");
			AddLineToLog(String.Format(lsStartTime, stats.StartTime.ToLocalTime()));
			AddLineToLog(String.Format(lsEndTime, stats.EndTime.ToLocalTime()));
			AddLineToLog(String.Format(lsTotalFiles, stats.FilesProcessed));
			AddLineToLog(String.Format(lsTotalSizeOfFiles, SimpleByteSizeFormatter.FormatSize(stats.BytesProcessed)));
			AddLineToLog(String.Format(lsFilesChanged, stats.NewOrChangedFiles));
			AddLineToLog(String.Format(lsSizeOfNewOrChangedFiles, SimpleByteSizeFormatter.FormatSize(stats.NewOrChangedSize)));
			AddLineToLog(String.Format(lsSizeOfChunksUploadedCompressed, SimpleByteSizeFormatter.FormatSize(stats.ActualTransferredSize)));
			
			// The ratio is written only when something was uploaded, so there is no division by
			// zero, and it is held at a minimum of 1.0. For example, 300 MB changed and 100 MB
			// uploaded gives 3.00, while 50 MB changed and 100 MB uploaded gives 1.00.
			if (stats.ActualTransferredSize > 0)
			{
				double compressionRatio = Math.Max(((double)stats.NewOrChangedSize) / stats.ActualTransferredSize, 1.0d);
				AddLineToLog(String.Format(lsEffectiveCompressionRatio, compressionRatio));
			}
		}

		/// <summary>
		/// A null argument is ignored; otherwise the stats' text form is appended and a snapshot is
		/// kept for GenerateStatistics.
		/// </summary>
		public void AddStatisticsToLog(ICloudLimiterRequestsStats stats)
		{
			if (stats == null)
			{
				return;
			}
			AddLineToLog(stats.ToString());
			requestsStats = new CloudLimiterRequestsStatsSettings(stats);
		}

		public void AddStatisticsToLog(ICloudObjectLockStats stats)
		{
			if (stats == null)
			{
				return;
			}

			isImmutabilityEnabled = stats.IsImmutabilityEnabled;
			immutabilityType = stats.ImmutabilityType;
			// Floor of the days between the expiry and now. For example, 2.7 days ahead gives 2,
			// and an expiry 0.3 days past gives -1.
			daysToLockExpiry = stats.RetentionPeriodExpiresOn.HasValue
				? (int)Math.Floor(DateTimeEx.SafeSubtract(stats.RetentionPeriodExpiresOn.Value, DateTimeEx.Now).TotalDays)
				: null as int?;

			AddLineToLog("");
			AddLineToLog(string.Format(lsContainerName, stats.ContainerName));
			AddLineToLog(string.Format(lsBackupsProtectedByCloudImmutability, stats.IsImmutabilityEnabled ? lsYes : lsNo));
			// The type and expiry lines appear only when immutability is enabled; the expiry uses
			// the default formatting of the nullable date.
			if (stats.IsImmutabilityEnabled)
			{
				AddLineToLog(string.Format(lsImmutabilityType, stats.ImmutabilityType));
				AddLineToLog(string.Format(lsRetentionPeriodExpiresOn, stats.RetentionPeriodExpiresOn));
			}
		}


		/// <summary>
		/// Records the condition, appends a line such as "BA1234 description - info" followed by
		/// blank lines, and logs the exception at Warning level.
		/// </summary>
		public void AddCachedBackupException(Exception exception, BackupCondition condition)
		{
			AddCachedBackupCondition(condition);

			AddLineToLog(String.Format("BA{0} {1} - {2}\n\n", (int)condition.Code, condition.Description, condition.AdditionalInfo));

			LogError(ErrorLevel.Warning, "", "Cloud Exception", exception);
		}

		public void AddLifecyclesNotConfiguredToLog()
		{
			AddLineToLog("");
			AddLineToLog(lsLifecyclesNotConfigured);
		}

		/// <summary>
		/// Rebuilds the whole Log string on each call and ends every line with a newline; a null
		/// Log formats as empty, so the first line has nothing before it.
		/// </summary>
		public void AddLineToLog(string logLine)
		{
			Log = string.Format("{0}{1}\n", Log, logLine);
		}

		/// <summary>
		/// The XML carries the log only, passed through HtmlMarkupLogHighlightingErrors.
		/// </summary>
		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			WritePropertyElement(writer, "log", HtmlMarkupLogHighlightingErrors(Log));
		}

		#region IBackupEngineSection Members

		public long AllBackupsSizeOnMedium
		{
			get { return allBackupsSizeOnMedium; }
		}

		public long DestinationUsedSpace
		{
			get { return destinationUsedSpace; }
		}

		/// <summary>
		/// Both values are replaced together; nothing else in the section updates them.
		/// </summary>
		public void SetDestinationSizeStats(long allBackupsSize, long destinationUsed)
		{
			allBackupsSizeOnMedium = allBackupsSize;
			destinationUsedSpace = destinationUsed;
		}

		#endregion
	}
}
