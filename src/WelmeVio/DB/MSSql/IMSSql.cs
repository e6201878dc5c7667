/*
 * SQL Server contract in which each call that targets a server takes the server or instance name
 * and an MSSqlAuth as arguments, rather than holding them. Raw SQL runs through ExecuteReader and
 * ExecuteNonQuery, optionally against master, while backup, restore, single-user switching,
 * process killing, create and drop are separate members. SqlMessage forwards server messages, and
 * AboutToKillProcessesForRestore hands subscribers a CancelEventArgs before processes are killed
 * for a restore.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;

namespace WelmeVio.DB.MSSql
{
    public interface IMSSql
    {
        string[] GetInstances();

        bool TestConnection(string instance, MSSqlAuth auth, int timeout, out Exception e);

        /// <summary>
        /// The caller must dispose the returned SqlDataReader; while it stays open, its connection
        /// stays in use.
        /// </summary>
        SqlDataReader ExecuteReader(string server, MSSqlAuth auth, string sqlCommand, int timeout, bool useMaster);

        void ExecuteNonQuery(string server, MSSqlAuth auth, string sqlCommand, int timeout, bool useMaster);

        bool IsSystemDatabase(string database);
        
        string[] GetDatabases(string server, MSSqlAuth auth, DatabaseTypes types, int timeout);

        void BackupDatabase(string server, MSSqlAuth auth, string database, string toPath, BackupType type, int timeout, out string writtenFileName);

        /// <summary>
        /// Unlike most members, this takes no server argument.
        /// </summary>
        void RestoreDatabase(MSSqlAuth auth, BackupFileSpecification backupSpec, bool oneOfMany, bool finalise, DateTime pointInTime, int restoreTimeout, int otherTimeout, bool forceOverwrite);

        BackupMetaData GetBackupMetaData(string server, MSSqlAuth auth, string filename, int timeout);

        void SetSingleUserModeOption(string server, MSSqlAuth auth, string database, bool gotoSingleUserMode, int timeout);

        void KillOtherProcesses(string server, MSSqlAuth auth, string database, int timeout);

        event CancelEventHandler AboutToKillProcessesForRestore;

        void RecreateDatabaseUsingBackupAsTemplate(BackupFileSpecification backupSpec, MSSqlAuth auth, int backupTimeout, int dropTimeout, int queryTimeout, int createTimeout);

        void DropDatabase(string server, MSSqlAuth auth, string database, int timeout);

        void CreateDatabase(string server, MSSqlAuth auth, string database, DatabaseFile[] dataFiles, int createTimeout);

        DatabaseStatus GetDatabaseStatus(string instance, MSSqlAuth auth, string database, int timeout);

        bool ForceRestoreOnly { get; set; }
        
        bool ForceSingleConnectionOnly { get; set; }

        event MSSqlMessageEventHandler SqlMessage;
    }
}
