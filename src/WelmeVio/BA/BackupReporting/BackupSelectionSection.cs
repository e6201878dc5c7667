/*
 * Report section for one backup selection: it holds timing values, byte, file and directory
 * counts, a log, and a list of skipped file paths. XML output contains only the log.
 * SetSkippedFileCondition reads the skipped list as it stands, so it must run after all skipped
 * files have been added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.DB;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.CS_SECTION)]
	[SettingContext("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_backupselections.jpg")]
	[Serializable]
	public class BackupSelectionSection : BackupReportSection
	{
		#region member variables

		[LocalizedSetting]	private static string lsShortName = "Backup Selection";

		[Setting] public DateTime Started = DateTime.MinValue;
		[Setting] public DateTime Completed = DateTime.MinValue;
		[Setting] public string TimeTaken;

		[Setting] public UInt64 Bytes=0;
		[Setting] public UInt64 Files=0;
		[Setting] public UInt64 Directories=0;
		[Setting] public UInt64 NumberSkipped=0;

		[Setting] public string Log;

		/// <summary>
		/// Holds skipped file paths as strings in the order they were added.
		/// </summary>
		[Setting] private ArrayList skippedFiles = new ArrayList();

		#endregion

		// constructors

		public BackupSelectionSection()
		{
		}

		public BackupSelectionSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		// properties

		public override string ShortName
		{
			get { return lsShortName; }
		}

		public ArrayList SkippedFiles
		{
			get { return skippedFiles; }
		}

		// other members

		public void AddSkippedFile(string skippedFile)
		{
			skippedFiles.Add(skippedFile);
		}

		public void SetSkippedFileCondition()
		{
			if (skippedFiles.Count > 0)
				AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.BACKUP_SKIPPED_FILES, "", GetType().Name));
		}

		public void AddSkippedFiles(ICollection skippedFiles)
		{
			// Each item is cast to string, so the collection must contain only strings.
			foreach (string skippedFile in skippedFiles)
			{
				AddSkippedFile(skippedFile);
			}
		}

		//
		// ToPlainText methods and supporting member methods
		//

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			WritePropertyElement(writer, "log", HtmlMarkupLog(Log));
		}

		/// <summary>
		/// Left empty, so this section writes none of its own conditions into the XML.
		/// </summary>
		protected override void WriteSectionConditions(XmlTextWriter writer)
		{
		}
	}
}
