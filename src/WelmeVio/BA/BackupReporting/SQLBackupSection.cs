/*
 * Builds the report section for one SQL Server backup: it holds an instance name, a database type,
 * a list of per-database child sections and a total size on medium, and renders them as plain text
 * or XML. AddDatabase stores each child and folds its status into this section's status.
 * Conditions are merged from this section and every database, then passed through
 * GetUniqueConditions. Size figures are summed over the databases, and the size on medium is set
 * separately through SetAllBackupsSizeOnMedium.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
	[Serializable]
	[ClassSetting( ClassSectionType.OnlyClassesInUse )]
	[SettingContext( "Information that may appear in the report for an SQL backup, html or plaintext",
		"MC_tm_rep_plain_sql.jpg"
		)]
	public class SQLBackupSection : BackupReportSection, ISQLServerSection
		, IKnowsDataSize, IKnowsDataTransferred, IKnowsBytesChanged, IKnowsNumberOfFiles
		, IKnowsAllBackupsSizeOnMedium
	{
		[LocalizedSetting]
		public static string lsShortName = "SQL Server";

		[LocalizedSetting]
		private static string lsSectionHeader = "SQL Backup summary";

		[LocalizedSetting]
		[LocalizedSettingVerification( LocalizedState.RequiresReplacementPattern )]
		private static string lsInstanceFormat = "Server instance: {0}\n";

		[LocalizedSetting]
		[LocalizedSettingVerification( LocalizedState.RequiresReplacementPattern )]
		private static string lsDatabaseTypeFormat = "Database type: {0}\n";

		[LocalizedSetting]
		[LocalizedSettingVerification( LocalizedState.RequiresAllReplacementPatterns )]
		private static string lsSQLDatabasesOn = "{0} database(s) on {1}";
		
		[LocalizedSetting]
		private static string lsBackupDetailsHeader = "Backup Details";

		[LocalizedSetting]
		private static string lsSizeOnMedium = "Size on medium";

		[LocalizedSetting]
		private static string lsNoBackups = "There were no backups.";
		[LocalizedSetting]
		private static string lsNumberOfBackups1 = "There were";
		[LocalizedSetting]
		private static string lsNumberOfBackups2 = "backups in total:";
		[LocalizedSetting]
		private static string lsAll = "all";
		[LocalizedSetting]
		private static string lsAnd = "and";
		[LocalizedSetting]
		private static string lsSingleSucceeded = "was successful";
		[LocalizedSetting]
		private static string lsMultipleSucceeded = "were successful";
		[LocalizedSetting]
		private static string lsFailed = "failed";

		// for SQLBackup
		[Setting]
		private string instance = null;
		[Setting]
		private string databaseType = null;
		
		[Setting]
		private ArrayList databases;
		[Setting]
		private long allBackupsSizeOnMedium = 0;

		public string Instance
		{
			get
			{
				return this.instance;
			}
			set
			{
				this.instance = value;
			}
		}

		public string DatabaseType
		{
			get
			{
				return this.databaseType;
			}
			set
			{
				this.databaseType = value;
			}
		}

		public override string ShortName
		{
			get
			{
				return lsShortName;
			}
		}

		public DatabaseBackupSection[] Databases
		{
			get
			{
				// Copies the list into a new typed array on each call, so changing the returned
				// array does not change the section's own list.
				return (DatabaseBackupSection[]) databases.ToArray( typeof( DatabaseBackupSection ) );
			}
		}
		
		public override IList<BackupCondition> Conditions
		{
			get
			{
				// Starts from this section's own conditions and appends each database's in list
				// order before duplicates are reduced.
				List<BackupCondition> allConditions = new List<BackupCondition>( base.Conditions );
				foreach( DatabaseBackupSection database in databases )
				{
					allConditions.AddRange( database.Conditions );
				}

				return GetUniqueConditions( allConditions );
			}
		}
	
		public SQLBackupSection()
		{
			this.databases = new ArrayList();
		}

		static SQLBackupSection()
		{
			StaticSettings.Load( typeof( SQLBackupSection ) );
		}

		public SQLBackupSection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// The database is added to the list before the status update runs, so the all-databases
		/// check in UpdateStatusByChildSection already sees it.
		/// </summary>
		public void AddDatabase( DatabaseBackupSection database )
		{
			this.databases.Add( database );
			UpdateStatusByChildSection( database );
		}

		public void ReportMissingDatabases(string[] missingDatabases)
		{
			// For missing {"A","B"} on instance "SRV1" this gives "2 database(s) on SRV1 (A,B)".
			// An empty array gives "0 database(s) on SRV1", and the warning is still added.
			string text = string.Format( lsSQLDatabasesOn, missingDatabases.Length, Instance );
			if( missingDatabases.Length > 0 )
			{
				text = string.Format( "{0} ({1})", text, string.Join( ",", missingDatabases ) );
			}
			text = HTMLEncode( text, true );
			AddCondition( new BackupCondition( BackupConditionSeverity.MajorWarning, BackupConditionEnum.SQL_DATABASES_NOT_FOUND, text, "MSSQLEngine" ) );
		}
		
		/// <summary>
		/// If this section is Errors and the new child is not MajorWarnings, the status drops to
		/// MajorWarnings and the base update is skipped. Otherwise, after the base update, a
		/// MajorWarnings status becomes Errors when every database is at MajorWarnings. For
		/// example, two databases both at MajorWarnings give Errors, and adding a third at another
		/// status brings the section back to MajorWarnings.
		/// </summary>
		protected override void UpdateStatusByChildSection( BackupReportSection section )
		{
			if( (this.Status == BackupReportStatus.Errors) && (section.Status != BackupReportStatus.MajorWarnings) )
			{
				this.Status = BackupReportStatus.MajorWarnings;
				return;
			}

			base.UpdateStatusByChildSection( section );

			if( this.Status == BackupReportStatus.MajorWarnings )
			{
				foreach( DatabaseBackupSection database in this.databases )
				{
					if( database.Status != BackupReportStatus.MajorWarnings )
					{
						return;
					}
				}

				this.Status = BackupReportStatus.Errors;
			}
		}

		/// <summary>
		/// Writes the header with the current status, the instance and type lines, this section's
		/// conditions and a break, then appends each database's own text in the order added.
		/// </summary>
		public override string ToPlainText() 
		{
			StringBuilder sb = new StringBuilder();


			sb.AppendFormat( TextMajorHeader( lsSectionHeader, Status ) );
			sb.AppendFormat( lsInstanceFormat, Instance );
			sb.AppendFormat( lsDatabaseTypeFormat, DatabaseType );
			sb.Append( this.TextConditions() );
			sb.Append( TextSmallBreak() );

			foreach( DatabaseBackupSection dr in databases ) 
			{
				sb.Append( dr.ToPlainText() );
			}

			return sb.ToString();
		}

		protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
		{

			base.WriteSectionAttributes (writer, type, isGroup, status);
			writer.WriteAttributeString("instancename", this.Instance);
			writer.WriteAttributeString("databasetype", this.DatabaseType);
			// A size of zero, including the field's initial value, leaves the attribute out.
			if (this.allBackupsSizeOnMedium > 0)
			{
				writer.WriteAttributeString("allbackupssizeonmedium", SimpleByteSizeFormatter.FormatSize(this.allBackupsSizeOnMedium));
			}
		}

		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// Each database writes its own XML inside this section's element, in the order added.
			foreach( DatabaseBackupSection dr in this.databases )
			{
				dr.WriteXml( writer );
			}
		}

		#region DataProvider

		public long DataSize 
		{
			get
			{
				// Negative values reported by a database count as zero. For example, databases
				// reporting 100, -1 and 50 give 150.
				long total = 0 ;
				foreach( IKnowsDataSize data in databases )
				{
					total+= (data.DataSize < 0 ? 0 : data.DataSize );
				}
				return total;
			}
		}
		
		public long NumberOFFiles
		{
			get
			{
				// Same summing rule as DataSize: databases with 3, -1 and 4 files give 7.
				long total = 0 ;
				foreach( IKnowsNumberOfFiles data in databases )
				{
					total+= (data.NumberOFFiles < 0 ? 0 : data.NumberOFFiles );
				}
				return total;
			}
		}

		public long DataTransferred 
		{
			get
			{
				// Transferred bytes and changed bytes both equal the summed DataSize rather than
				// separate figures.
				return this.DataSize;
			}
		}
		
		public long BytesChanged 
		{
			get
			{
				return this.DataSize;
			}
		}

		public long AllBackupsSizeOnMedium
		{
			get
			{
				return allBackupsSizeOnMedium;
			}
		}

		public void SetAllBackupsSizeOnMedium( long size )
		{
			// The value is stored as given, with no range check. Only positive values reach the
			// XML output.
			allBackupsSizeOnMedium = size;
		}
		#endregion
	}
}
