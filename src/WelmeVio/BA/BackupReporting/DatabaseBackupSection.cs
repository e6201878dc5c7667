/*
 * Collects the backups of one SQL database into a report section, one DatabaseSubBackupSection
 * child per backup file, and renders it as plain text or XML. AddBackup folds each child's status
 * into the section status and remembers the first child. That first child and the leading run of
 * successful children give the protected-from and protected-to times that both outputs use. Sizes
 * are summed and files counted over the children, and the first child is recomputed after
 * deserialization because it is not stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.DB;
using WelmeVio.Settings;
using WelmeVio.VBUtils;
using System.Xml;
using WelmeVio.BA.Notifications;
using WelmeVio.Globalization;
using Microsoft.Win32;
using System.Xml.XPath;

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSetting(ClassSectionType.DerivedForm)]
	[SettingContext("Information that may appear in the report for an SQL backup, html or plaintext", "MC_tm_rep_plain_sql.jpg")]
	public class DatabaseBackupSection : BackupReportSection, ISQLDatabaseSection, ISQLServerSection, IKnowsDataSize, IKnowsDataTransferred, IKnowsBytesChanged, IKnowsNumberOfFiles
	{
		#region Constructors and destructor

		static DatabaseBackupSection()
		{
			StaticSettings.Load(typeof(DatabaseBackupSection));
		}
		public DatabaseBackupSection()
			: base()
		{
			backups = new ArrayList();
			Init();
		}
		/// <summary>
		/// Leaves backups unassigned and does not call Init; firstBackup is rebuilt only later,
		/// when OnDeserialization calls Init.
		/// </summary>
		public DatabaseBackupSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion Constructors and destructor

		#region Members

		[LocalizedSetting]
	    public static string lsShortName = "Database";
		[LocalizedSetting]
		private static string lsSectionHeader = "Database summary";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsDatabaseFormat = "Database: {0}\n";
		[LocalizedSetting, LocalizedSettingVerification(2)]
		private static string lsProtectionRangeFormat = "Protected from: {0:F} to {1:F}\n";
		[LocalizedSetting]
		private static string lsNoProtection = "NOT PROTECTED\n";

		[LocalizedSetting]
		private static string lsProtectionDataBase = "Database:";
		[LocalizedSetting]
		private static string lsProtectionUnprotected = "NO PROTECTION";
		[LocalizedSetting]
		private static string lsProtectionAt = "Protected at:";
		[LocalizedSetting]
		private static string lsProtectionFrom = "Protection from:";
		[LocalizedSetting]
		private static string lsProtectionTo = "Protection to:";

		#region Configurable members

		[Setting]
		private string instance = null;
		[Setting]
		private string databaseType = null;
		[Setting]
		private string database = null;
		/// <summary>
		/// Not stored; holds the child added first, or backups[0] after deserialization, and sets
		/// both the protected-from time and the branch UpdateStatusByChildSection takes.
		/// </summary>
		[NonSetting]
		private DatabaseSubBackupSection firstBackup = null;
		[Setting]
		private ArrayList backups;
		#endregion Configurable members

		#endregion Members

		#region Auto-properties

		public string Instance
		{
			get { return instance; }
			set { instance = value; }
		}
		public string DatabaseType
		{
			get { return databaseType; }
			set { databaseType = value; }
		}
		public string Database
		{
			get { return database; }
			set { database = value; }
		}
		public DatabaseSubBackupSection FirstBackup
		{
			get { return firstBackup; }
		}
		public DatabaseSubBackupSection[] Backups
		{
			// Builds a new array on every read; ToArray throws InvalidCastException if any element
			// is not a DatabaseSubBackupSection.
			get { return (DatabaseSubBackupSection[])backups.ToArray(typeof(DatabaseSubBackupSection)); }
		}
		public DateTime ProtectedFromTime
		{
			get
			{
				// The first child's start is used even when that backup failed; MinValue means
				// there are no children.
				if (FirstBackup == null)
				{
					return DateTime.MinValue;
				}
				else
				{
					return FirstBackup.StartTime;
				}
			}
		}

		public DateTime ProtectedToTime
		{
			get
			{
				// Stops at the first child that is not Success and keeps the latest start among
				// those before it: starts 1, 3, 5, 7 with the third failed give 3. A failed first
				// child, or no children, leaves MinValue, which both outputs read as not
				// protected.
				DateTime highestStartTime = DateTime.MinValue;
				foreach (DatabaseSubBackupSection backup in Backups)
				{
					if (backup.Status != BackupReportStatus.Success)
					{
						break;
					}
					if (backup.StartTime > highestStartTime)
					{
						highestStartTime = backup.StartTime;
					}
				}
				return highestStartTime;
			}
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

		public override IList<BackupCondition> Conditions
		{
			get
			{
				List<BackupCondition> conditions = new List<BackupCondition>(base.Conditions);
				foreach (DatabaseSubBackupSection subBackup in backups)
				{
					conditions.AddRange(subBackup.Conditions);
				}

				return GetUniqueConditions(conditions);
			}
		}

		#endregion

		#region Methods

		public void AddBackup(DatabaseSubBackupSection backup)
		{
			// Order matters: UpdateStatusByChildSection takes firstBackup == null to mean the
			// first child, so setting firstBackup before this call would send that child down the
			// later-child branch.
			backups.Add(backup);
			UpdateStatusByChildSection(backup);

			if (firstBackup == null)
			{
				firstBackup = backup;
			}
		}
		/// <summary>
		/// The first child sets Success or MajorWarnings. Each later child that is not Success sets
		/// MinorWarnings when the status is still Success, and later successes change nothing.
		/// </summary>
		protected override void UpdateStatusByChildSection(BackupReportSection section)
		{
			// Trace: children Success, Failed, Success give Success, then MinorWarnings, then
			// MinorWarnings; children Failed, Success give MajorWarnings, which no later child
			// changes.
			if (firstBackup == null)
			{
				if (section.Status == BackupReportStatus.Success)
				{
					Status = BackupReportStatus.Success;
				}
				else
				{
					Status = BackupReportStatus.MajorWarnings;
				}
			}
			else if (section.Status != BackupReportStatus.Success && Status == BackupReportStatus.Success)
			{
				Status = BackupReportStatus.MinorWarnings;
			}
		}

		public override string ToPlainText()
		{
			System.Text.StringBuilder returnString = new System.Text.StringBuilder();

			returnString.AppendFormat(TextMajorHeader(lsSectionHeader, Status));
			returnString.AppendFormat(lsDatabaseFormat, Database);

			// A failed first backup lands here too: ProtectedFromTime has a value but
			// ProtectedToTime stays MinValue.
			if (ProtectedFromTime == DateTime.MinValue || ProtectedToTime == DateTime.MinValue)
			{
				returnString.Append(lsNoProtection);
			}
			else
			{
				returnString.AppendFormat(lsProtectionRangeFormat, ProtectedFromTime, ProtectedToTime);
			}

			returnString.Append(TextConditions());
			returnString.Append(this.TextSmallBreak());

			foreach (DatabaseSubBackupSection subBackup in backups)
			{
				returnString.Append(subBackup.ToPlainText());
			}

			return returnString.ToString();
		}

		protected override void WriteSectionStart(XmlTextWriter writer)
		{
			WriteSectionStart(writer, "database", this.GetType().Name, false, this.Status, ShortName, true);
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{
			base.WriteSectionAttributes(writer, type, isGroup, status);

			writer.WriteAttributeString("database", Database);

			DateTime fromTime = ProtectedFromTime;
			string fromString = Notification.GetShortDateTimeString(fromTime);
			string toString = Notification.GetShortDateTimeString(ProtectedToTime);
			// When both ends are equal at short date-time precision, as with a single successful
			// backup, protectedto is left empty so the time is not shown twice.
			if (fromString == toString)
			{
				toString = "";
			}
			if (fromTime == DateTime.MinValue || ProtectedToTime == DateTime.MinValue)
			{
				fromString = "";
				toString = "";
			}

			writer.WriteAttributeString("protectedfrom", fromString);
			writer.WriteAttributeString("protectedto", toString);
		}

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			foreach (DatabaseSubBackupSection subBackup in backups)
			{
				subBackup.WriteXml(writer);
			}
		}

		protected override void WriteSectionConditions(XmlTextWriter writer)
		{
			// Do nothing
		}

		#region Methods used by deserialization
		private void Init()
		{
			// The as cast yields null if backups[0] is some other type.
			if (this.firstBackup == null && backups != null && backups.Count > 0)
			{
				firstBackup = backups[0] as DatabaseSubBackupSection;
			}
		}
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// Init runs after the base step so firstBackup is taken from the list as
			// deserialization left it.
			Init();
		}
		#endregion
		#endregion Methods

		#region ISQLDatabaseBackupData Members
		#region IKnowsDataSize Members

		public long DataSize
		{
			get
			{
				long retVal = 0;
				// Negative sizes add nothing: sizes 100, -1 and 50 give 150, and no children give
				// 0.
				foreach (DatabaseSubBackupSection date in backups)
					retVal += date.FileSize > 0 ? date.FileSize : 0;

				return retVal;
			}
		}

		#endregion

		#region IKnowsNumberOfFiles Members

		public long NumberOFFiles
		{
			get { return backups.Count; }
		}

		#endregion

		#region IKnowsDataTransferred Members

		public long DataTransferred
		{
			// Each backup file is counted in full, so transferred bytes equal the summed file
			// sizes; BytesChanged below does the same.
			get { return DataSize; }
		}

		#endregion

		#region IKnowsBytesChanged Members

		public long BytesChanged
		{
			get { return DataSize; }
		}

		#endregion

		#endregion
	}
}
