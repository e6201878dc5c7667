namespace WelmeVio.DB.MSSql
{
	#region Namespaces

	using System;
	using WelmeVio.Settings;
	using WelmeVio.Globalization;
	using WelmeVio.Logging;
	using IDesign.Threading;
	using IDesign.Helpers;
	using System.Collections;
	using System.Data.SqlClient;
	using System.Data;
	using System.Data.Sql;
	using System.IO;
	using WelmeVio.Software;
	using System.Threading;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
using WelmeVio.SupportedApplications;
using BackupType = WelmeVio.DB.BackupType;

	#endregion

	/// <summary>
	/// Summary description for MSSql_TSQL.
	/// </summary>
	[Serializable]
	public class MSSql_TSQL : LoggingBase, IMSSql, ILoggable
	{
		#region Data

		private bool forceRestoreOnly = false;
		private bool forceSingleConnectionOnly = false;
		private object forceSingleConnectionLock = new object();

		/// <summary>
		/// Forces all access to be single threaded.
		/// </summary>
		/// <value><c>true</c> if [force single connection only]; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// <para>
		///	SqlConnection collection pooling creates new connections when previous ones haven't freed up, and this causes
		///	PrineRex to deadlock at times.
		///	</para>
		///	<para>
		///	For example: If you set Event Logging to use SQL Server, then backup or restore a SQL Server database, you are at
		///	risk of deadlocking PrineRex when an Event Log message is saved to SQL Server.
		///	</para>
		/// </remarks>
		public bool ForceSingleConnectionOnly
		{
			get
			{
				return this.forceSingleConnectionOnly;
			}
			set
			{
				// Turning single-connection mode off is ignored while restore-only mode is on.
				// Turning it on is always allowed.
				if (this.ForceRestoreOnly && (value == false))
				{
					// Can't change this if ForceRestoreOnly is true: ForceRestoreOnly overrides
					return;
				}

				this.forceSingleConnectionOnly = value;
			}
		}

		/// <summary>
		/// If set, all that can be performed is TestConnection and Restore. Any other access will throw an InvalidOperation exception.
		/// </summary>
		/// <value><c>true</c> if [force restore only]; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// <para>
		///	This is specifically designed for usage from 3rd parties, where PrineRex cannot be evaluated due to BA key restrictions to specific servers.
		///	The 3rd party can then provide ForceRestoreOnly = true, and 
		///	</para>
		///	<para>
		///	SqlConnection collection pooling creates new connections when previous ones haven't freed up, and this causes
		///	PrineRex to deadlock at times.
		///	</para>
		///	<para>
		///	For example: If you set Event Logging to use SQL Server, then backup or restore a SQL Server database, you are at
		///	risk of deadlocking PrineRex when an Event Log message is saved to SQL Server.
		///	</para>
		/// </remarks>
		public bool ForceRestoreOnly
		{
			get
			{
				return this.forceRestoreOnly;
			}
			set
			{
				this.forceRestoreOnly = value;
				// Setting this through the property also switches single-connection mode on or off
				// with it; the order lets the setter accept false after restore-only is cleared.
				this.ForceSingleConnectionOnly = value;
			}
		}

		[LocalizedSettingAttribute]
		protected static string lsWarningTailLogNotBackedUp = "Warning: Tail-log not backed up for SQL2005 full/bulk-logged database prior to restore - performing tail-log backup";

		[field: NonSerialized]
		public event System.ComponentModel.CancelEventHandler AboutToKillProcessesForRestore;

		/// <summary></summary>
		protected virtual void OnAboutToKillProcessesForRestore()
		{
			IDesign.Threading.CancelEventArgs d = new IDesign.Threading.CancelEventArgs();

			EventsHelper.UnsafeFire(AboutToKillProcessesForRestore, this, d);

			if (d.Cancel)
			{
				throw new UserCancelledException(STR_UserDeniedAccessToKillProcessesRequiredForRestor);
			}
		}

		[LocalizedSettingAttribute]
		[LocalizedSettingVerification(1, new string[] { })]
		protected static string lsWarningKillingProcessForRestoreFormat = "Warning: Attemting to kill process {0} prior to Restore";

		[LocalizedSettingAttribute]
		protected static string lsWarningRestoreFailedMayBeRetried = "Warning: Restore failed, but if allowed will be retried after re-creating the database";

		[LocalizedSettingAttribute]
		protected static string lsErrorRestoreFailedNoRetry = "Error: Restore failed";

		#endregion

		#region Localizable Strings

		[LocalizedSettingAttribute]
		protected static string STR_CannotPerformARestoreAsAtLeastOneUserSessionWasn = "Cannot perform a restore as at least one user session wasn't killed as expected, or new sessions now exist";

		[LocalizedSettingAttribute]
		protected static string STR_UserDeniedAccessToKillProcessesRequiredForRestor = "The user denied PrineRex access to kill processes required for restore. Restore cancelled.";

		[LocalizedSettingAttribute]
		[LocalizedSettingVerification(1, new string[] { })]
		protected static string STR_CannotPerformARestoreAsAUserIsActiveInTheSystemS = "Cannot perform a restore as a user is active in the system: spid={0}";

		[LocalizedSettingAttribute]
		[LocalizedSettingVerification(1, new string[] { })]
		protected static string STR_CannotPerformARestoreAsAUserSessionCouldntBeKill = "Cannot perform a restore as a user session couldn't be killed: spid={0}";

		[LocalizedSettingAttribute]
		private static string lsUserDeniedAccessToRecreateTheDatabaseToRetryAFailedRestore = "The user denied PrineRex access to recreate the database to retry a failed restore";

		[field: NonSerialized]
		public event CancelBackupEventHandler AboutToRecreateDatabaseToRetryFailedRestore;

		/// <summary></summary>
		protected virtual void OnAboutToRecreateDatabaseToRetryFailedRestore(BackupFileSpecification backupSpec)
		{
			CancelBackupEventArgs d = new CancelBackupEventArgs(backupSpec, false);

			EventsHelper.UnsafeFire(AboutToRecreateDatabaseToRetryFailedRestore, this, d);

			if (d.Cancel)
			{
				throw new UserCancelledException(lsUserDeniedAccessToRecreateTheDatabaseToRetryAFailedRestore);
			}
		}

		#endregion

		#region Other

		[field: NonSerialized]
		public event MSSqlMessageEventHandler SqlMessage;

		/// <summary></summary>
		protected virtual void OnSqlMessage(SqlError message)
		{
			MSSqlMessageEventArgs d = new MSSqlMessageEventArgs(message);

			EventsHelper.UnsafeFire(this.SqlMessage, this, d);
		}

		private void Connection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			foreach (SqlError sqlError in e.Errors)
			{
				this.OnSqlMessage(sqlError);
			}

			return;
		}

		[Serializable]
		public class ConnectionMessagesReceiver
		{
			public ConnectionMessagesReceiver(SqlConnection connection)
			{
				return;
			}
		}

		[field: NonSerialized]
		public event System.EventHandler<MSSqlFileRestoreEventArgs> FileRestoreStarted;
		/// <summary></summary>
		protected virtual void OnFileRestoreStarted(BackupFileSpecification details)
		{
			MSSqlFileRestoreEventArgs d = new MSSqlFileRestoreEventArgs(details);
			EventsHelper.UnsafeFire(this.FileRestoreStarted, this, d);
		}

		[field: NonSerialized]
		public event System.EventHandler<MSSqlFileRestoreCompletedEventArgs> FileRestoreCompleted;
		/// <summary></summary>
		protected virtual void OnFileRestoreCompleted(BackupFileSpecification details, bool restored, bool skipped)
		{
			MSSqlFileRestoreCompletedEventArgs d = new MSSqlFileRestoreCompletedEventArgs(details, restored, skipped);
			EventsHelper.UnsafeFire(this.FileRestoreCompleted, this, d);
		}

		[IgnoreLocalizedSettingAttribute]
		protected static string lsErrorNoDatabaseProvided = "No database provided for BackupDatabase";

		[IgnoreLocalizedSettingAttribute]
		[LocalizedSettingVerification(1, new string[] { })]
		protected static string lsErrorUnknownBackupTypeFormat = "Unknown BackupType '{0}' in BackupDatabase";

		[StaticSettingAttribute]
		protected static string lsTempDbName = "tempdb";

		[StaticSettingAttribute]
		protected static string lsMasterDbName = "master";

		[StaticSettingAttribute]
		protected static ArrayList SystemDatabases = new ArrayList(new string[] { "master", "model", "msdb" });

		[StaticSettingAttribute]
		protected static string GetDatabasesSql = "select name from master.dbo.sysdatabases";

		[StaticSettingAttribute]
		protected static string BackupDatabaseFullSqlFormat = "backup database [{0}] to Disk = '{1}' WITH FORMAT, NAME = 'Full backup on {2:dd MMMM yyyy HH:mm:ss} by {3}'";

		[StaticSettingAttribute]
		protected static string BackupDatabaseDiffSqlFormat = "backup database [{0}] to Disk = '{1}' WITH differential, FORMAT, NAME = 'Differential backup on {2:dd MMMM yyyy HH:mm:ss} by {3}'";

		[StaticSettingAttribute]
		protected static string EnsureDatabaseRecoveryFullSqlFormat = "Alter database [{0}] set recovery full";

		/// <summary>
		/// {4} carries ",NORECOVERY" for a tail-log backup taken before a restore, and is empty
		/// otherwise.
		/// </summary>
		[StaticSettingAttribute]
		protected static string BackupDatabaseTranLogSqlFormat = "backup log [{0}] to Disk = '{1}' WITH FORMAT{4}, NAME = 'Transaction log backup on {2:dd MMMM yyyy HH:mm:ss} by {3}'";

		[StaticSettingAttribute]
		protected static string RestoreDatabaseSqlFormat = "set dateformat mdy restore {0} [{1}] from Disk ='{2}' {3}";

		[StaticSettingAttribute]
		protected static string RestoreOptionsKeyword = "with";

		[StaticSettingAttribute]
		protected static string RecoveryOptionFormat = "{0}recovery";

		/// <summary>
		/// The month-day-year order must match "set dateformat mdy" in RestoreDatabaseSqlFormat,
		/// otherwise the day and month would swap. For example, 3 Feb 2021 14:05:00 gives '02/03/21
		/// 14:05:00'.
		/// </summary>
		[StaticSettingAttribute]
		protected static string StopAtOptionFormat = "stopat='{0:MM/dd/yy HH:mm:ss}'";

		[StaticSettingAttribute]
		protected static string ForceOption = "replace";

		[StaticSettingAttribute]
		protected static string STR_RestoreHeaderonlyFromDisk = "restore headeronly from disk='{0}'";

		[StaticSettingAttribute]
		protected static string STR_RestoreFilelistonlyFromDisk = "restore filelistonly from disk='{0}'";

		[StaticSettingAttribute]
		protected static string STR_SelectSpid = "select @@spid";

		[StaticSettingAttribute]
		protected static string STR_ExecSp_who = "exec sp_who";

		[StaticSettingAttribute]
		protected static string STR_Kill = "kill {0}";

		static MSSql_TSQL()
		{
			StaticSettings.Load(typeof(MSSql_TSQL));
			return;
		}

		/// <summary></summary>
		public MSSql_TSQL()
		{
			return;
		}

		/// <summary></summary>
		public SqlDataReader ExecuteReader(string server, MSSqlAuth auth, string sqlCommand, int timeout, bool useMaster)
		{
			SqlCommand command = this.CreateCommand(server, auth, sqlCommand, timeout, useMaster);
            EventLog.LogDebug("MSSql_TSQL", "ExecuteReader", sqlCommand);

            try
			{
				// CloseConnection ties the connection to the reader: callers must close the
				// reader, or the connection stays open.
				return command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException sqlex)
			{
				// Server errors are forwarded to SqlMessage listeners before rethrowing, so they
				// see failures as well as info messages.
				foreach (SqlError err in sqlex.Errors)
				{
					this.OnSqlMessage(err);
				}

				command.Connection.Close();
				throw;
			}
		}

		/// <summary></summary>
		public void ExecuteNonQuery(string server, MSSqlAuth auth, string sqlCommand, int timeout, bool useMaster)
		{
			SqlCommand command = this.CreateCommand(server, auth, sqlCommand, timeout, useMaster);
            EventLog.LogDebug("MSSql_TSQL", "ExecuteNonQuery", sqlCommand);

            try
			{
				command.ExecuteNonQuery();
			}
			catch (SqlException sqlex)
			{
				foreach (SqlError err in sqlex.Errors)
				{
					this.OnSqlMessage(err);
				}

				throw;
			}
			finally
			{
				// Each call opens its own connection, and it is always closed here, even on
				// failure.
				command.Connection.Close();
			}
		}

		/// <summary></summary>
		public virtual string[] GetInstances()
		{
            // Server Core is checked first so that the enumerator type is never touched there.
            if(WindowsInfo.Instance.IsCoreOnly)
            {
                // SqlDataSourceEnumerator not supported on core editions as per https://www.microsoft.com/en-us/download/confirmation.aspx?id=56042
                return new string[0];
            }

			try
			{
				List<string> instanceNames = SqlDataSourceEnumerator_GetDataSources(true);

				return instanceNames.ToArray();
			}
			catch (System.Exception)
			{
				return new string[0];
			}
		}

		/// <summary></summary>
		[MethodImpl(MethodImplOptions.NoInlining)] // Inlining would mean loading the DLL, which will fail and throw an exception
		private static List<string> SqlDataSourceEnumerator_GetDataSources(bool skipIfNoVersion)
		{
            List<string> result = new List<string>();

			SqlDataSourceEnumerator enumerator = SqlDataSourceEnumerator.Instance; // returned 1200 odd local at times (i.e. as well as whatever the server actually was that we're interested in)
			DataTable instances = enumerator.GetDataSources();

			foreach (DataRow instance in instances.Rows)
			{
				try
				{
                    // Rows without a version are skipped; they are not treated as reachable
                    // instances.
                    if ((instance["Version"] == System.DBNull.Value) || String.IsNullOrEmpty(Convert.ToString(instance["Version"])))
                    {
                        continue;
                    }
                    string serverName = instance["ServerName"].ToString();

                    // Named instances become "server\instance". The default instance keeps the
                    // bare server name.
                    if ((instance["InstanceName"] != System.DBNull.Value) && !String.IsNullOrEmpty(Convert.ToString(instance["InstanceName"]).Trim()))
                    {
                        serverName += "\\" + Convert.ToString(instance["InstanceName"]).Trim();
                    }

					result.Add(serverName);
				}
				catch (Exception ex)
				{
					WelmeVio.Logging.EventLog.AlternateLog("SqlDataSourceEnumerator", string.Format("issue with GetDataSources record: ServerName={0}, InstanceName={1}, Version={2} - {3}", instance["ServerName"], instance["InstanceName"], instance["Version"], ex.ToString()));
				}
			}

			return result;
		}

		/// <summary></summary>
		public string[] GetDatabases(string server, MSSqlAuth auth, DatabaseTypes types, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to GetDatabases");
			}

			if (types == DatabaseTypes.None)
			{
				return new string[0];
			}

			if (this.ForceSingleConnectionOnly)
			{
				// The lock is only taken when the flag is set, and the same flag is read again in
				// finally. Changing the flag while a call is running could unbalance Enter and
				// Exit.
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				ArrayList names = new ArrayList();

				SqlDataReader reader = null;
				// Catch exceptions: Either could not connect due to no instance found or sql server is not running
				try
				{
					// Use master for when connecting to a named instance
					reader = this.ExecuteReader(server, auth, GetDatabasesSql, timeout, true);
					// tempdb is skipped because it is rebuilt on every server start and cannot be
					// backed up.
					while (!reader.IsClosed && reader.Read())
					{
						string theDatabaseName = string.Copy(reader.GetString(0));

						// The name is lowercased before comparison, so the system list must hold
						// lowercase names.
						if ((theDatabaseName == null) || (theDatabaseName.ToLower() == lsTempDbName))
						{
							continue;
						}

						bool isTheSystemDatabase = this.IsSystemDatabase(theDatabaseName);

						if (((types & DatabaseTypes.System) == 0) && isTheSystemDatabase)
						{
							continue;
						}

						if (((types & DatabaseTypes.User) == 0) && !isTheSystemDatabase)
						{
							continue;
						}

						names.Add(theDatabaseName);
					}
				}
				catch (Exception ex)
				{
					// Connection or query failures are logged and turned into an empty list rather
					// than thrown.
					this.LogError(ErrorLevel.Major, "", string.Format("{0} fails.", "GetDatabases"), ex);
					return new string[0];
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch
						{
						}
					}
				}

				return (string[])names.ToArray(typeof(string));
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary></summary>
		public DatabaseStatus GetDatabaseStatus(string instance, MSSqlAuth auth, string database, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to GetDatabaseStatus");
			}

			string status;

			// The status assignment is not used: with a null name the Replace call below throws,
			// and the catch stores the exception message as the status.
			if (database == null)
			{
				status = "NULL";
			}

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				SqlDataReader reader = null;
				// Catch exceptions: Either could not connect due to no instance found or sql server is not running
				try
				{
					// Use master for when connecting to a named instance
					reader = this.ExecuteReader(instance, auth, "select databasepropertyex('" + database.Replace("'", "''") + "', 'status')", timeout, true);
					reader.Read();
					status = reader[0].ToString();
				}
				catch (Exception ex)
				{
					status = (ex.Message);
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch
						{
						}
					}
				}

				// Only the exact status ONLINE, in any case, counts as usable. Error messages
				// stored as the status count as not online.
				return new DatabaseStatus(status, (status != null) && (status.ToUpper() == "ONLINE"));
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary></summary>
		public bool IsSystemDatabase(string database)
		{
			return ((database != null) && (SystemDatabases.Contains(database.ToLower())));
		}

		/// <summary></summary>
		public bool TestConnection(string instance, MSSqlAuth auth, int timeout, out Exception ex)
		{
			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				ex = null;
				IDbConnection conn = null;
				try
				{
					conn = this.GetConnection(instance, auth, false, timeout);
					conn.Open();

					return true;
				}
				catch (Exception connectException)
				{
					ex = connectException;
					return false;
				}
				finally
				{
					try
					{
						if (conn != null)
						{
							conn.Close();
						}
					}
					catch
					{
					}
				}
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary></summary>
		public void BackupDatabase(string server, MSSqlAuth auth, string database, string toPath, BackupType type, int backupTimeout, out string writtenFileName)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to BackupDatabase");
			}

			if (toPath == null)
			{
				toPath = string.Empty;
			}

			if (string.IsNullOrEmpty(database))
			{
				throw new ArgumentException(lsErrorNoDatabaseProvided, database);
			}

			string sql = GetBackupSql(server, database, toPath, type, false, out writtenFileName);

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				this.ExecuteNonQuery(server, auth, sql, backupTimeout, true);
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}

			return;
		}

		private static string GetBackupSql(string server, string database, string toPath, BackupType type, bool backupTail, out string toFileName)
		{
			// The file name is built from the current time, so each call produces a new file name
			// that is returned to the caller.
			toFileName = BackupFileSpecification.GetBackupFilename(server, database, DateTimeEx.Now, type);

			string format = null;
			string continueRecovery = backupTail ? ",NORECOVERY" : "";
			switch (type)
			{
				case BackupType.Full:
				{
					format = BackupDatabaseFullSqlFormat;
					break;
				}
				case BackupType.Differential:
				{
					format = BackupDatabaseDiffSqlFormat;
					break;
				}
				case BackupType.TransactionLog:
				{
					// SQL Server does not support log backups of master, so this fails before any
					// SQL is sent.
					if (database.ToLower() == "master")
					{
						throw new MasterTransactionalBackupsNotSupportedException();
					}

					format = BackupDatabaseTranLogSqlFormat;
					break;
				}
				default:
				{
					throw new ArgumentException(string.Format(lsErrorUnknownBackupTypeFormat, type.ToString()), "type");
				}
			}

			// The database name and path are escaped for [] and '' quoting respectively. The time
			// and product name fill the NAME text.
			return string.Format(format, EscapeSqlIdentifier(database), EscapeSqlString(Path.Combine(toPath, toFileName)), DateTimeEx.Now, Software.Instance.ProductName, continueRecovery);
		}

		/// <summary></summary>
		public void RestoreDatabase(MSSqlAuth auth, BackupFileSpecification backupSpec, bool oneOfMany, bool finalise, DateTime pointInTime, int restoreTimeout, int otherTimeout, bool forceOverwrite)
		{
			// This lock is taken before the restore-only check is skipped. Restore is one of the
			// two operations allowed in restore-only mode.
			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			bool restoreDone = false;
			try
			{
				this.OnFileRestoreStarted(backupSpec);

				int retryCount = 1;
				// restoreLogRequiredCount is reset on each attempt, so the 3014 count only spans
				// the errors of one batch.
				do
				{
					int restoreLogRequiredCount = 0;

					try
					{
						string sql = GetRestoreSql(backupSpec.BackupFilename, oneOfMany, finalise, pointInTime, backupSpec, forceOverwrite);

						this.ExecuteNonQuery(backupSpec.Server, auth, sql, restoreTimeout, true);

						restoreDone = true;
						return;
					}
					catch (SqlException sqlex)
					{
						foreach (SqlError error in sqlex.Errors)
						{
							// Error 3014 is the server's success message for a restore. It arrives
							// inside the exception when a later statement in the same batch fails.
							// A second 3014 means both the tail-log path and the retried restore
							// ran, so the database is left in the restoring state and counted as
							// done.
							if (error.Number == 3014)
							{
								// RESTORE does not use RECOVERY - after a failed attempt
								if (++restoreLogRequiredCount > 1) // may need to Restore Log immediately from the same file if RECOVERY fails
								{
									restoreDone = true;
									return; // leave it with the database in restoring state - NORECOVERY
								}
							}
						}

						if (backupSpec.Database.ToLower() == lsMasterDbName.ToLower())
						{
							// These specific errors mean we are trying to restore the master database, which stops in single-user mode - the
							// system is shut down as soon as the restore is done
							if (((sqlex.Number == 233) || (sqlex.Number == -1073741819)) && (retryCount > 0)) // An existing connection was forcibly closed by the remote host || The semaphore timeout period has expired. 0xc000013A
							{
								EventLog.LogDebug("MSSql_TSQL", "Server not ready for restore (\"transport error sending request\"), so waiting a bit before retrying");
								Thread.Sleep(2000);
								continue;
							}
						}

						// 3101 and 4301 are mapped to DatabaseInUseForRestoreException so callers
						// can end other sessions and retry.
						if ((sqlex.Number == 3101) || (sqlex.Number == 4301))
						{
							// The backup has a different database name.
							// The database is in use, so exclusive access to the database cannot be obtained.
							throw new DatabaseInUseForRestoreException(backupSpec.Database, sqlex);
						}

						// 3154 means the backup set belongs to another database, which needs a
						// forced overwrite. Callers decide that through
						// DatabaseCannotBeOverwrittenException.
						if (sqlex.Number == 3154)
						{
							// Database backup set does not match the database named "test". The database name in the backup set is: "test2".
							throw new DatabaseCannotBeOverwrittenException(backupSpec.Database, sqlex);
						}

						// Can't be sure it's safe to retry with any other exception number, as there could be multiple processes or server conditions doing the same thing at the same time
						this.LogError(ErrorLevel.Major, LogCategory.ErrorRestoreFailed, "SqlException number#" + sqlex.Number.ToString() + ": " + lsErrorRestoreFailedNoRetry, sqlex);
						throw;
					}
				}
				while (retryCount-- > 0);
			}
			finally
			{
				// Listeners are always told when a restore finishes, with restoreDone false if it
				// threw.
				this.OnFileRestoreCompleted(backupSpec, restoreDone, false);

				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary>
		/// Backs up an existing database and drops it, then creates a new database in the same files,
		/// so a new restore can proceed overwriting files. 
		/// </summary>
		public void RecreateDatabaseUsingBackupAsTemplate(BackupFileSpecification backupSpec, MSSqlAuth auth, int backupTimeout, int dropTimeout, int queryTimeout, int createTimeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to RecreateDatabaseUsingBackupAsTemplate");
			}

			// Fired before the lock is taken, so a cancelling handler throws without holding the
			// single-connection lock.
			this.OnAboutToRecreateDatabaseToRetryFailedRestore(backupSpec);

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				// The safety backup before dropping is best effort. Its failure is swallowed so
				// the recreate still proceeds.
				try
				{
					string writtenName = null;
					this.BackupDatabase(backupSpec.Server, auth, backupSpec.Database, backupSpec.Path, BackupType.Full, backupTimeout, out writtenName);
				}
				catch
				{
				}

				try
				{
					// The drop is needed because CREATE DATABASE fails while a database of that
					// name exists. 3701 (database does not exist) is tolerated so recreation also
					// works after a prior drop.
					this.DropDatabase(backupSpec.Server, auth, backupSpec.Database, dropTimeout); // Drop it otherwise CREATE WITH REPLACE causes an exception
				}
				catch (SqlException sqlex)
				{
					if (sqlex.Number != 3701)
					{
						throw; // 3701 means the database didn't exist, which is OK, otherwise throw
					}
				}

				// The file layout comes from the backup being restored, so the new database has
				// the same logical names, paths and sizes that the restore will overwrite.
				BackupMetaData backupInfo = this.GetBackupMetaData(backupSpec.Server, auth, backupSpec.BackupFilename, queryTimeout);
				this.CreateDatabase(backupSpec.Server, auth, backupSpec.Database, backupInfo.DataFiles, createTimeout);
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary></summary>
		public void DropDatabase(string server, MSSqlAuth auth, string database, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to DropDatabase");
			}

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				this.ExecuteNonQuery(server, auth, "drop database [" + EscapeSqlIdentifier(database) + "]", timeout, true);
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}

			return;
		}

		/// <summary></summary>
		public void CreateDatabase(string server, MSSqlAuth auth, string database, DatabaseFile[] dataFiles, int createTimeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to CreateDatabase");
			}

			string filesPrimary = "";
			foreach (MSSqlDatabaseFile file in dataFiles)
			{
				// PRIMARY files go first because CREATE DATABASE treats the first file listed as
				// the primary file.
				if ((file.Type == 'D') && (file.FileGroupName == "PRIMARY"))
				{
					UpdateDatabaseFilesStatement(file, ref filesPrimary);
				}
			}

			ArrayList filegroupNames = new ArrayList();
			foreach (MSSqlDatabaseFile file in dataFiles)
			{
				if ((file.Type == 'D') && (file.FileGroupName != "PRIMARY") && !filegroupNames.Contains(file.FileGroupName))
				{
					filegroupNames.Add(file.FileGroupName);
				}
			}

			string filesSecondary = "";
			bool isFirstFilegroup = true;
			foreach (string filegroupName in filegroupNames)
			{
				if (!isFirstFilegroup)
				{
					filesSecondary += ",";
				}
				// Filegroup names are inserted as they are, without brackets.
				filesSecondary += string.Format("FILEGROUP {0}", filegroupName);

				string filegroupFiles = "";
				foreach (MSSqlDatabaseFile file in dataFiles)
				{
					if ((file.Type == 'D') && (file.FileGroupName == filegroupName))
					{
						UpdateDatabaseFilesStatement(file, ref filegroupFiles);
					}
				}
				filesSecondary += filegroupFiles;
				isFirstFilegroup = false;
			}

			string filesLog = "";
			foreach (MSSqlDatabaseFile file in dataFiles)
			{
				if (file.Type == 'L')
				{
					UpdateDatabaseFilesStatement(file, ref filesLog);
				}
			}

			// The comma is only needed when both a PRIMARY list and a secondary filegroup list are
			// present.
			string filesSeparator = !string.IsNullOrEmpty(filesPrimary) && !string.IsNullOrEmpty(filesSecondary) ? "," : "";
			string logKeyword = string.IsNullOrEmpty(filesLog) ? "" : "LOG ON";
			string sqlCreate = string.Format("CREATE DATABASE [{0}] ON {1} {2}{3} {4} {5}", EscapeSqlIdentifier(database), filesPrimary, filesSeparator, filesSecondary, logKeyword, filesLog);

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				this.ExecuteNonQuery(server, auth, sqlCreate, createTimeout, true);
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}

			return;
		}

		/// <summary>
		/// Picks the largest unit that divides evenly. Example: 1073741824 bytes is 1048576 KB,
		/// then 1024 MB, then 1 GB, so the result is "1GB". 1536000 bytes gives "1500KB". Any
		/// remainder below 1 KB is dropped by integer division.
		/// </summary>
		private static string GetSqlSizeString(long size)
		{
			// Size is in bytes
			// For some reason you need to provide size in KB, MB, GB, TB
			string sizeFormat = "KB";
			size = size / 1024;
			if (size % 1024 == 0)
			{
				sizeFormat = "MB";
				size = size / 1024;
				if (size % 1024 == 0)
				{
					sizeFormat = "GB";
					size = size / 1024;
					if (size % 1024 == 0)
					{
						sizeFormat = "TB";
						size = size / 1024;
					}
				}
			}

			return string.Format("{0}{1}", size, sizeFormat);
		}

		private static void UpdateDatabaseFilesStatement(MSSqlDatabaseFile file, ref string files)
		{
			// Sizes at or above these limits are written as UNLIMITED. For example, a data file
			// MaxSize of 17592186044416 bytes (16 TB) gives UNLIMITED.
			long maxMaxSize = (file.Type == 'L' ? 2 : 16) * 1024L * 1024L * 1024L * 1024L; // 2TB for log files, 16TB for data files, in bytes

			if (files.Length != 0)
			{
				files = files + ",";
			}

			// LogicalName is inserted unquoted and unescaped. Only PhysicalName has its quotes
			// doubled.
			files = files + string.Format("(NAME = {0}, FILENAME = '{1}', SIZE = {2}, MAXSIZE = {3})",
				file.LogicalName,
				file.PhysicalName.Replace("'", "''"),
				MSSql_TSQL.GetSqlSizeString(file.Size),
				file.MaxSize >= maxMaxSize ? "UNLIMITED" : MSSql_TSQL.GetSqlSizeString(file.MaxSize)
			);
		}

		/// <summary></summary>
		public BackupMetaData GetBackupMetaData(string server, MSSqlAuth auth, string filename, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to GetBackupMetaData");
			}

			BackupMetaData metaData = new BackupMetaData();

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				SqlDataReader reader = null;

				// Any success case or failure case should close the reader, so still have to finally that as well

				// Get Backup Date - this will allow restoration to a point in time where such a backup was done before the specified time
				try
				{
					using (reader = this.ExecuteReader(server, auth, string.Format(STR_RestoreHeaderonlyFromDisk, EscapeSqlString(filename)), timeout, true))
					{
						// A missing BackupStartDate leaves the default date rather than failing.
						reader.Read();
						try
						{
							metaData.BackupStartDate = reader.GetDateTime(reader.GetOrdinal("BackupStartDate"));
						}
						catch
						{
						}
					}
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch
						{
						}
					}
				}

				// Get list of data files
				reader = null;
				try
				{
					using (reader = this.ExecuteReader(server, auth, string.Format(STR_RestoreFilelistonlyFromDisk, EscapeSqlString(filename)), timeout, true))
					{
						ArrayList files = new ArrayList();
						while (reader.Read())
						{
							try
							{
								// Rows that cannot be parsed as files are dropped, so DataFiles
								// may list fewer files than the backup holds.
								files.Add(new MSSqlDatabaseFile(reader));
							}
							catch
							{
							}
						}

						metaData.DataFiles = (DatabaseFile[])(ICollection)files.ToArray(typeof(DatabaseFile));
					}
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch
						{
						}
					}
				}

				return metaData;
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		private static string GetRestoreSql(string file, bool oneOfMany, bool finalise, DateTime pointInTime, BackupFileSpecification backupSpec, bool force)
		{
			string options = "";

			if (oneOfMany)
			{
				if (!string.IsNullOrEmpty(options))
				{
					options += ", ";
				}
				// With several files the recovery option is always written: "norecovery" leaves
				// the database ready for the next file, and "recovery" finalises on the last one.
				options += string.Format(RecoveryOptionFormat, finalise ? "" : "no");
			}

			// STOPAT only applies to log restores. MinValue and MaxValue both mean "no point in
			// time", so the whole log is applied.
			if ((backupSpec.Type == BackupType.TransactionLog) && (pointInTime != DateTime.MinValue) && (pointInTime != DateTime.MaxValue))
			{
				if (!string.IsNullOrEmpty(options))
				{
					options += ", ";
				}
				options += string.Format(System.Globalization.CultureInfo.InvariantCulture, StopAtOptionFormat, pointInTime);

			}

			if (force)
			{
				if (!string.IsNullOrEmpty(options))
				{
					options += ", ";
				}
				options += ForceOption;
			}

			// Cannot start with "WITH", so if you simply have NORECOVERY, you need RESTORE LOG <dbname> FROM DISK='<filename>' [WITH NORECOVERY]
			if (!string.IsNullOrEmpty(options))
			{
				// The options begin with WITH only when at least one option exists, since a bare
				// WITH is invalid syntax.
				options = RestoreOptionsKeyword + " " + options;
			}


			string restoreType = "database";
			if (backupSpec.Type == BackupType.TransactionLog)
			{
				restoreType = "log";
			}

			string sql = string.Format(RestoreDatabaseSqlFormat, restoreType, EscapeSqlIdentifier(backupSpec.Database), EscapeSqlString(file), options);
			if (backupSpec.Database.ToLower() == "master")
			{
				// Restoring master is refused with severity-20 errors unless the server is in
				// single-user mode and no other process with a host process is connected, so the
				// restore cannot start on a busy server.
				sql = "if exists (select 1 where serverproperty('issingleuser') != 1) raiserror ('Server is not in single user mode', 20, 1) if exists (select 1 from master.dbo.sysprocesses where hostprocess != '' and spid != @@spid) raiserror ('Server has activity on another process, but we are in single user mode', 20, 2) " + sql;
			}

			if ((backupSpec.Type == BackupType.Full) && (backupSpec.Database.ToLower() != "master"))
			{
				// Must RESTORE LOG after RESTORE DATABASE when database is FULL recovery model
				// This enables SQL 2005 to back up the remaining data that's been added to the log, so we don't lose data at the end
				string backupLogFileName;
				string backupLogSql = MSSql_TSQL.GetBackupSql(backupSpec.Server, backupSpec.Database, backupSpec.Path, BackupType.TransactionLog, true, out backupLogFileName);

				// For a full restore of a non-master database, if the first RESTORE fails and the
				// database is not in simple recovery (recovery_model 3), a tail-log backup is
				// taken WITH NORECOVERY and the same RESTORE is run again, all within one batch.
				return string.Format("{0} if @@error <> 0 begin if not exists (select 1 from sys.databases where name = '{2}' AND recovery_model = 3) begin {1} {0} end end", sql, backupLogSql, EscapeSqlString(backupSpec.Database));
			}

			return sql;
		}

		/// <summary></summary>
		public void KillOtherProcesses(string server, MSSqlAuth auth, string database, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to KillOtherProcesses");
			}

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				// Find the session id for this SQL Server session; don't kill it, otherwise that's the end of us
				SqlDataReader reader = null; // Declare outside try/catch/finally since might acquire multiple
				short sessionId = -1;
				try
				{
					reader = this.ExecuteReader(server, auth, STR_SelectSpid, timeout, true);
					reader.Read();
					// @@spid is smallint, so GetInt16 matches its type. This session is excluded
					// from the kills because killing it would drop the connection used for the
					// work.
					sessionId = reader.GetInt16(0);
				}
				finally
				{
					if (reader != null)
					{
						try
						{
							reader.Close();
						}
						catch
						{
						}
					}
				}

				int spidsKilledLast = 0;
				while (true)
				{
					ArrayList spids = new ArrayList();

					try
					{
						reader = this.ExecuteReader(server, auth, STR_ExecSp_who, timeout, true);
						while (reader.Read())
						{
							if (reader["spid"].ToString() == sessionId.ToString())
							{
								// Don't kill our own session, otherwise we can't do anything!
								continue;
							}

							// dbname is compared exactly and is case-sensitive, so a differently
							// cased name will not match.
							if (reader["dbname"].ToString() != database)
							{
								// Don't kill the processes running on this SQL server that AREN'T restoring to this database
								continue;
							}

							// Only interested in if we're restoring on this server, so kill sessions for this database

							// Only kill processes that are considered inactive
							string procStatus = reader["status"].ToString();
							string procStatusTrimmed = procStatus.Trim();
							// Only sessions reported as sleeping, dormant or background are
							// killed. Any other status aborts the whole operation before anything
							// is killed in this round.
							if ((procStatusTrimmed == "sleeping") || (procStatusTrimmed == "dormant") || (procStatusTrimmed == "background"))
							{
								// Kill this connection
								spids.Add(int.Parse(reader["spid"].ToString()));
							}
							else
							{
								// The user is active, so can't really do anything about that
								// Could kill the process, but that would be annoying
								throw new UserActiveForRestoreException(string.Format(STR_CannotPerformARestoreAsAUserIsActiveInTheSystemS, reader["spid"]));
							}
						}
					}
					finally
					{
						if (reader != null)
						{
							try
							{
								reader.Close();
							}
							catch
							{
							}
						}
					}

					// Returns only when no idle session on the target database remains, which is
					// the precondition for restore.
					if (spids.Count == 0)
					{
						return;
					}

					// Any session found after a round of kills means sessions came back or
					// survived, so stop instead of looping forever.
					if ((spidsKilledLast > 0) && (spids.Count > 0))
					{
						// We must be in an infinite loop - user is active again after we just killed them last loop
						throw new UserActiveForRestoreException(STR_CannotPerformARestoreAsAtLeastOneUserSessionWasn);
					}

					// The handler may cancel, which throws UserCancelledException before any
					// session is killed.
					this.OnAboutToKillProcessesForRestore();

					spidsKilledLast = spids.Count;
					foreach (int spid in spids)
					{
						this.LogError(ErrorLevel.Warning, LogCategory.WarningKillingProcessForRestore, string.Format(lsWarningKillingProcessForRestoreFormat, spid));

						try
						{
							this.ExecuteNonQuery(server, auth, string.Format(STR_Kill, spid), timeout, true);
						}
						catch (SqlException sqlex)
						{
							// Catch the exception while closing if the connection has gone away - happens all the time
							if (sqlex.Number != 6107)
							{
								throw new UserActiveForRestoreException(string.Format(STR_CannotPerformARestoreAsAUserSessionCouldntBeKill, spid), sqlex);
							}
						}
						catch (Exception ex)
						{
							throw new UserActiveForRestoreException(string.Format(STR_CannotPerformARestoreAsAUserSessionCouldntBeKill, spid), ex);
						}
					}
				}
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		/// <summary></summary>
		public void SetSingleUserModeOption(string server, MSSqlAuth auth, string database, bool gotoSingleUserMode, int timeout)
		{
			if (this.ForceRestoreOnly)
			{
				throw new InvalidOperationException("Cannot do anything except test a connection or restore when in ForceRestoreOnly mode: trying to SetSingleUserModeOption");
			}

			if (this.ForceSingleConnectionOnly)
			{
				Monitor.Enter(this.forceSingleConnectionLock);
			}

			try
			{
				// sp_dboption takes the name as a string literal, so quotes are doubled rather
				// than using [] quoting.
				string sqlSetSingleUser = string.Format("exec sp_dboption '{0}', 'single user', '{1}';", EscapeSqlString(database), gotoSingleUserMode ? "TRUE" : "FALSE");
				this.ExecuteNonQuery(server, auth, sqlSetSingleUser, timeout, true);
			}
			finally
			{
				if (this.ForceSingleConnectionOnly)
				{
					Monitor.Exit(this.forceSingleConnectionLock);
				}
			}
		}

		#endregion

		#region Private methods

		private IDbConnection GetConnection(string server, MSSqlAuth auth, bool useMaster, int timeout)
		{
			// Info messages such as restore progress are raised through SqlMessage for every
			// connection.
			IDbConnection conn = new SqlConnection(auth.GetConnectionString(server, useMaster, timeout));

			((SqlConnection)conn).InfoMessage += new SqlInfoMessageEventHandler(this.Connection_InfoMessage);

			return conn;
		}

		private SqlCommand CreateCommand(string server, MSSqlAuth auth, string sqlCommand, int timeout, bool useMaster)
		{
			IDbConnection conn = this.GetConnection(server, auth, useMaster, timeout);

			conn.Open();

			SqlCommand cmd = (SqlCommand)conn.CreateCommand();

			cmd.CommandText = sqlCommand;
			cmd.CommandType = CommandType.Text;
			cmd.CommandTimeout = timeout;
			return cmd;
		}

		private static string EscapeSqlString(string value)
		{
			return (value == null) ? null : value.Replace("'", "''");
		}

		private static string EscapeSqlIdentifier(string value)
		{
			return (value == null) ? null : value.Replace("]", "]]");
		}

		#endregion

		#region ILoggable Members

		ILogCategory ILoggable.LogCategory
		{
			get { return LogCategory; }
		}

		public DbLC LogCategory
		{
			get { return thisLogCategory; }
		}

		private static DbLC thisLogCategory
		{
			// A new category object is built on every read.
			get { return new DbLC(); }
		}

		#endregion

	}
}
