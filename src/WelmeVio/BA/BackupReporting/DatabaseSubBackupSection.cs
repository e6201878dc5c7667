/*
 * Holds the details of one backup file of an SQL database (its type, file name, size, and start
 * and finish times) as a child of a DatabaseBackupSection. It renders itself as one plain-text
 * line, or as a backup XML element whose attributes split each time into a date and a time and add
 * the duration. The parent reads its Status, StartTime and FileSize for its own status, protection
 * range and sizes.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.BA.Notifications;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSetting(ClassSectionType.DerivedForm)]
	[SettingContext("Information that may appear in the report for an SQL backup, html or plaintext", "MC_tm_rep_plain_sql.jpg")]
	public class DatabaseSubBackupSection : BackupReportSection, ISQLDatabaseSection, ISQLServerSection
	{
		#region Constructors and destructor

		static DatabaseSubBackupSection()
		{
			StaticSettings.Load(typeof(DatabaseSubBackupSection));
		}
		public DatabaseSubBackupSection()
			: base()
		{
		}
		public DatabaseSubBackupSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion Constructors and destructor

		#region Members

		[LocalizedSetting]
        public static string lsShortName = "Backup";

		/// <summary>
		/// The 4 equals the number of placeholders in the default text, which ToPlainText fills
		/// with type, file name, start and finish.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(4)]
		public static string lsPlainTextFormat = "{0}: {1} ({2} to {3})";
		[LocalizedSetting]
		private static string lsDurationNote = "took";
		#region Configurable members

		[Setting]
		private string instance = null;
		[Setting]
		private string database = null;
		[Setting]
		private string databaseType = null;
		[Setting]
		private string filename;
		/// <summary>
		/// The parent's DataSize counts only values above zero.
		/// </summary>
		[Setting]
		private Int64 fileSize;
		[Setting]
		private string backupType;
		/// <summary>
		/// Left unset it stays DateTime.MinValue, which the parent reads as no protection time.
		/// </summary>
		[Setting]
		private DateTime startTime;
		[Setting]
		private DateTime finishTime;
		#endregion Configurable members

		#endregion Members

		#region Auto-properties
		public string Instance
		{
			get { return instance; }
			set { instance = value; }
		}
		public string Database
		{
			get { return database; }
			set { database = value; }
		}
		public string DatabaseType
		{
			get { return databaseType; }
			set { databaseType = value; }
		}
		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}
		public Int64 FileSize
		{
			get { return fileSize; }
			set { fileSize = value; }
		}
		public string BackupType
		{
			get { return backupType; }
			set { backupType = value; }
		}
		public DateTime StartTime
		{
			get { return startTime; }
			set { startTime = value; }
		}
		public DateTime FinishTime
		{
			get { return finishTime; }
			set { finishTime = value; }
		}

		#endregion Auto-properties

		#region Get properties


		public override string ShortName
		{
			get
			{
				return lsShortName;
			}
		}	
		#endregion
		#region Methods

		public override string ToPlainText()
		{
			// The break text is joined into the format string before formatting, so any braces it
			// holds are taken as placeholders. With type Full and file db.bak the line reads
			// "Full: db.bak (start to finish)" followed by a newline and the break.
			return 
				String.Format(lsPlainTextFormat + "\n" +
				this.TextSmallBreak(), 
				BackupType, 
				Filename,
				Notification.GetDateTimeString(StartTime),
				Notification.GetDateTimeString(FinishTime)
				);			
		}


		protected override void WriteSectionStart(XmlTextWriter writer)
		{
			WriteSectionStart(writer, "backup", this.GetType().Name, false, this.Status, ShortName, true);
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);

			writer.WriteAttributeString("filename", Filename);
			writer.WriteAttributeString("backuptype", BackupType);
			writer.WriteAttributeString("startdate", Notification.GetShortDateString(StartTime));
			writer.WriteAttributeString("finishdate", Notification.GetShortDateString(FinishTime));
			writer.WriteAttributeString("starttime", Notification.GetShortTimeString(StartTime));
			writer.WriteAttributeString("finishtime", Notification.GetShortTimeString(FinishTime));
			// Finish minus start: a backup from 10:00 to 10:45 passes a 45-minute TimeSpan, and an
			// unset finish time makes it negative.
			writer.WriteAttributeString("duration", Notification.GetDurationString(FinishTime - StartTime));
		}

		protected override void WriteSectionConditions(XmlTextWriter writer)
		{
			// Do nothing
		}
		#endregion Methods
	}
}
