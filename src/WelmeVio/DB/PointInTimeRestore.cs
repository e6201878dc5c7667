/*
 * Finds backups of one database in search directories, turns them into restore options and
 * restores a chosen option to a point in time. Backups are scanned lazily and cached until the
 * directory list changes. Search filters the cache by server and database, reads each file's
 * metadata to learn when the backup really started, orders the files by timestamp and hands them
 * to GetOptions, which starts a new RestoreOption at each full backup. Restore asks the option for
 * the files needed at the chosen time and passes them to the server.
 */
using System;
using System.Collections;
using WelmeVio.Settings;
using WelmeVio.Config;

namespace WelmeVio.DB
{
	[Serializable]
	public class PointInTimeRestore
	{
		[StaticSetting] static string ssMasterDatabase;
		[StaticSetting] public static int DefaultTimeout;
		[StaticSetting] public static int RestoreTimeout;

		[NonSetting]
		static WelmeVio.DB.MSSql.MSSqlDb dbf = new WelmeVio.DB.MSSql.MSSqlDb();

        public static int SQLPointInTimeRestoreTimeoutInSeconds
        {
             // RestoreTimeout is the fallback when no configured value is found.
             get { return ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", "SQLPointInTimeRestoreTimeoutInSeconds", RestoreTimeout); }
        }

		static PointInTimeRestore()
		{
			ssMasterDatabase = "master";

			DefaultTimeout = 30;	// seconds
			// 12 * 60 * 60 = 43200 seconds.
			RestoreTimeout = 12 * 60 *60;	// 12 hours

			StaticSettings.Load(typeof(PointInTimeRestore));
		}

		private ArrayList searchDirectories;
		private BackupFileSpecification[] backups;

		private BackupFileSpecification[] Backups
		{
			get
			{
				if (backups == null)
					backups = BackupFileSpecification.SearchDirectories((string[]) searchDirectories.ToArray(typeof(string)));
				return backups;
			}
		}

		public string[] SearchDirectories
		{
			get { return (string[]) searchDirectories.ToArray(typeof(string)); } 
		}

		public PointInTimeRestore()
		{
			searchDirectories = new ArrayList();
		}

		public void AddSearchDirectory(string directory)
		{
			if (!searchDirectories.Contains(directory))
			{
				searchDirectories.Add(directory);
				// Clears the cache so the next Backups read rescans.
				backups = null;
			}
		}

		public void RemoveSearchDirectory(string directory)
		{
			if (searchDirectories.Contains(directory))
			{
				searchDirectories.Remove(directory);
				backups = null;
			}
		}

		public bool IsBackupFileAvailableForServer(string server)
		{
			foreach(BackupFileSpecification backup in this.Backups)
				if (dbf.GetName(server).Matches(backup.Server))
					return true;
			return false;
		}

		public string[] GetAvailableServerNames()
		{
			//uppercase
			ArrayList names = new ArrayList();
			foreach (BackupFileSpecification backup in this.Backups)
				if (!names.Contains(backup.Server.ToUpper()))
				    names.Add(dbf.GetName(backup.Server).Name.ToUpper());
			return (string[]) names.ToArray(typeof(string));
		}

		public string[] GetAvailableDatabaseNames(string serverName)
		{
			ArrayList dbNames = new ArrayList();

			// Skips master and returns each database name once, lowercased.
			foreach (BackupFileSpecification backup in this.Backups)
				if (dbf.GetName(serverName).Matches(backup.Server) 
					&& backup.Database.ToLower() != ssMasterDatabase	// ignore some databases (add t-logs?
					&& !dbNames.Contains(backup.Database.ToLower()))	// avoid duplicates
					{
						dbNames.Add(backup.Database.ToLower());
					}

			return (string[]) dbNames.ToArray(typeof(string));
		}

		public RestoreOptionsNavigator Search(string instance, string database, ISqlAuth auth, IBackupFilenameRemapper remapper, DateTime pointInTime)
		{
			ISqlServer server = dbf.GetServer(instance, auth);

			SortedList sortedBackups = new SortedList();

			// go through each backup
			foreach(BackupFileSpecification backup in this.Backups)
			{
				bool serverIsMatch = server.Name.Matches(backup.Server);
				// if the backup server name is comparable
				if (serverIsMatch)
				{
					// and the database name is the same
					if (backup.Database.ToLower() == database.ToLower())
					{

						// A backup whose metadata can't be read keeps its file time as
						// BackupStartDate.
						try
						{
							string backupFilename = remapper == null ? backup.BackupFilename : remapper.RemapBackupFilename(backup);

							BackupMetaData metaData = server.GetBackupMetaData(backupFilename, 30);
							backup.BackupStartDate = metaData.BackupStartDate;
						}
						catch
						{
						}

						// sort them by backup date
						DateTime backupDate = backup.BackupDateTime;

                        // SortedList rejects duplicate keys, so equal timestamps are nudged
                        // forward one tick at a time: two backups at time T go in at T and T plus
                        // one tick, in scan order.
                        while (sortedBackups.ContainsKey(backupDate))
                        {
                            backupDate = backupDate.AddTicks(1);
                        }

						sortedBackups.Add(backupDate, backup);
					}
				}
			}
			// get the options for this db/pit
			BackupFileSpecification[] sortedArr = (BackupFileSpecification[]) (new ArrayList(sortedBackups.Values)).ToArray(typeof(BackupFileSpecification));
			// GetOptions filters again by instance and database; RestoreOptions.AddFile drops
			// files that come before the first full backup.
			RestoreOptions options			= GetOptions(instance, auth, database, sortedArr);

			// return the navigator over those options
			return options.CreateNavigator();
		}

		public RestoreOptions GetOptions(string instance, ISqlAuth auth, string database, BackupFileSpecification[] backups)
		{
			RestoreOptions options	= new RestoreOptions(instance, auth, database);

			foreach(BackupFileSpecification backup in backups)
				if (dbf.GetName(instance).Matches(backup.Server) && backup.Database.ToLower() == database.ToLower())
					options.AddFile(backup);

			return options;
		}

		public static void Restore(RestoreOption restoreOption, DateTime pointInTime, ISqlDb sqldb)
		{
			ISqlServer server = (sqldb ?? dbf).GetServer(restoreOption.Instance, restoreOption.Auth);
			server.ForceSingleConnectionOnly = true;

			ArrayList backupFilenames = new ArrayList();
			// The indexer yields the option's files in order, up to and including the first one
			// that starts after pointInTime.
			foreach(BackupFileSpecification spec in restoreOption[pointInTime])
			{
				backupFilenames.Add(spec.BackupFilename);
			}

			string[] backups = (string[])backupFilenames.ToArray(typeof(string));
			// DefaultTimeout (30 seconds unless settings change it) and the configured restore
			// timeout are both passed.
			server.RestoreDatabase(backups, pointInTime, DefaultTimeout, SQLPointInTimeRestoreTimeoutInSeconds);
		}
	}
}
