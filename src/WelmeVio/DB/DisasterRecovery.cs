/*
 * Finds master-database backups belonging to one server among the backup files in a set of
 * directories. Adding or removing a directory clears the cached list, and MasterBackups rebuilds
 * it on its next read through FindMasterBackups, which scans with SearchDirectories, keeps backups
 * whose server name matches and whose database is master, and sorts them by backup time.
 */
using System;
using System.Collections;
using WelmeVio.Settings;
using WelmeVio.Activities;
using WelmeVio.Config;

namespace WelmeVio.DB
{
	/// <summary>
	/// Enables discovery of system and user databases available for restore from a given directory structure.
	/// </summary>
	[Serializable]
	public class DisasterRecovery
	{
		[StaticSetting] static string ssMasterDatabaseName;

		static DisasterRecovery()
		{
			ssMasterDatabaseName = "master";

			StaticSettings.Load(typeof(DisasterRecovery));
		}

		private ArrayList directories = new ArrayList();
		/// <summary>
		/// Starts empty rather than null, so MasterBackups returns no names until a directory
		/// change clears it and triggers a scan.
		/// </summary>
		private ArrayList masterBackups = new ArrayList();
		private ISqlDb sqlDb;
		private string server;

		public string Server { get { return server; } }
		public string[] Directories { get { return (string[]) directories.ToArray(typeof(string)); } }
		public string[] MasterBackups {
			get {
				if (masterBackups == null)
				{
					masterBackups = new ArrayList();
					foreach(BackupFileSpecification bFile in FindMasterBackups())
					{
						masterBackups.Add(bFile.BackupFilename);
					}
				}
				return (string[])masterBackups.ToArray(typeof(string));
			}}

		public DisasterRecovery(ISqlDb sqlDb, string server)
		{
			this.sqlDb = sqlDb;
			this.server = server;
		}

		public void AddDirectory(string directory)
		{
			if (String.IsNullOrEmpty(directory))
				return;

			if (this.directories == null)
				directories = new ArrayList();

			if (!directories.Contains(directory))
			{
				directories.Add(directory);
				this.masterBackups = null;
			}
				
		}

		public void RemoveDirectory(string directory)
		{
			if (String.IsNullOrEmpty(directory) || this.directories == null)
				return;

			if (this.directories.Contains(directory))
			{
				directories.Remove(directory);
				this.masterBackups = null;
			}
		}

		private BackupFileSpecification[] FindMasterBackups()
		{
			BackupFileSpecification[] backups
				= BackupFileSpecification.SearchDirectories((string[]) directories.ToArray(typeof(string)));

			ArrayList masterBackups = new ArrayList();

			foreach(BackupFileSpecification backup in backups)
			{
				// The database name is lowercased before comparison, so MASTER and master both
				// match.
				if (sqlDb.GetName(Server).Matches(backup.Server) 
					&& backup.Database.ToLower() == ssMasterDatabaseName)
					masterBackups.Add(backup);
			}
			// Sorts through CompareTo: by file timestamp, then start time, which here equals the
			// file time since none is set.
			masterBackups.Sort();
			return (BackupFileSpecification[])masterBackups.ToArray(typeof(BackupFileSpecification));
		}
	}
}
