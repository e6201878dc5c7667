/*
 * Collects an rsync run's output into a report section. Each line fed to AddLine is kept verbatim
 * in the original log and scanned for rsync's summary statistics, whose numbers are added to
 * running counters. FinaliseLog then writes a summary of those counters into the section log, with
 * byte sizes formatted and a speedup factor, so it belongs after the last AddLine. Calling it
 * twice appends the summary twice. The counters also feed the data-size, changed-bytes, file-count
 * and transfer properties, and the XML output carries both the raw log and the summary log.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.Core;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Text.CStyleExpressions;


namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
    [ClassSetting(ClassSectionType.BACKUP_ENGINE_NTBACKUP)]
	public class RsyncSection : GenericLogSection, IKnowsDataTransferred, IKnowsBytesChanged, IKnowsNumberOfFiles, IKnowsDataSize
	{
		[LocalizedSetting]
		static string lsShortName = "Rsync";
		[LocalizedSetting]
		static string lsSectionHeader = "Rsync Report";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsFilesBackedUp = "Files backed up: {0}";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsDataBackedUp = "Data backed up: {0}";
		[LocalizedSetting]
		static string lsBandwithEfficiencyReport = "Bandwidth efficiency report:";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsFilesTransferred = "\tFiles and directory lists transferred: {0}";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsSizeOfChangedFiles = "\tSize of changed files: {0}";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsTotalBytesSent = "\tTotal bytes sent: {0}";
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsTotalBytesReceived = "\tTotal bytes received: {0}";
		/// <summary>
		/// {0:F2} rounds the speedup factor to two decimals, so a factor of 20 prints as 20.00.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification]
		static string lsSpeedupFactor = "\tSpeedup factor: {0:F2}";
		[LocalizedSetting]
        static string lsRsyncLogFile = "Rsync Log File";
		[LocalizedSetting]
		static string lsRsyncStatistics = "Rsync Statistics";
		[LocalizedSetting]
        static string lsRsync = "Log File\tRsync Log File";
		[LocalizedSetting]
		static string lsLinkToLogFile = "View the original log file.";
		/*Numbers pulled out of the log*/

		[SettingAttribute]
		private ulong numberOfFiles = 0;
		[SettingAttribute]
		private ulong numberOfFilesTransferred = 0;
		[SettingAttribute]
		private ulong totalFileSize = 0;
		[SettingAttribute]
		private ulong totalTransferredFileSize = 0;
		[SettingAttribute]
		private ulong literalData = 0;
		[SettingAttribute]
		private ulong matchedData = 0;
		[SettingAttribute]
		private ulong fileListSize = 0;
		[SettingAttribute]
		private ulong totalBytesSent = 0;
		[SettingAttribute]
		private ulong totalBytesReceived = 0;
		[SettingAttribute]
		private string dedupVolumesBackupNonOptimised = string.Empty;
		/*Log strings*/

        [NonSetting]
        private readonly CStyleEx numberOfFilesPattern = new CStyleEx("Number of files: %d");
        [NonSetting]
        private readonly CStyleEx numberOfFilesTransferredPattern = new CStyleEx("Number of files transferred: %d");
        [NonSetting]
        private readonly CStyleEx totalFileSizePattern = new CStyleEx("Total file size: %d bytes");
        [NonSetting]
        private readonly CStyleEx totalTransferredFileSizePattern = new CStyleEx("Total transferred file size: %d bytes");
        [NonSetting]
        private readonly CStyleEx literalDataPattern = new CStyleEx("Literal data: %d bytes");
        [NonSetting]
        private readonly CStyleEx matchedDataPattern = new CStyleEx("Matched data: %d bytes");
        [NonSetting]
        private readonly CStyleEx fileListSizePattern = new CStyleEx("File list size: %d");
        /// <summary>
        /// Patterns without %d only recognise a line; matching them changes no counter.
        /// </summary>
        [NonSetting]
        private readonly CStyleEx fileListGenerationTimePattern = new CStyleEx("File list generation time:");
        [NonSetting]
        private readonly CStyleEx fileListTransferTimePattern = new CStyleEx("File list transfer time:");
        [NonSetting]
        private readonly CStyleEx totalBytesSentPattern = new CStyleEx("Total bytes sent: %d");
        [NonSetting]
        private readonly CStyleEx totalBytesReceivedPattern = new CStyleEx("Total bytes received: %d");
        [NonSetting]
        private readonly CStyleEx sentReceivedPattern = new CStyleEx("sent %d bytes");
        [NonSetting]
        private readonly CStyleEx totalSizeSpeedupPattern = new CStyleEx("total size is %d");
        /// <summary>
        /// This pattern is applied to text another pattern already matched, to pull out just its
        /// digits for parsing.
        /// </summary>
        [NonSetting]
        private readonly CStyleEx matchDecimalInt = new CStyleEx("%d");
        /// <summary>
        /// Holds every line passed to AddLine, each ending in "\n"; it is written HTML-encoded as
        /// the originallog element.
        /// </summary>
        [SettingAttribute]
        private string originalLog = string.Empty;

		static RsyncSection()
		{
			LocalizedSettings.Load(typeof(RsyncSection));
		}

		public RsyncSection()
		{
		}

		public RsyncSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		/// <summary>
		/// Builds a ", "-separated list of volumes; it is written as an attribute only when
		/// non-blank.
		/// </summary>
		public void AddDedupBackupNonOptimisedVolume(string volume)
		{
			dedupVolumesBackupNonOptimised += string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised) ? "" : ", ";
			dedupVolumesBackupNonOptimised += volume;
		}

		public string OriginalLog
		{
			get { return originalLog; }
			set { originalLog = value; }
		}

		public override string ShortName
		{
			get { return lsShortName; }
		}

		/// <summary>
		/// add a line to the log
		/// </summary>
		/// <param name="logLine"></param>
		public void AddLine(string logLine)
		{
			// The line is scanned before it is stored. The scan result does not decide storage, so
			// every line is kept whether or not it held a statistic.
			processLine(logLine);
			AddOriginalLogLine(logLine);
		}

		/// <summary>
		/// add a line to the log (not pointing out errors etc.)
		/// </summary>
		/// <param name="logLine"></param>
		private void AddLineRaw(string logLine)
		{
			// In this class only FinaliseLog calls this, so the section log receives the summary
			// rather than the raw rsync output.
			this.Log = this.Log + logLine + "\n";
		}

		private void AddOriginalLogLine(string logLine)
		{
			this.originalLog = this.originalLog + logLine + "\n";
		}

		private bool processLine(string logLine)
		{
			// Patterns are tried in order, and || stops at the first that matches, so a line
			// updates at most one counter. The result is true when some pattern recognised the
			// line.
			return matchUlong(numberOfFilesPattern, logLine, ref numberOfFiles) ||
				matchUlong(numberOfFilesTransferredPattern, logLine, ref numberOfFilesTransferred) ||
				matchUlong(totalFileSizePattern, logLine, ref totalFileSize) ||
				matchUlong(totalTransferredFileSizePattern, logLine, ref totalTransferredFileSize) ||
				matchUlong(literalDataPattern, logLine, ref literalData) ||
				matchUlong(matchedDataPattern, logLine, ref matchedData) ||
				matchUlong(fileListSizePattern, logLine, ref fileListSize) ||
				match(fileListGenerationTimePattern, logLine) ||
				match(fileListTransferTimePattern, logLine) ||
				matchUlong(totalBytesSentPattern, logLine, ref totalBytesSent) ||
				matchUlong(totalBytesReceivedPattern, logLine, ref totalBytesReceived) ||
				match(sentReceivedPattern, logLine) ||
				match(totalSizeSpeedupPattern, logLine);
		}

		private bool matchUlong(CStyleEx p, string s, ref ulong n)
		{
			// A null match means the pattern did not apply; returning false lets processLine try
			// the next pattern.
			CStyleMatch m = p.Match( s );
			if (m == null)
			{
				return false;
			}
			try
			{
				// Digits are pulled from the matched text and added to the counter, so repeated
				// lines sum: "Number of files: 120" then "Number of files: 30" leave numberOfFiles
				// at 150. A failed parse or a missing digit match throws inside the try and counts
				// as no match, leaving n unchanged.
				CStyleMatch decimalMatch = matchDecimalInt.Match(m.Value);
				n += ulong.Parse(decimalMatch.Value);
			}
			catch
			{
				return false;
			}
			return true;
		}

		private bool match(CStyleEx p, string s)
		{
			CStyleMatch m = p.Match(s);
			return m != null;
		}

		/// <summary>
		/// Adds some final summary's to the log file
		/// </summary>
		public void FinaliseLog()
		{
			// Blank lines separate the totals from the bandwidth block. Sizes pass through
			// SimpleByteSizeFormatter, while counts are shown raw.
			AddLineRaw("");
			AddLineRaw(string.Format(lsFilesBackedUp, numberOfFiles));
			AddLineRaw(string.Format(lsDataBackedUp, SimpleByteSizeFormatter.FormatSize(totalFileSize)));
			AddLineRaw("");
			AddLineRaw(lsBandwithEfficiencyReport);
			AddLineRaw(string.Format(lsFilesTransferred, numberOfFilesTransferred));
			AddLineRaw(string.Format(lsSizeOfChangedFiles, SimpleByteSizeFormatter.FormatSize(totalTransferredFileSize)));
			AddLineRaw(string.Format(lsTotalBytesSent, SimpleByteSizeFormatter.FormatSize(totalBytesSent)));
			AddLineRaw(string.Format(lsTotalBytesReceived, SimpleByteSizeFormatter.FormatSize(totalBytesReceived)));
			// This step is skipped when nothing was sent or received, which avoids dividing by
			// zero. For example, 1,000,000 bytes in total with 40,000 sent and 10,000 received
			// gives 1,000,000 / 50,000 = 20.00.
			if (DataTransferred != 0)
			{
				double speedupFactor = ((double)totalFileSize / DataTransferred);
				AddLineRaw(string.Format(lsSpeedupFactor, speedupFactor));
			}
		}

		public override string ToPlainText()
		{
			StringBuilder text = new StringBuilder();

			text.AppendFormat(
				TextMajorHeader(lsSectionHeader, Status));
			text.Append(Log);
			text.Append(TextSmallBreak());


			return text.ToString();
		}

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// The raw output is only HTML-encoded, while the summary log goes through error
			// highlighting.
			WritePropertyElement(writer, "originallog", BackupReportSection.HTMLEncode(this.OriginalLog,true));
			WritePropertyElement(writer, "log", HtmlMarkupLogHighlightingErrors(Log));
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);
			if (!string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised))
			{
				writer.WriteAttributeString("dedupVolumesBackupNonOptimised", dedupVolumesBackupNonOptimised);
			}
		}

		public long DataTransferred
		{
			get
			{
				// The sum of bytes sent and received, cast from ulong to long.
				return (long)(totalBytesReceived + totalBytesSent);
			}
		}

		public long NumberOFFiles
		{
			get
			{
				return (long)(numberOfFiles);
			}
		}

		public long DataSize
		{
			get
			{
				return (long)(totalFileSize);
			}
		}

		public long BytesChanged
		{
			// Comes from the "Total transferred file size" lines, summed over the run.
			get
			{
				return (long)(totalTransferredFileSize);
			}
		}

	}
}
