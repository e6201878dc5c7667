/*
 * Builds the HTML report section for a test restore of a backup. ReportBackupVerificationResult
 * takes a BackupVerificationResult and the catalogue of the backup job it tested, and turns them
 * into a summary table and a list of failed files grouped by error code, both appended through
 * LogBuilder. AddException appends exception text directly onto Log, and WriteSectionElements
 * later writes the accumulated Log out as the section's "log" element. The byte count passed to
 * SetTotalBytesProcessed is kept in a setting field and exposed as DataSize. Captions are static
 * fields that the static constructor loads with their localized values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Linq;
using WelmeVio.Settings;
using WelmeVio.Config;
using WelmeVio.Text;
using WelmeVio.Globalization;
using WelmeVio.FileCatalogue;
using WelmeVio.Windows.Forms;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Properties;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable,
    ClassSetting(ClassSectionType.Setting)]
    public class BackupVerificationSection : GenericLogSection, IKnowsDataSize
    {
        [LocalizedSetting()] static string lsShortName = "Test restore";

        [LocalizedSetting()] internal static string lsBackupInfoHeading = "Backup tested";
        [LocalizedSetting()] internal static string lsJobNameCaption = "Job";
        [LocalizedSetting()] internal static string lsJobLabelCaption = "Label";
        [LocalizedSetting()] internal static string lsJobStartTimeCaption = "Start time";

        [LocalizedSetting()] internal static string lsTestResultHeading = "Test Result";
        [LocalizedSetting()] internal static string lsResultDetailsFilesPassedIntegrityTestCaption = "Files passed reading & integrity test";
        [LocalizedSetting()] internal static string lsResultDetailsFilesPassedReadTestCaption = "Files passed reading test only";
        [LocalizedSetting()] internal static string lsResultDetailsFilesPassedReadTestShortCaption = "Files passed reading test";
        [LocalizedSetting()] internal static string lsResultDetailsFilesReadExplanation = "no integrity data available";
        [LocalizedSetting()] internal static string lsResultDetailsFailedItemsCountCaption = "Files that failed testing";
        [LocalizedSetting()] internal static string lsResultDetailsTotalFiles = "Total files tested";

        [LocalizedSetting()] internal static string lsDetailsHeading = "Details";
        [LocalizedSetting()] internal static string lsErrors = "error(s)";

        /// <summary>
        /// The {0} placeholder takes the expected hash and is filled by StringHelper.FormatWith
        /// when hash-mismatch details are written.
        /// </summary>
        [LocalizedSetting()]
        [LocalizedSettingVerification(LocalizedSettingVerificationMethod.Uncounted)]
        internal static string lsExpectedChecksum = "Expected checksum: {0}";

        [LocalizedSetting()]
        [LocalizedSettingVerification(LocalizedSettingVerificationMethod.Uncounted)]
        internal static string lsActualChecksum = "Actual checksum: {0}";

        [LocalizedSetting()] internal static string lsNotAvailable = "<not available>";

        [LocalizedSetting()] private static string lsLogTableHeading = "Test restore log";

        static BackupVerificationSection()
        {
            // Runs once for the type, before the first instance is used, so the [LocalizedSetting]
            // captions are loaded before any report text is built from them.
            LocalizedSettings.Load(typeof(BackupVerificationSection));
        }

        /// <summary>
        /// Stays 0 until SetTotalBytesProcessed is called, and DataSize returns it unchanged.
        /// </summary>
        [Setting] private long totalBytesProcessed = 0;

        public BackupVerificationSection()
        {
            BackupReportSection.MaxLineLength = 160; // Set backup report lines to wrap at 160 charactes
            // AddException passes this flag to HTMLEncode when it writes exception text into a
            // <pre> block.
            encodeLineEndings = false;
            status = BackupReportStatus.Success;
        }

        /// <summary>
        /// Deserialization constructor, which adds nothing to what the base constructor restores.
        /// </summary>
        public BackupVerificationSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // The section's whole output is the Log text, written as a single "log" property
            // element.
            BackupReportSection.WritePropertyElement(writer, "log", Log);
        }

        #region IKnowsDataSize Members

        public long DataSize
        {
            get
            {
                return totalBytesProcessed;
            }
        }

        #endregion

        public void SetTotalBytesProcessed(long value) { totalBytesProcessed = value; }

        /// <summary>
        /// Records the exception in two ways. It adds a condition that carries only the message and
        /// source, and it appends the full ToString text (type, message and stack trace) to Log,
        /// wrapped by ForceWrap and HTML-encoded inside &lt;pre&gt;. A null exception throws at the
        /// first dereference.
        /// </summary>
        public override void AddException(BackupConditionEnum backupConditionEnum, BackupConditionSeverity severity, Exception offendingException)
        {
            AddCondition(new BackupCondition(severity, backupConditionEnum, offendingException.Message, offendingException.Source));
            Log = Log + "<pre>" + HTMLEncode(ForceWrap(offendingException.ToString()), encodeLineEndings) + "</pre>";
        }
        
        public override string ShortName { get { return lsShortName; } }

        /// <summary>
        /// Appends the report for one verification run. It writes a table with the tested job's
        /// name, label and start time, then the pass and fail counts, then a &lt;pre&gt; block
        /// listing failed files grouped by error code and ordered by priority.
        /// </summary>
        public void ReportBackupVerificationResult(WelmeVio.FileCatalogue.FileCatalogue parentJobBackupCatalogue, BackupVerificationResult verificationResult)
        {
            // Uncounted failures are dropped from the failure count, so they end up among the
            // passes in totalFiles below. Example: 100 items, 12 failed, 2 of them uncounted,
            // gives failedItemsCount 10.
            int failedItemsCount = verificationResult.FailedItemsCount - verificationResult.UncountedFailedItemsCount;
            // Items that did not count as failures: 100 - 10 = 90.
            int totalFiles = verificationResult.TotalItemsCount - failedItemsCount;
            // In a read-only test every passing item passed by reading alone. Otherwise this
            // counts the failures whose code is the missing per-file integrity data, say 4.
            int verifiedOnlyByReadingTestCount = verificationResult.TestedByReadingOnly ?
                totalFiles :
                verificationResult.GetFailedItemsCountForErrorCode(BackupConditionEnum.BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT);
            // Those missing-integrity files leave the failures because they are reported as
            // read-test passes instead: 10 - 4 = 6. In read-only mode nothing is taken out.
            int failedFilesCount = failedItemsCount - (verificationResult.TestedByReadingOnly ? 0 : verifiedOnlyByReadingTestCount);
            // In the example, 90 passed the integrity test, and 90 + 4 + 6 = 100 matches the
            // TotalItemsCount printed as the total. Read-only: 0 + 90 + 10 = 100.
            int verifiedFilesCount = verificationResult.TestedByReadingOnly ? 0 : totalFiles;

            bool someFilesPassedReadingTest = verifiedOnlyByReadingTestCount > 0;
            // The integrity row is hidden only when some files passed by reading alone and none
            // passed the integrity test, as in a read-only run.
            bool fileIntegrityChecked = !someFilesPassedReadingTest || verifiedFilesCount > 0;

            string subHeadingStyle = "style='font-size: 1em'";
            LogBuilder.AppendLine("<table>");

            LogBuilder.AppendLine(String.Format("<tr><td {0}><b><u>{1}</u></b></td><td></td></tr>", subHeadingStyle, lsBackupInfoHeading));
            LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");

            // Job name and label are HTML-encoded; the start time goes in through String.Format
            // without encoding.
            LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b></td><td>{1}</td></tr>", lsJobNameCaption, BackupReportSection.HTMLEncode(parentJobBackupCatalogue.BackupSummary.JobName)));
            LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b></td><td>{1}</td></tr>", lsJobLabelCaption, BackupReportSection.HTMLEncode(parentJobBackupCatalogue.Label)));
            LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b></td><td>{1}</td></tr>", lsJobStartTimeCaption, parentJobBackupCatalogue.BackupSummary.StartTime));

            LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");
            LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");
                
            LogBuilder.AppendLine(String.Format("<tr><td {0}><b><u>{1}</u></b></td><td></td></tr>", subHeadingStyle, lsTestResultHeading));
            LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");

            if (fileIntegrityChecked)
            {
                LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b><img src=\"../ imgs / s.gif\" width=\"10\" height=\"1\"/></td><td><b>{1}</b></td></tr>", BackupReportSection.HTMLEncode(lsResultDetailsFilesPassedIntegrityTestCaption), verifiedFilesCount));
            }

            if (someFilesPassedReadingTest)
            {
                // When integrity passes are shown too, the longer caption and the "no integrity
                // data" note tell the two pass rows apart; otherwise the short caption is used.
                string someFilesPassedReadingTestCaption = verifiedFilesCount > 0 ? lsResultDetailsFilesPassedReadTestCaption : lsResultDetailsFilesPassedReadTestShortCaption;
                string someFilesPassedReadingTestExplanation = verifiedFilesCount > 0 ? String.Format(" <img src=\"../ imgs / s.gif\" width=\"5\" height=\"1\"/>({0})", lsResultDetailsFilesReadExplanation) : "";
                LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b><img src=\"../ imgs / s.gif\" width=\"10\" height=\"1\"/></td><td><b>{1}{2}</b></td></tr>", someFilesPassedReadingTestCaption, verifiedOnlyByReadingTestCount, someFilesPassedReadingTestExplanation));
            }

            // The failure count turns red only when it is nonzero.
            string redTag = failedFilesCount > 0 ? "style='color:red'" : "";

            LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b><img src=\"../ imgs / s.gif\" width=\"10\" height=\"1\"/></td><td {1}><b>{2}</b></td></tr>", lsResultDetailsFailedItemsCountCaption, redTag, failedFilesCount));
            LogBuilder.AppendLine("<tr><td><hr/></td></tr>");
            // The total is the raw TotalItemsCount: the items that passed and the counted failures.
            LogBuilder.AppendLine(String.Format("<tr><td><b>{0}</b></td><td><b>{1}</b></td></tr>", lsResultDetailsTotalFiles, verificationResult.TotalItemsCount));

            LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");

            // The Details heading appears only when failures remain, but the <pre> block below is
            // written either way.
            if(failedFilesCount > 0) 
            {
                LogBuilder.AppendLine(String.Format("<tr><td {0}><b><u>{1}</u></b></td><td></td></tr>", subHeadingStyle, lsDetailsHeading));
                LogBuilder.AppendLine("<tr><td><br/></td><td></td></tr>");
            }

            LogBuilder.AppendLine("</table>");

            // Priority decides both inclusion and order. Codes at 0 or below are left out of the
            // details: always the missing integrity database, and the missing per-file integrity
            // data unless the BIVFileIntegrityDataErrorPriority config value is positive. The rest
            // are listed in ascending priority.
            Dictionary<BackupConditionEnum, int> errorCodePriorities = new Dictionary<BackupConditionEnum, int>()
            {
                { BackupConditionEnum.BIV_INTEGRITY_DATA_DB_NOT_FOUND, -1 },
                { BackupConditionEnum.BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT, ConfigHelper.Default.GetPropertyAsInt("", "BIVFileIntegrityDataErrorPriority", -1) },
                { BackupConditionEnum.BIV_DIRECTORY_NOT_FOUND_IN_BACKUP, 10 },
                { BackupConditionEnum.BIV_FILE_NOT_FOUND_IN_BACKUP, 20 },
                { BackupConditionEnum.BIV_FAILED_HASH_MISMATCH, 30 },
                { BackupConditionEnum.BIV_FAILED_TO_CALCULATE_HASH, 40 },
                { BackupConditionEnum.BIV_FAILED_TO_READ_BACKUP, 50 }
            };

            // Starting point for the keys given to codes that are not in the table.
            int maxErrorCodePriority = errorCodePriorities.Values.Max();

            // Codes absent from the table are kept, and each gets a key of ++maxErrorCodePriority,
            // so they sort after every listed code. The query is lazy and runs in the foreach
            // below.
            var groupsOrderedByPriority = verificationResult.FailedItems
                .GroupBy(kvp => kvp.Value.ErrorCode, kvp => kvp)
                .Where(errorGroup => errorCodePriorities.ContainsKey(errorGroup.Key) ? errorCodePriorities[errorGroup.Key] > 0 : true)
                .OrderBy(errorGroup => errorCodePriorities.ContainsKey(errorGroup.Key) ? errorCodePriorities[errorGroup.Key] : ++maxErrorCodePriority);

            string subItemSpan = "    ";
            // Everything up to the closing tag is preformatted, so the line breaks and leading
            // spaces written below show as written.
            LogBuilder.Append("<pre>");

            foreach (var group in groupsOrderedByPriority)
            {
                // The heading count sums ErrorCount over the group's files rather than counting
                // files: two files with 3 and 1 errors show (4).
                int totalErrorsCount = group.Sum(groupItem => groupItem.Value.ErrorCount);

                LogBuilder.AppendLine(String.Format("{0} ({1})", LocalizedEnums.ToString(group.Key), totalErrorsCount));

                foreach (var failedItem in group)
                {
                    VerificationFailureInfo failureInfo = failedItem.Value;

                    // The file key is HTML-encoded because it is placed inside the HTML report.
                    LogBuilder.AppendLine(String.Format("  - '{0}' - {1} {2}", HTMLEncode(failedItem.Key), failureInfo.ErrorCount, lsErrors));


                    // Checksums are printed only for hash mismatches, and only when at least one
                    // of the two hashes is known.
                    if (group.Key == BackupConditionEnum.BIV_FAILED_HASH_MISMATCH &&
                        (!failureInfo.FileIntegrityInfo.Hash.IsEmpty || !failureInfo.ActualHash.IsEmpty))
                    {
                        LogBuilder.AppendLine(subItemSpan + StringHelper.FormatWith(lsExpectedChecksum, failureInfo.FileIntegrityInfo.Hash));
                        // A missing actual hash is shown as the not-available text; the expected
                        // hash is formatted even when empty.
                        LogBuilder.AppendLine(subItemSpan + StringHelper.FormatWith(lsActualChecksum, failureInfo.ActualHash.IsEmpty ? lsNotAvailable : failureInfo.ActualHash.ToString()));
                    }
                }
                // A blank line separates error groups.
                LogBuilder.AppendLine();
            }
            LogBuilder.AppendLine("</pre>");
        }
    }
}
