using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Preferences;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// The backup database: one row per finished run (job, times, result, catalogue, destination,
	/// engine, the conditions' codes), kept in backups.db in the program's data folder.
	/// </summary>
	public static class BackupDatabaseHelper
	{
		private static readonly object sync = new object();

		public static string DatabasePath
		{
			get { return Path.Combine(BasicPreferences.GetInstance().DataPath, "backups.db"); }
		}

		public static void AddToDatabase(string executionKey, string jobName, DateTime start, DateTime end, BackupReportStatus status,
			string cataloguePath, bool bareMetal, IEnumerable<BackupCondition> conditions, IEnumerable<string> protectedVolumes,
			DestinationType destinationType, string storageName, string backupLabel, string destinationId,
			MediaUsageSection mediaUsage, BackupEngineType engineType)
		{
			lock (sync)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
				using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DatabasePath))
				{
					connection.Open();
					using (SQLiteCommand create = connection.CreateCommand())
					{
						create.CommandText = "CREATE TABLE IF NOT EXISTS Backups (ExecutionKey TEXT, JobName TEXT, StartTime TEXT, EndTime TEXT, Status TEXT, CataloguePath TEXT, BareMetal INTEGER, Conditions TEXT, ProtectedVolumes TEXT, DestinationType TEXT, StorageName TEXT, BackupLabel TEXT, DestinationId TEXT, BackupSize INTEGER, EngineType TEXT)";
						create.ExecuteNonQuery();
					}
					using (SQLiteCommand insert = connection.CreateCommand())
					{
						insert.CommandText = "INSERT INTO Backups VALUES (@executionKey, @jobName, @start, @end, @status, @cataloguePath, @bareMetal, @conditions, @protectedVolumes, @destinationType, @storageName, @backupLabel, @destinationId, @backupSize, @engineType)";
						insert.Parameters.AddWithValue("@executionKey", executionKey);
						insert.Parameters.AddWithValue("@jobName", jobName);
						insert.Parameters.AddWithValue("@start", start.ToString("o"));
						insert.Parameters.AddWithValue("@end", end.ToString("o"));
						insert.Parameters.AddWithValue("@status", status.ToString());
						insert.Parameters.AddWithValue("@cataloguePath", cataloguePath);
						insert.Parameters.AddWithValue("@bareMetal", bareMetal ? 1 : 0);
						insert.Parameters.AddWithValue("@conditions", string.Join(",", (conditions ?? Enumerable.Empty<BackupCondition>()).Select(c => c.Code.ToString())));
						insert.Parameters.AddWithValue("@protectedVolumes", string.Join(",", protectedVolumes ?? Enumerable.Empty<string>()));
						insert.Parameters.AddWithValue("@destinationType", destinationType.ToString());
						insert.Parameters.AddWithValue("@storageName", storageName);
						insert.Parameters.AddWithValue("@backupLabel", backupLabel);
						insert.Parameters.AddWithValue("@destinationId", destinationId);
						insert.Parameters.AddWithValue("@backupSize", mediaUsage == null ? (object)DBNull.Value : ((IKnowsThisBackupSpaceOnMedium)mediaUsage).ThisBackupSpaceOnMedium);
						insert.Parameters.AddWithValue("@engineType", engineType.ToString());
						insert.ExecuteNonQuery();
					}
				}
			}
		}
	}
}
