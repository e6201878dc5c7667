/*
 * Runs one restore, backup or rollback for a single database at a chosen point in time. The work
 * is built from a RestoreOption and the backup files it holds for that time. Callers can map local
 * backup directories to share paths with AddMap before calling Restore or Backup. Those methods
 * then rewrite the matching file paths to the share location. Each operation catches its
 * exceptions, turns them into a BackupCondition and logs them, then returns a result value.
 * Condition and ResultMessage hold the outcome of the last operation.
 */
using System;
using System.IO;
using System.Collections;
using System.Data.SqlClient;

using WelmeVio.DB;
using WelmeVio.Settings;
using WelmeVio.Config;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupEngines.MSSQL;
using WelmeVio.Logging;

namespace SQLRestore
{
	public class SQLRestorePair
	{
		#region
		[LocalizedSetting]
		static string lsSuccessful = "Successful";

		[StaticSetting]
		static int BackupTimeout = 43200;
		#endregion

		public static int SQLRestorePairBackupTimeoutInSeconds
		{
			get
			{
				// Reads the timeout from the registry on every access, falling back to
				// BackupTimeout.
				return ConfigHelper.RegistryOnly.GetPropertyAsInt("",
					"SQLRestorePairBackupTimeoutInSeconds",
					BackupTimeout);
			}
		}

		RestoreOption		restoreOption;
		DateTime			restoreTime;
		Hashtable			directoryMap;
		ISqlDb				sqlDb;
		
		BackupCondition		condition;

		static SQLRestorePair()
		{
			StaticSettings.Load(typeof(SQLRestorePair));
		}

		public SQLRestorePair(ISqlDb sqlDb, RestoreOption restoreOption, DateTime restoreTime)
		{
			this.sqlDb = sqlDb;
			this.restoreOption = restoreOption;
			this.restoreTime = restoreTime;
			// Synchronized, so AddMap calls from more than one thread do not corrupt the table.
			directoryMap = Hashtable.Synchronized(new Hashtable());
		}		

		public string DatabaseName
		{
			get
			{
				return restoreOption.Database;
			}
		}

		public string InstanceName
		{
			get
			{
				return restoreOption.Instance;
			}
		}

		public string[] LocalDirectories
		{
			get
			{
				ArrayList directories = new ArrayList();
				foreach(BackupFileSpecification spec in restoreOption[restoreTime])
				{
					string directory = Path.GetDirectoryName(spec.BackupFilename);
					// UNC paths, which begin with two backslashes, are skipped because they are
					// already share paths. Each remaining directory is listed once.
					if (!directory.StartsWith("\\\\") && !directories.Contains(directory))
					{
						directories.Add(directory);
					}
				}
				return (string[])directories.ToArray(typeof(string));
			}
		}

		public string[] Files
		{
			get
			{
				ArrayList files = new ArrayList();
				foreach(BackupFileSpecification spec in restoreOption[restoreTime])
				{
					string file = Path.GetFileName(spec.BackupFilename);
					// Only file names are compared, so the same name in two directories is listed
					// once.
					if (!files.Contains(file))
					{
						files.Add(file);
					}
				}
				return (string[])files.ToArray(typeof(string));
			}
		}

		public void AddMap(string localDirectory, string sharePath)
		{
			// The first mapping added for a directory wins, and later duplicates are ignored.
			if (!directoryMap.Contains(localDirectory))
				directoryMap.Add(localDirectory, sharePath);
		}

		BackupFileSpecification FixBackupFileSpecIfMapped(BackupFileSpecification spec)
		{
			foreach (string localDirectory in directoryMap.Keys)
			{
				// Compares the exact directory string. For example, with a map from C:\Bak to
				// \\host\share, the file C:\Bak\db.bak becomes \\host\share\db.bak. A file in
				// C:\Bak\sub keeps its original path.
				if (Path.GetDirectoryName(spec.BackupFilename) == localDirectory)
				{
					string sharePath = directoryMap[localDirectory] as string;
					string filename = Path.GetFileName(spec.BackupFilename);
					return new BackupFileSpecification(Path.Combine(sharePath, filename));
				}
			}

			return spec;
		}

		public RestoreResult Restore(ISqlAuth auth)
		{
			// Clears the previous condition, so ResultMessage reports success unless this run sets
			// a new one.
			ResetStatus();

			try
			{
				if (directoryMap.Count > 0)
				{
					// When maps exist, a new option is built with the caller's auth. It holds each
					// file for the restore time, rewritten to its share path where mapped.
					RestoreOption mapRestoreOption = new RestoreOption(restoreOption.Instance, auth, restoreOption.Database);
					foreach(BackupFileSpecification spec in restoreOption[restoreTime])
					{
						BackupFileSpecification mappedSpec = FixBackupFileSpecIfMapped(spec);
					
						mapRestoreOption.Add(mappedSpec);
					}

                    PointInTimeRestore.Restore(mapRestoreOption, restoreTime, sqlDb);
				}
				else
				{					
					PointInTimeRestore.Restore(restoreOption, restoreTime, sqlDb);
				}

				return RestoreResult.Success;
			}
            catch (DatabaseInUseForRestoreException exUsed)
            {
                condition = new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.SQL_DATABASE_IN_USE, exUsed.Message,
                    "SQLRestore");

                EventLog.AlternateLog("SQLRestorePair/Restore", exUsed.ToString());
                EventLog.AlternateLog("SQLRestorePair/Restore", ((int)condition.Code).ToString() + ": " + condition.Description);

                return RestoreResult.InUse;
            }

            catch (SqlException e)
            {
                MSSQLErrorMapper errorMapper = new MSSQLErrorMapper();
                condition = errorMapper.GetConditionForError(e);

                EventLog.AlternateLog("SQLRestorePair/Restore", e.ToString());
                EventLog.AlternateLog("SQLRestorePair/Restore", ((int)condition.Code).ToString() + ": " + condition.Description);                
                return RestoreResult.Failure;
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this one logs only the exception and not the
                // condition code.
                condition = new MSSQLErrorMapper().GetConditionForError(e);
                EventLog.AlternateLog("SQLRestorePair/Restore", e.ToString());                
                return RestoreResult.Failure;
            }
         }

		public bool RevertChanges(ISqlAuth auth, string backupForRevertingChanges)
		{
			// Does not call ResetStatus, so a success here keeps the condition from any earlier
			// failure.
			try
			{
				ISqlServer sqlServer = sqlDb.GetServer(restoreOption.Instance, auth);
				// The restore runs with a single connection and uses only the one file, passing
				// DateTime.MinValue as the time.
				sqlServer.ForceSingleConnectionOnly = true;
				sqlServer.RestoreDatabase(new string[] { backupForRevertingChanges }, DateTime.MinValue, PointInTimeRestore.DefaultTimeout, PointInTimeRestore.SQLPointInTimeRestoreTimeoutInSeconds);
				return true;
            }
            catch (Exception e)
			{
                MSSQLErrorMapper errorMapper = new MSSQLErrorMapper();
                condition = errorMapper.GetConditionForError(e);

                EventLog.AlternateLog("SQLRestorePair/RevertChanges", e.ToString());
                EventLog.AlternateLog("SQLRestorePair/RevertChanges", ((int)condition.Code).ToString() + ": " + condition.Description);
				return false;
			}
		}

		public bool Backup(ISqlAuth auth)
		{
			ResetStatus();

			try
			{
				// The full backup's file is mapped first, so the new backup goes into the share
				// directory when one is mapped.
				BackupFileSpecification spec = FixBackupFileSpecIfMapped(restoreOption.FullBackup);

				string backupFilePath = Path.GetDirectoryName(spec.BackupFilename);

				ISqlServer sqlServer = sqlDb.GetServer(InstanceName, auth);
				string outputFile = "";
				// The name of the file that was written is returned through outputFile, which is
				// not used afterwards.
				sqlServer.BackupDatabase(DatabaseName, backupFilePath,
					WelmeVio.DB.BackupType.Full,
					SQLRestorePairBackupTimeoutInSeconds, out outputFile);

				return true;
			}
            catch (Exception e)
			{
                MSSQLErrorMapper errorMapper = new MSSQLErrorMapper();
                condition = errorMapper.GetConditionForError(e);

                EventLog.AlternateLog("SQLRestorePair/Backup", e.ToString());
                EventLog.AlternateLog("SQLRestorePair/Backup", condition.Code.ToString() + ": " + condition.Description);
				return false;
			}
		}

		public bool BackupForRevertingChanges(ISqlAuth auth, out string backupForRevertingChanges)
		{
			ResetStatus();

			backupForRevertingChanges = "";

            // Create backup
            string tempPath = Environment.GetEnvironmentVariable( "TEMP", EnvironmentVariableTarget.Machine );
            if ( !tempPath.EndsWith( "\\" ) )
                tempPath = tempPath + "\\";

            try
			{
				ISqlServer sqlServer = sqlDb.GetServer(InstanceName, auth);
				sqlServer.BackupDatabase(DatabaseName, tempPath,
					global::WelmeVio.DB.BackupType.Full,
					SQLRestorePairBackupTimeoutInSeconds, out backupForRevertingChanges );

                // The server returns only a file name, so it is joined to the temp path. The full
                // path is what RevertChanges needs later.
                backupForRevertingChanges = Path.Combine( tempPath, backupForRevertingChanges );

				return true;
			}
            catch (Exception e)
			{
                MSSQLErrorMapper errorMapper = new MSSQLErrorMapper();
                condition = errorMapper.GetConditionForError(e);

                EventLog.AlternateLog("SQLRestorePair/BackupBackupForRevertingChanges", e.ToString());
                EventLog.AlternateLog("SQLRestorePair/BackupBackupForRevertingChanges", condition.Code.ToString() + ": " + condition.Description);
				return false;
			}
		}

		public BackupCondition Condition
		{
			get
			{
				return condition;
			}
			set
			{
				condition = value;
			}
		}

		public string ResultMessage
		{
			get
			{
				// A null condition means the last operation succeeded, so the localized success
				// text is shown.
				if (condition != null)
				{
					return condition.Description;
				}
				return lsSuccessful;
			}

		}

		private void ResetStatus()
		{
			condition = null;
		}
	}
}
