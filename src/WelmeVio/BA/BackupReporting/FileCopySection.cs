/*
 * Gathers what the file replicator reports during a backup into one report section. Replicator
 * errors pass through AddErrorEntry, which builds a localized message and hands it to LogEvent as
 * a warning. Except for time-setting and linking errors, that message is also appended to the
 * inherited Log and may become a backup condition, while stream errors only go to
 * MaybeAddCondition. FinaliseLog appends a summary of counts and sizes and stores them in the
 * fields behind the counter properties, so on a new instance those properties read zero until it
 * runs. ToPlainText and the XML writer both render the same Log text, and volumes collected
 * through AddDedupBackupNonOptimisedVolume become an XML attribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.File)]
    public class FileCopySection : GenericLogSection, IKnowsDataTransferred, IKnowsBytesChanged, IKnowsNumberOfFiles, IKnowsDataSize, IKnowsAllBackupsSizeOnMedium
    {
        #region Language_Settings

        [LocalizedSettingAttribute]
        private static string lsShortName = "File Replication";
        [LocalizedSettingAttribute]
        private static string lsSectionHeader = "File Replication Report";
        /// <summary>
        /// First of six one-argument templates filled by FinaliseLog: the three file counts are
        /// passed as numbers, while the three size lines receive the text returned by
        /// SimpleByteSizeFormatter.FormatSize.
        /// </summary>
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsTotalFileCount = "Total file count: {0}";
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsFilesCopied = "Files copied: {0}";
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsFilesNotCopied = "Files where no copy required: {0}";
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsTotalByteCount = "Total size: {0}";
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsBytesCopied = "Size of files copied: {0}";
        [LocalizedSettingAttribute]
        [LocalizedSettingVerificationAttribute(LocalizedSettingVerificationAttribute.VerificationType.NumericParameterCheck)]
        private static string lsBytesNotCopied = "Size of files where no copy required: {0}";
        /// <summary>
        /// This label is shown for the Overlinking log event, while lsLinking is used for the
        /// Linking log event and the Linking error event.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsOverlinking = "Linking";
        /// <summary>
        /// Labels from lsOverwriting to lsCopying are returned only by LogEventTypeToString.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsOverwriting = "Overwriting";
        [LocalizedSettingAttribute]
        private static string lsNotCopying = "Not copying";
        [LocalizedSettingAttribute]
        private static string lsCopying = "Copying";
        /// <summary>
        /// The reading, encrypted reading and writing labels serve only ErrorEventTypeToString, for
        /// the CopyingSource, CopyingSourceEncrypted and CopyingDestination error types.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsCopyingSource = "Reading";
        [LocalizedSettingAttribute]
        private static string lsCopyingSourceEncrypted = "Reading (Encrypted)";
        [LocalizedSettingAttribute]
        private static string lsCopyingDestination = "Writing";
        [LocalizedSettingAttribute]
        private static string lsLinking = "Linking";
        [LocalizedSettingAttribute]
        private static string lsDeletingFile = "Deleting file";
        /// <summary>
        /// Appended by AddErrorEntry only for DeletingFileReadonly, right after the Win32 message;
        /// the leading " - " makes it read as a continuation of that text.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsReadonlyAttributeNotCleared = " - the read-only attribute could not be removed";
        [LocalizedSettingAttribute]
        private static string lsKeeping = "Keeping";
        [LocalizedSettingAttribute]
        private static string lsCreatingDirectory = "Creating directory";
        [LocalizedSettingAttribute]
        private static string lsCopyingDirectoryAttributes = "Copying directory attributes";
        [LocalizedSettingAttribute]
        private static string lsDeletingDirectory = "Deleting directory";
        [LocalizedSettingAttribute]
        private static string lsClearingArchiveBit = "Clearing archive bit";
        [LocalizedSettingAttribute]
        private static string lsSettingTimes = "Setting times";
        [LocalizedSettingAttribute]
        private static string lsDuplicatingReparsePoint = "Duplicating reparse point";
        [LocalizedSettingAttribute]
        private static string lsSkippingReparsePoint = "Skipping reparse point";
        [LocalizedSettingAttribute]
        private static string lsDeletingReparsePoint = "Deleting reparse point";
        /// <summary>
        /// Label for TaskSourceMissing errors, the one error type that AddErrorEntry records with
        /// Information severity.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsTaskSourceMissing = "Selected path not found";

        /// <summary>
        /// Fallback returned by both label mappers when an event type matches none of their cases.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsUnknown = "Unknown";
        /// <summary>
        /// Filled with one path by errorDestinationWithTempPath, replacing the path list on
        /// destination-write errors.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsFileNotCopied = "The following file is not copied: {0}";
        [LocalizedSettingAttribute]
        private static string lsOpenFilesTableHeading = "File Copy Log";       

        #endregion

        #region Settings

        /// <summary>
        /// Total size reported through AllBackupsSizeOnMedium; only SetAllBackupsSizeOnMedium
        /// writes it, independently of FinaliseLog.
        /// </summary>
        [Setting]
        private long allBackupsSizeOnMedium;
        /// <summary>
        /// These four counters are copied from ICopyStats by FinaliseLog and read back through the
        /// reporting properties as long values.
        /// </summary>
        [Setting]
        private ulong bytesCopied;
        [Setting]
        private ulong bytesProcessed;
        [Setting]
        private ulong filesCopied;
        [Setting]
        private ulong filesProcessed;

        /// <summary>
        /// Comma-separated volume names; an empty or blank value means none and suppresses the XML
        /// attribute.
        /// </summary>
        [Setting]
        private string dedupVolumesBackupNonOptimised = string.Empty;

        #endregion

        #region -= Constructors =-

        public FileCopySection()
        {
        }

        public FileCopySection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static FileCopySection()
        {
            // Init loading of Language variables
            LocalizedSettings.Load(typeof(FileCopySection));
        }

        /// <summary>
        /// Adds a separator only when the list already holds text, so adding D: then E: to an empty
        /// list gives "D:, E:". Duplicates are not filtered.
        /// </summary>
        public void AddDedupBackupNonOptimisedVolume(string volume)
        {
            this.dedupVolumesBackupNonOptimised += string.IsNullOrWhiteSpace(this.dedupVolumesBackupNonOptimised) ? "" : ", ";
            this.dedupVolumesBackupNonOptimised += volume;
        }

        #endregion        
        #region -= Internal Methods =-

        #endregion

        #region -= Public Methods =-
        #region -= Override Methods =-

        public override string ShortName
        {
            get
            {
                return FileCopySection.lsShortName;
            }
        }

        #endregion
        #region -= Methods =-

        /// <summary>
        /// Rebuilds Log by formatting the old text, the new line and "\n". A null Log formats as
        /// empty, so the first call needs no setup, and an empty logLine adds the blank line that
        /// FinaliseLog uses before its summary.
        /// </summary>
        protected void AddLine(string logLine)
        {
            this.Log = string.Format("{0}{1}\n", this.Log, logLine);
        }

        /// <summary>
        /// Returns ". " plus the not-copied message naming the given path, so it reads as a new
        /// sentence after the Win32 text; AddErrorEntry passes each path held in mPath2.
        /// </summary>
        private string errorDestinationWithTempPath(Path sourcePath, int errorCode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(". ").Append(string.Format(FileCopySection.lsFileNotCopied, sourcePath.LogicalPath));
            return sb.ToString();
        }

        /// <summary>
        /// Turns one replicator error into a message made of the label, a colon, an optional code
        /// with its system text, then the paths. Example: DeletingFile with code 5, path1 X and an
        /// empty mPath2 gives "Deleting file: (5) &lt;system message&gt; (X)". Every error goes to
        /// LogEvent as a warning; the rest of the method decides whether it also reaches the Log
        /// and the report conditions.
        /// </summary>
        public void AddErrorEntry(TreeReplicator.ErrorEventType eventType, Path path1, Maybe<Path> mPath2, int errorCode)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ErrorEventTypeToString(eventType)).Append(": ");
            // A code of 0 adds no code or system text, leaving just the label and the paths.
            if (errorCode != 0)
            {
                // A Win32Exception built from the code supplies the system's message for it.
                sb.Append("(").Append(errorCode).Append(") ").Append((new Win32Exception(errorCode)).Message);
            }
            if (eventType == TreeReplicator.ErrorEventType.DeletingFileReadonly)
            {
                sb.Append(FileCopySection.lsReadonlyAttributeNotCleared);
            }
            // Destination-write errors with a second path drop the parenthesised path list. For
            // code 112 and a second path T the text becomes "Writing: (112) <system message>. The
            // following file is not copied: T", and path1 does not appear.
            if (eventType == TreeReplicator.ErrorEventType.CopyingDestination && !mPath2.IsEmpty)       //Rather than being "Writing to " say instead "File not copied because of...;
            {
                foreach (Path p in mPath2)
                {
                    sb.Append(this.errorDestinationWithTempPath(p, errorCode));
                }
            }
            else
            {
                // All other cases list path1 then each path in mPath2, comma-separated inside one
                // pair of parentheses.
                sb.Append(" (").Append(path1.LogicalPath);
                foreach (Path p in mPath2)
                {
                    sb.Append(", ").Append(p.LogicalPath);
                }
                sb.Append(")");                
            }
            
            string txt = sb.ToString();
            // Called before the early return below, so time-setting and linking errors still reach
            // LogEvent, titled with their label after "Replicator: ".
            LogEvent(EventLevel.Warning, "Replicator: " + ErrorEventTypeToString(eventType), txt);
            // We don't need to make a condition out of setting times or linking!
            if ((eventType == TreeReplicator.ErrorEventType.SettingTimes) || (eventType == TreeReplicator.ErrorEventType.Linking))
                return;
            // Every error that gets past the early return is added to Log, whether or not a
            // condition follows.
            AddLine(txt);
            // Codes that TreeReplicator.IsUnrecoverablError accepts still get their log line but
            // raise no condition here.
            if (!TreeReplicator.IsUnrecoverablError(errorCode))
            {
                // TaskSourceMissing is Information, cleanup and attribute problems are
                // MinorWarning, and everything else, such as copy failures, is MajorWarning.
                // SettingTimes and Linking can never reach this line because of the earlier
                // return.
                BackupConditionSeverity sev = (eventType == TreeReplicator.ErrorEventType.TaskSourceMissing) ? BackupConditionSeverity.Information : (eventType == TreeReplicator.ErrorEventType.SkippingReparsePoint || eventType == TreeReplicator.ErrorEventType.SettingTimes || eventType == TreeReplicator.ErrorEventType.Linking || eventType == TreeReplicator.ErrorEventType.CopyingDirectoryAttributes || eventType == TreeReplicator.ErrorEventType.DeletingFile || eventType == TreeReplicator.ErrorEventType.DeletingFileReadonly || eventType == TreeReplicator.ErrorEventType.DeletingDirectory || eventType == TreeReplicator.ErrorEventType.DeletingReparsePoint) ? BackupConditionSeverity.MinorWarning : BackupConditionSeverity.MajorWarning;
                BackupConditionEnum enumVal = errorEvent2BackupConditionEnum(eventType);
                this.MaybeAddCondition(sev, enumVal, txt, "FileCopySection.AddErrorEntry", txt);
            }
        }

        /// <summary>
        /// Maps each error type to the backup condition raised for it; the default case covers
        /// every type not listed.
        /// </summary>
        private static BackupConditionEnum errorEvent2BackupConditionEnum(TreeReplicator.ErrorEventType eventType)
        {            
            switch(eventType)
            {
                case TreeReplicator.ErrorEventType.TaskSourceMissing:
                    return BackupConditionEnum.SELECTED_FILE_DOESNT_EXIST;

                case TreeReplicator.ErrorEventType.CopyingDirectoryAttributes:
                    return BackupConditionEnum.BACKUP_COULD_NOT_COPY_DIRECTORY_ATTRIBUTES;

                case TreeReplicator.ErrorEventType.Linking:
                    return BackupConditionEnum.BACKUP_COULD_NOT_CREATE_HARD_LINK;

                case TreeReplicator.ErrorEventType.SettingTimes:
                    return BackupConditionEnum.BACKUP_COULD_NOT_SET_TIMES;

                case TreeReplicator.ErrorEventType.CopyingSource:
                    return BackupConditionEnum.BACKUP_COPYING_SOURCE;

                case TreeReplicator.ErrorEventType.CopyingSourceEncrypted:
                    return BackupConditionEnum.BACKUP_COPYING_SOURCE_ENCRYPTED;

                case TreeReplicator.ErrorEventType.CopyingDestination:
                    return BackupConditionEnum.BACKUP_COPYING_DESTINATION;

                case TreeReplicator.ErrorEventType.DeletingFile:
                // DeletingFileReadonly shares the delete-file condition, which matches its "Deleting file"
                // label in ErrorEventTypeToString.
                case TreeReplicator.ErrorEventType.DeletingFileReadonly:
                    return BackupConditionEnum.BACKUP_DELETE_FILE;

                case TreeReplicator.ErrorEventType.DeletingDirectory:
                    return BackupConditionEnum.BACKUP_DELETE_DIRECTORY;

                case TreeReplicator.ErrorEventType.DuplicatingReparsePoint:
                    return BackupConditionEnum.BACKUP_DUPLICATE_REPARSE_POINT;

                case TreeReplicator.ErrorEventType.SkippingReparsePoint:
                    return BackupConditionEnum.BACKUP_SKIP_REPARSE_POINT;

                case TreeReplicator.ErrorEventType.DeletingReparsePoint:
                    return BackupConditionEnum.BACKUP_DELETE_REPARSE_POINT;

                // Reached by CreatingDirectory, ClearingArchiveBit and any other unlisted error
                // type.
                default:
                    return BackupConditionEnum.BACKUP_SKIPPED_FILES;
            }
        }

        /// <summary>
        /// Unlike AddErrorEntry, this adds nothing to Log or LogEvent. It only passes a condition
        /// chosen by the stream type to MaybeAddCondition, with the text "(source, destination)
        /// (code) message" and an empty final argument.
        /// </summary>
        public void AddStreamError(Path source, Path destination, StreamException exception)
        {
            // We log stream-level errors as warnings that are nonfatal
            string txt = "(" + source.LogicalPath + ", " + destination.LogicalPath + ") (" + exception.Win32Exception.ErrorCode + ") " + exception.Win32Exception.Message;
            MaybeAddCondition(BackupConditionSeverity.MinorWarning, streamType2BackupConditionEnum(exception.StreamType), txt, "FileCopySection.AddStreamError", "");
        }

        /// <summary>
        /// One condition per stream type; values outside the listed ones fall back to the Unknown
        /// condition, the same as StreamType.Unknown.
        /// </summary>
        private static BackupConditionEnum streamType2BackupConditionEnum(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.Unknown:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_Unknown;

                case StreamType.Data:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_Data;

                case StreamType.ExtendedAttributeData:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_ExtendedAttributeData;

                case StreamType.SecurityData:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_SecurityData;

                case StreamType.AlternativeData:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_AlternativeData;

                case StreamType.HardLinkInformation:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_HardLinkInformation;

                case StreamType.PropertyData:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_PropertyData;

                case StreamType.ObjectIdentifier:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_ObjectIdentifier;

                case StreamType.ReparseData:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_ReparseData;

                case StreamType.SparseBlock:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_SparseBlock;

                default:
                    return BackupConditionEnum.BACKUP_STREAM_ERROR_Unknown;
            }
        }

        /// <summary>
        /// Appends a blank line and six summary lines, then stores four of the totals for the
        /// reporting properties; the not-copied file count and size appear only in the text. A
        /// second call appends the summary again but just overwrites the stored values.
        /// </summary>
        public void FinaliseLog(ICopyStats stats)
        {
            AddLine("");
            AddLine(string.Format(FileCopySection.lsTotalFileCount, stats.FilesProcessed));
            AddLine(string.Format(FileCopySection.lsFilesCopied, stats.FilesCopied));
            AddLine(string.Format(FileCopySection.lsFilesNotCopied, stats.FilesNotCopied));
            AddLine(string.Format(FileCopySection.lsTotalByteCount, SimpleByteSizeFormatter.FormatSize(stats.BytesProcessed)));
            AddLine(string.Format(FileCopySection.lsBytesCopied, SimpleByteSizeFormatter.FormatSize(stats.BytesCopied)));
            AddLine(string.Format(FileCopySection.lsBytesNotCopied, SimpleByteSizeFormatter.FormatSize(stats.BytesNotCopied)));
            // bytesCopied feeds DataTransferred and BytesChanged, filesProcessed feeds
            // NumberOFFiles, and bytesProcessed feeds DataSize.
            this.filesCopied = stats.FilesCopied;
            this.filesProcessed = stats.FilesProcessed;
            this.bytesCopied = stats.BytesCopied;
            this.bytesProcessed = stats.BytesProcessed;
        }

        #endregion
        #region -= Overrided Methods =-

        /// <summary>
        /// Same layout as the plain-text exception section: header with status, then Log, then a
        /// small break.
        /// </summary>
        public override string ToPlainText()
        {
            StringBuilder retVal = new StringBuilder();
            retVal.AppendFormat(TextMajorHeader(FileCopySection.lsSectionHeader, this.Status));

            retVal.Append(this.Log);
            retVal.Append(TextSmallBreak());
            return retVal.ToString();
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // The log becomes the "log" property element after HtmlMarkupLogHighlightingErrors
            // marks it up, so the HTML report and the plain text share one source.
            BackupReportSection.WritePropertyElement(writer, "log", this.HtmlMarkupLogHighlightingErrors(this.Log));
        }

        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            // Base attributes are written first; the dedup list is added only when it has
            // non-blank text.
            base.WriteSectionAttributes(writer, type, isGroup, status);

            if (!string.IsNullOrWhiteSpace(this.dedupVolumesBackupNonOptimised))
            {
                writer.WriteAttributeString("dedupVolumesBackupNonOptimised", this.dedupVolumesBackupNonOptimised);
            }
        }

        /// <summary>
        /// Maps a replicator log event to its localized label. Overlinking and Linking default to
        /// the same word but use separate settings, so a translation can tell them apart. Unmatched
        /// types return the Unknown label.
        /// </summary>
        private static string LogEventTypeToString(TreeReplicator.LogEventType eventType)
        {
            switch (eventType)
            {
                case TreeReplicator.LogEventType.Overlinking:
                    return FileCopySection.lsOverlinking;

                case TreeReplicator.LogEventType.Overwriting:
                    return FileCopySection.lsOverwriting;

                case TreeReplicator.LogEventType.NotCopying:
                    return FileCopySection.lsNotCopying;

                case TreeReplicator.LogEventType.Copying:
                    return FileCopySection.lsCopying;

                case TreeReplicator.LogEventType.Linking:
                    return FileCopySection.lsLinking;

                case TreeReplicator.LogEventType.DeletingFile:
                    return FileCopySection.lsDeletingFile;

                case TreeReplicator.LogEventType.Keeping:
                    return FileCopySection.lsKeeping;

                case TreeReplicator.LogEventType.CreatingDirectory:
                    return FileCopySection.lsCreatingDirectory;

                case TreeReplicator.LogEventType.DeletingDirectory:
                    return FileCopySection.lsDeletingDirectory;

                case TreeReplicator.LogEventType.ClearingArchiveBit:
                    return FileCopySection.lsClearingArchiveBit;

                case TreeReplicator.LogEventType.DuplicatingReparsePoint:
                    return FileCopySection.lsDuplicatingReparsePoint;

                case TreeReplicator.LogEventType.DeletingReparsePoint:
                    return FileCopySection.lsDeletingReparsePoint;

                case TreeReplicator.LogEventType.SettingTimes:
                    return FileCopySection.lsSettingTimes;
            }
            return FileCopySection.lsUnknown;
        }

        /// <summary>
        /// DeletingFileReadonly returns the "Deleting file" label. Unmatched error types return "Unknown".
        /// </summary>
        private static string ErrorEventTypeToString(TreeReplicator.ErrorEventType eventType)
        {
            // CreatingDirectory and ClearingArchiveBit reuse the log-event labels, and both
            // delete-file cases share one label.
            switch (eventType)
            {
                case TreeReplicator.ErrorEventType.CopyingSource:
                    return FileCopySection.lsCopyingSource;

                case TreeReplicator.ErrorEventType.CopyingSourceEncrypted:
                    return FileCopySection.lsCopyingSourceEncrypted;

                case TreeReplicator.ErrorEventType.CopyingDestination:
                    return FileCopySection.lsCopyingDestination;

                case TreeReplicator.ErrorEventType.Linking:
                    return FileCopySection.lsLinking;

                case TreeReplicator.ErrorEventType.DeletingFile:
                    return FileCopySection.lsDeletingFile;

                case TreeReplicator.ErrorEventType.DeletingFileReadonly:
                    return FileCopySection.lsDeletingFile;

                case TreeReplicator.ErrorEventType.CreatingDirectory:
                    return FileCopySection.lsCreatingDirectory;

                case TreeReplicator.ErrorEventType.CopyingDirectoryAttributes:
                    return FileCopySection.lsCopyingDirectoryAttributes;

                case TreeReplicator.ErrorEventType.DeletingDirectory:
                    return FileCopySection.lsDeletingDirectory;

                case TreeReplicator.ErrorEventType.ClearingArchiveBit:
                    return FileCopySection.lsClearingArchiveBit;

                case TreeReplicator.ErrorEventType.SettingTimes:
                    return FileCopySection.lsSettingTimes;

                case TreeReplicator.ErrorEventType.DuplicatingReparsePoint:
                    return FileCopySection.lsDuplicatingReparsePoint;

                case TreeReplicator.ErrorEventType.DeletingReparsePoint:
                    return FileCopySection.lsDeletingReparsePoint;

                case TreeReplicator.ErrorEventType.SkippingReparsePoint:
                    return FileCopySection.lsSkippingReparsePoint;

                case TreeReplicator.ErrorEventType.TaskSourceMissing:
                    return FileCopySection.lsTaskSourceMissing;
            }
            return FileCopySection.lsUnknown;
        }

        #endregion
        #endregion        
        #region -= Reporting =-

        #region -= Properties =-

        /// <summary>
        /// DataTransferred and BytesChanged both return bytesCopied, the size of the files actually
        /// copied, while DataSize returns the total processed size.
        /// </summary>
        public long DataTransferred
        {
            get
            {
                return (long)this.bytesCopied;
            }
        }

        /// <summary>
        /// Counts every processed file, copied or not, taken from FilesProcessed in FinaliseLog.
        /// </summary>
        public long NumberOFFiles
        {
            get
            {
                return (long)this.filesProcessed;
            }
        }

        public long DataSize
        {
            get
            {
                return (long)this.bytesProcessed;
            }
        }

        public long BytesChanged
        {
            get
            {
                return (long)this.bytesCopied;
            }
        }

        public long AllBackupsSizeOnMedium
        {
            get
            {
                return this.allBackupsSizeOnMedium;
            }
        }

        #endregion

        #region -= Methods =-

        /// <summary>
        /// Stored as given, with no range check; this is the only writer of the field.
        /// </summary>
        public void SetAllBackupsSizeOnMedium(long size)
        {
            this.allBackupsSizeOnMedium = size;
        }

        #endregion
        #endregion
    }
}
