/*
 * Per-server contract that ties a server name and an ISqlAuth to database work: listing, backup,
 * restore, disaster recovery, create and drop, and starting and stopping services. Server and Name
 * identify the instance, SqlDb exposes the ISqlDb for server-level calls, and Auth can be replaced
 * between calls. Timeouts are passed per call, and operations with several stages take a separate
 * timeout for each stage.
 */
using System;
using WelmeVio.Activities;

namespace WelmeVio.DB
{
    public interface ISqlServer
    {
        string Server { get; }

        ISqlAuth Auth { get; set; }

        ISqlDb SqlDb { get; }

        bool ForceSingleConnectionOnly { get; set; }

        bool TestConnection(int timeout, out Exception exception);

        ISqlServerName Name { get; }

        string[] GetDatabases(DatabaseTypes types, int timeout);
        string[] GetDatabases(int timeout);

        void BackupDatabase(string database, string toPath, BackupType type, int timeout, out string writtenFileName);

        void RestoreDatabase(string[] files, DateTime pointInTime, int singleUserModeSqlTimeout, int restoreTimeout);
        
        BackupMetaData GetBackupMetaData(string filename, int timeout);

        void DisasterRecover(string filename, int serviceStopAndStartTimeout, int singleUserModeSqlTimeout, int restoreTimeout);
        
        void DisasterRecover(ActivityCollection root, ActivityPhase phase, string filename, int serviceStopAndStartTimeout, int singleUserModeSqlTimeout, int restoreTimeout);

        bool StartServer(int timeout, out bool wasAlreadyStarted);

        bool RestartOtherServices(int timeout);

        bool StopServer(int timeout, out bool wasAlreadyStopped);

        bool StopOtherServices(int timeout);

        DatabaseStatus GetDatabaseStatus(string database, int timeout);
        
        void CreateDatabase(string database, DatabaseFile[] files, int timeout);
        void DropDatabase(string database, int timeout);

        void RecreateDatabaseUsingBackupAsTemplate(BackupFileSpecification backupSpec, int backupTimeout, int dropTimeout, int queryTimeout, int createTimeout);

        /// <summary>
        /// Handlers return a bool for a database that cannot be overwritten; because this is a
        /// Func, a multicast invocation yields only the last handler's result.
        /// </summary>
        event Func<bool> DatabaseCannotBeOverwritten;
    }
}
