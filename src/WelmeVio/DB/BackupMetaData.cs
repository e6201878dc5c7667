/*
 * Holds what ISqlServer.GetBackupMetaData returns for a backup file: its start time, which
 * PointInTimeRestore.Search copies onto the matching specification, and its data files.
 */
using System;

namespace WelmeVio.DB
{
	[Serializable]
	public class BackupMetaData
	{
		private DateTime backupStartDate;
		private DatabaseFile[] dataFiles;

		public DateTime BackupStartDate
		{
			get { return backupStartDate; }
			set { backupStartDate = value; }
		}
		public DatabaseFile[] DataFiles
		{
			get { return dataFiles; }
			set { dataFiles = value; }
		}
	}
}
