/*
 * Group section summarising all data selections of a backup job. Totals for bytes, files,
 * directories and skipped files are summed over its children, and the byte total also answers the
 * data-size, data-transferred and bytes-changed interfaces. It keeps the raw backup log, which
 * grows when groups are amalgamated. It also builds a comma-separated list of non-optimised dedup
 * volumes, written as an XML attribute. In XML, each run of consecutive children with the same
 * data type is nested under one wrapper section element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.DB;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.CS_SECTION)]
	[SettingContext("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_backupselections.jpg")]
	[Serializable]
	public class DataSection : BackupReportSectionGroup, IKnowsNumberOfFiles, IKnowsDataTransferred, IKnowsBytesChanged, IKnowsDataSize
	{
		#region member variables

		[LocalizedSetting] private static string lsSectionHeader = "Data selections summary";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsNumSelectionsFormat = "Number of selections: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsBytesFormat = "Total bytes: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsFilesFormat = "Total files: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(1)] private static string lsDirectoriesFormat = "Total directories: {0}\n";
		[LocalizedSetting] private static string lsShortName = "Data Backup";
		[LocalizedSetting] private static string lsNTBackupLogFile = "NTBackup Log File";
		[LocalizedSetting] private static string lsLinkToLogFile = "View the original log file.";

		[Setting] private string originalLog=string.Empty;
        [Setting] private string dedupVolumesBackupNonOptimised = string.Empty;

		#endregion

		public void AddDedupBackupNonOptimisedVolume(string volume)
        {
            // A separator is added only when text already exists. For example, adding "C:" and
            // then "D:" gives "C:, D:".
            dedupVolumesBackupNonOptimised += string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised) ? "" : ", ";
            dedupVolumesBackupNonOptimised += volume;
        }

        // constructors

        public DataSection()
        {
        }

		public DataSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		// properties

		public override string ShortName
		{
			get { return lsShortName; }
		}

		public UInt64 Bytes
		{
			get
			{
				UInt64 sum = 0;

				// Each child is cast to SelectionSection, so this group must hold only selection
				// sections even though Add accepts any section.
				foreach (SelectionSection section in reportSections)
				{
					sum += section.Bytes;
				}

				return sum;
			}
		}

		public UInt64 Directories
		{
			get
			{ 
				UInt64 sum = 0;

				foreach (SelectionSection section in reportSections)
				{
					sum += section.Directories;
				}

				return sum;
			}
		}

		public UInt64 Files
		{
			get
			{
				UInt64 sum = 0;

				foreach (SelectionSection section in reportSections)
				{
					sum += section.Files;
				}

				return sum;
			}
		}

		public ArrayList SkippedFiles
		{
			get
			{
				ArrayList skippedFiles = new ArrayList();

				foreach (SelectionSection section in reportSections)
				{
					// Collects the skipped paths of all children, in child order, into a new list.
					skippedFiles.AddRange(section.SkippedFiles);
				}

				return skippedFiles;
			}
		}

		public string OriginalLog
		{
			get
			{
				return originalLog;
			}
			set
			{
				originalLog = value;
			}
		}

		//
		// other member methods
		//

		public override void Amalgamate(BackupReportSectionGroup newGroup)
		{
			base.Amalgamate(newGroup);

			if (newGroup is DataSection)
			{
				DataSection d = newGroup as DataSection;
				// The other group's log is appended directly, with no separator between the two
				// logs.
				originalLog += d.OriginalLog;
			}

		}

		//
		// ToPlainText methods and supporting member methods
		//

		public override string ToPlainText()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat(TextMajorHeader(lsSectionHeader, Status));

			// Counts direct children only.
			sb.AppendFormat(lsNumSelectionsFormat, reportSections.Count);
			sb.AppendFormat(lsBytesFormat, Bytes);
			sb.AppendFormat(lsFilesFormat, Files);
			sb.AppendFormat(lsDirectoriesFormat, Directories);
			// The group's conditions follow the totals, and each selection's own text comes after
			// the break.
			sb.Append(TextConditions());

			sb.Append(TextSmallBreak());

			foreach (SelectionSection section in reportSections)
			{
				sb.Append(section.ToPlainText());
			}

			return sb.ToString();
		}

		public override string ToSmallSummary()
		{
			return "To do";
		}

		//
		// Xml generation for plain text and high res bitmaps
		//

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			WritePropertyElement(writer, "originallog", HTMLEncode(OriginalLog, true));

			// Unknown marks that no wrapper element is open yet.
			DataType dataType = DataType.Unknown;

			foreach (SelectionSection selectionSection in this.reportSections)
			{
				// A new wrapper starts whenever a child's type differs from the previous child's.
				// Children with types A, A, B, A therefore produce wrappers A(2), B(1) and A(1).
				if (dataType == DataType.Unknown || dataType != selectionSection.SelectionDataType)
				{
					if (dataType != DataType.Unknown)
						writer.WriteEndElement();

					dataType = selectionSection.SelectionDataType;

					WriteSectionStart(writer, "section", dataType.ToString(), true, BackupReportStatus.Unknown, LocalizedEnums.ToString(dataType), false);
				}

				selectionSection.WriteXml(writer);
			}

			// Closes the last open wrapper; with no children, no wrapper was opened.
			if (dataType != DataType.Unknown)
			{
				writer.WriteEndElement();
			}
		}

        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            base.WriteSectionAttributes(writer, type, isGroup, status);

            // The attribute is written only when at least one volume has been recorded.
            if (!string.IsNullOrWhiteSpace(dedupVolumesBackupNonOptimised))
            {
                writer.WriteAttributeString("dedupVolumesBackupNonOptimised", dedupVolumesBackupNonOptimised);
            }
        }

		public void SetSkippedFileCondition()
		{
			// SkippedFiles builds a fresh combined list, so this checks all children at the moment
			// of the call.
			if (SkippedFiles.Count > 0)
				AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.BACKUP_SKIPPED_FILES, "", GetType().Name));
		}

        public long NumberOFFiles
        {
            get
            {
                return (long)Files;
            }
        }

        public long DataTransferred
        {
            get
            {
                // DataTransferred, DataSize and BytesChanged all report the same summed Bytes
                // value, cast to long.
                return (long)Bytes;
            }
        }

        public long DataSize
        {
            get
            {
                return (long)Bytes;
            }
        }

        public long BytesChanged
        {
            get
            {
                return (long)Bytes;
            }
        }
	}
}
