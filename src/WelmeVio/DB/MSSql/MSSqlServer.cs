/*
 * Represents one SQL Server instance: most database operations are forwarded to an IMSSql
 * implementation together with the instance name and credentials, while this class itself stops
 * and starts the instance's Windows services and edits its startup parameters in the registry. The
 * constructor resolves the instance's registry root key once, and every startup-parameter read or
 * write goes through that key. StartServer writes or clears the single-user switch before
 * starting, and StopServer clears it after stopping. Disaster recovery of master runs four steps
 * in a fixed order: stop the dependent services and the engine, start in single-user mode,
 * restore, then restart normally and restart only the dependent services the first step stopped,
 * with the restart flags carrying that choice between steps. Each step reports to an optional
 * activity tree, which a Prepare pass fills before an Execute pass does the work.
 */
namespace WelmeVio.DB.MSSql
{
    using System;
    using System.Data.SqlClient;
    using System.ComponentModel;
    using System.Collections;
    using System.Diagnostics;

    using Microsoft.Win32;

    using WelmeVio.Activities;
    using Activity = WelmeVio.Activities.Activity;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;
    using WelmeVio.Logging;
    using WelmeVio.Win32;
    using WelmeVio.SupportedApplications;
    using BackupType = WelmeVio.DB.BackupType;
    using WelmeVio.ServiceProcess;
    using WelmeVio.Config;
    using IDesign.Helpers;

    /// <summary>
    /// Marked Serializable; the AboutToKillProcessesForRestore field is NonSerialized, so a
    /// deserialized copy starts with no handlers on it.
    /// </summary>
    [Serializable()]
    public class MSSqlServer : ISqlServer, IDisposable
    {
        [LocalizedSetting]
        protected static string STR_UserDeniedExecutionOfRestore = "The user denied PrineRex the execution of the Restore";
        [LocalizedSetting]
        static string lsActivityDescription_StopService = "Stop existing service";
        [LocalizedSetting]
        static string lsActivityDescription_StartInSingleUserMode = "Start service in single user mode";
        [LocalizedSetting]
        static string lsActivityDescription_RestoreDatabase = "Restore the master database";
        [LocalizedSetting]
        static string lsActivityDescription_RestartService = "Restart the service normally";

        [LocalizedSetting]
        static string lsErrorMessageLogFileCannotBeFoundInStartupParams = "Logfile cannot be found in the sql startup parameters in registry";

        [IgnoreLocalizedSetting]
        static string lsErrorMessageEnsureStartupParametersAreOK = "Please ensure the sql startup parameters are correct, then run StartService passing true";

        /// <summary>
        /// Each key format takes in {0} either an empty string for the native registry view or
        /// \Wow6432node for the 32-bit view on 64-bit Windows; the specific-instance format also
        /// takes in {1} the instance's folder name from the Instance Names\SQL mapping or, failing
        /// that, the instance name itself.
        /// </summary>
        [StaticSetting]
        static string RegistrySQL2005InstanceMappingKeyFormat = @"Software{0}\Microsoft\Microsoft SQL Server\Instance Names\SQL";
        [StaticSetting]
        static string RegistrySQL2KDefaultInstanceServerKeyFormat = @"SOFTWARE{0}\Microsoft\MSSQLServer\MSSQLServer";
        [StaticSetting]
        static string RegistrySQLSpecificInstanceServerKeyFormat = @"SOFTWARE{0}\Microsoft\Microsoft SQL Server\{1}\MSSQLServer";

        [StaticSetting]
        static string RegistrySQLStartupParametersKeyName = "Parameters";
        /// <summary>
        /// Startup parameters are kept as string values named SQLArg0, SQLArg1 and so on under the
        /// Parameters subkey of the instance root; each holds one switch with its argument appended
        /// directly, such as -e followed by the error log path, while -m alone turns on single-user
        /// mode.
        /// </summary>
        [StaticSetting]
        static string RegistrySQLStartupParameterValueNameFormat = "SQLArg{0}";
        [StaticSetting]
        static string RegistrySQLSingleUserModeStartupParameterValue = "-m";
        [StaticSetting]
        static string RegistrySQLErrorLogFileStartupParameterValue = "-e";
        [StaticSetting]
        static ArrayList ValidSQLStartupParameters = new ArrayList(new string[]{RegistrySQLSingleUserModeStartupParameterValue, RegistrySQLErrorLogFileStartupParameterValue});

        static string RegistrySQLTimeoutInSeconds = "SQLTimeoutInSeconds";
        static int _SQLTimeoutInSecondsDefaultValue = 30;
        public static int SQLTimeoutInSeconds
        {
            // Read from the registry on every access, with 30 passed as the fallback.
            get { return ((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsInt("", RegistrySQLTimeoutInSeconds, _SQLTimeoutInSecondsDefaultValue); }
        }
        public static void SaveToRegistrySQLTimeoutInSeconds()
        {
            // Writes back whatever the getter returns, so if only the fallback was in effect the
            // registry afterwards holds an explicit 30 that can be edited.
            ConfigHelper.RegistryOnly.SetProperty("", RegistrySQLTimeoutInSeconds, SQLTimeoutInSeconds);
        }

        /// <summary>
        /// Set by the public StopOtherServices to true for each dependent service it stopped while
        /// that service was running, then read and cleared by the public RestartOtherServices, so
        /// only services this object stopped are started again; the disaster-recovery stop and
        /// restart steps rely on this pairing.
        /// </summary>
        bool restartAgentService;
        bool restartAnalysisService;
        bool restartReportService;
        bool restartFullTextService;

        /// <summary>
        /// No connection is held here: each forwarded call passes Server and Auth to this
        /// implementation.
        /// </summary>
        IMSSql sqlImpl;
        MSSqlServerName server;
        MSSqlAuth auth;
        /// <summary>
        /// Registry path of the instance under HKLM, fixed in the constructor by
        /// DetermineInstanceRootKey; all startup-parameter access is relative to it.
        /// </summary>
        string instanceRootKey;

        /// <summary>
        /// Raised again from the implementation's event of the same name with this object as sender
        /// and the same CancelEventArgs, so a Cancel set by a handler is seen by the implementation
        /// that raised it.
        /// </summary>
        [NonSerialized()]
        public CancelEventHandler AboutToKillProcessesForRestore;

        public string Server
        {
            get { return server.Name; }
        }
        public MSSqlAuth Auth
        {
            get { return auth; }
            set { auth = value; }
        }
        public bool ForceSingleConnectionOnly
        {
            get { return sqlImpl.ForceSingleConnectionOnly; }
            set { sqlImpl.ForceSingleConnectionOnly = value; }
        }

        bool IsLocalInstance
        {
            get { return server.IsLocal; }
        }
        bool IsDefaultInstance
        {
            get { return server.IsDefault; }
        }
        /// <summary>
        /// Each service-name property builds a fresh MSSqlServerName from the Server string;
        /// "HOST\SALES" gives MSSQL$SALES and SQLAgent$SALES, a default instance "HOST" gives
        /// MSSQLSERVER and SQLServerAgent.
        /// </summary>
        public string MSSQLServiceName
        {
            get { return new MSSqlServerName(Server).ServiceName; }
        }
        public string AgentServiceName
        {
            get { return new MSSqlServerName(Server).AgentServiceName; }
        }
        public string AnalysisServiceName
        {
            get { return new MSSqlServerName(Server).AnalysisServiceName; }
        }
        public string ReportServiceName
        {
            get { return new MSSqlServerName(Server).ReportServiceName; }
        }
        public string FullTextServiceName
        {
            get { return new MSSqlServerName(Server).FullTextServiceName; }
        }
        public ISqlDb SqlDb
        {
            // Returns a new MSSqlDb on every read.
            get { return new MSSqlDb(); }
        }

        /// <summary>
        /// Looks up the instance's folder name in the Instance Names\SQL mapping, native key first
        /// and Wow6432node key second; isWowInstance is true only when the second lookup produced
        /// the name. Returns false when both lookups give null or empty, and
        /// DetermineInstanceRootKey then falls back to the older key layout.
        /// </summary>
        bool TryGetInstanceNumberName(out string instanceNumberName, out bool isWowInstance)
        {
            instanceNumberName = "";
            isWowInstance = false;
            // The default instance is listed under its service name MSSQLSERVER, a named instance
            // under its instance name, e.g. SALES for "HOST\SALES".
            string valueName = server.IsDefault ? server.ServiceName : server.Instance;
            try
            {
                // Any exception from this read is swallowed and leaves instanceNumberName empty,
                // so the 32-bit view is tried next.
                instanceNumberName = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, string.Format(RegistrySQL2005InstanceMappingKeyFormat, ""), valueName);
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(instanceNumberName))
            {
                try
                {
                    instanceNumberName = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, string.Format(RegistrySQL2005InstanceMappingKeyFormat, @"\Wow6432node"), valueName);
                    isWowInstance = !string.IsNullOrEmpty(instanceNumberName);
                }
                catch
                {
                }
            }
            return !string.IsNullOrEmpty(instanceNumberName);
        }

        /// <summary>
        /// Returns True to try again, overwriting the database. Returns False to give up. If not set, False is the assumed return value.
        /// </summary>
        public event Func<bool> DatabaseCannotBeOverwritten;

        void sqlImpl_AboutToKillProcessesForRestore(object sender, CancelEventArgs e)
        {
            EventsHelper.UnsafeFire(AboutToKillProcessesForRestore, this, e);
        }

        static MSSqlServer()
        {
            StaticSettings.Load(typeof(MSSqlServer));
        }

        /// <summary>
        /// Subscribes to the implementation's event so it can be re-raised, and Dispose removes the
        /// same subscription. server must be set before DetermineInstanceRootKey runs, because the
        /// registry lookup uses its default flag and instance name.
        /// </summary>
        internal MSSqlServer(IMSSql sqlImpl, string server, MSSqlAuth auth)
        {
            this.sqlImpl = sqlImpl;
            this.sqlImpl.AboutToKillProcessesForRestore += new CancelEventHandler(sqlImpl_AboutToKillProcessesForRestore);
            this.server = new MSSqlServerName(server);
            this.auth = auth;

            DetermineInstanceRootKey();
        }

        #region ISqlServer Members

        ISqlAuth ISqlServer.Auth
        {
            get { return Auth; }
            // The cast throws InvalidCastException for any non-null value that is not an
            // MSSqlAuth.
            set { Auth = (MSSqlAuth)value; }
        }
        public ISqlServerName Name
        {
            get { return server; }
        }
        public bool TestConnection(int timeout, out Exception exception)
        {
            return sqlImpl.TestConnection(Server, Auth, timeout, out exception);
        }
        public string[] GetDatabases(DatabaseTypes types, int timeout)
        {
            return sqlImpl.GetDatabases(Server, Auth, types, timeout);
        }
        public string[] GetDatabases(int timeout)
        {
            return GetDatabases(DatabaseTypes.All, timeout);
        }
        public void BackupDatabase(string database, string toPath, BackupType type, int timeout, out string writtenFileName)
        {
            sqlImpl.BackupDatabase(Server, Auth, database, toPath, type, timeout, out writtenFileName);
        }
        /// <summary>
        /// Validates the whole chain first, so nothing is restored when any file is out of order or
        /// belongs elsewhere, then restores the files one by one in the given order. An empty array
        /// passes validation and restores nothing.
        /// </summary>
        public void RestoreDatabase(string[] files, DateTime pointInTime, int singleUserModeSqlTimeout, int restoreTimeout)
        {
            string databaseServer = null;
            string databaseName = null;
            bool requiresFullBackupFile = false;
            bool previousWasFullBackup = false;

            for (int i = 0; i < files.Length; i++)
            {
                BackupFileSpecification fs = new BackupFileSpecification(files[i]);
                // A Full is allowed only as the first file, a Differential only directly after the
                // Full, and a TransactionLog only once a Full has been seen. Example: Full,
                // Differential, Log, Log passes; Full, Log, Differential fails at the Differential
                // because the file before it was not Full; a lone Differential or Log fails at
                // once.
                if ((fs.Type == BackupType.Full && requiresFullBackupFile) ||
                    (fs.Type == BackupType.Differential && !previousWasFullBackup) ||
                    (fs.Type == BackupType.TransactionLog && !requiresFullBackupFile))
                {
                    throw new ArgumentException("Cannot restore the specified databases: incorrect arguments to RestoreDatabase (1)");
                }

                if (fs.Type == BackupType.Full)
                {
                    requiresFullBackupFile = true;
                    previousWasFullBackup = true;
                }
                else
                    previousWasFullBackup = false;

                if (databaseServer != null)
                {
                    // Only files after the first are compared: each must name this instance and
                    // the first file's database, ignoring case, while the first file only supplies
                    // that database name.
                    if (!Name.Matches(fs.Server) || fs.Database.ToLower() != databaseName.ToLower())
                    {
                        throw new ArgumentException("Cannot restore the specified databases: incorrect arguments to RestoreDatabase (2)");
                    }
                }
                else
                {
                    databaseServer = fs.Server;
                    databaseName = fs.Database;
                }
            }

            for (int i = 0; i < files.Length; i++)
            {
                // True only for the final file, e.g. index 2 of 3 files.
                bool last = i >= files.Length - 1;
                BackupFileSpecification fs = new BackupFileSpecification(files[i]);

                // Each file is restored separately with the same point in time and timeouts; the
                // final false leaves overwrite unforced, unlike the disaster-recovery retry pass.
                sqlImpl.RestoreDatabase(Auth, fs, files.Length != 0, last, pointInTime, restoreTimeout, singleUserModeSqlTimeout, false);
            }
        }
        public BackupMetaData GetBackupMetaData(string filename, int timeout)
        {
            return sqlImpl.GetBackupMetaData(Server, Auth, filename, timeout);
        }
        public void DisasterRecover(string filename, int serviceStopAndStartTimeout, int singleUserModeSqlTimeout, int restoreTimeout)
        {
            // Runs the Execute phase with no activity tree, so every step does its work and
            // reports nothing.
            DisasterRecover(null, ActivityPhase.Execute, filename, serviceStopAndStartTimeout, singleUserModeSqlTimeout, restoreTimeout);
        }
        public void DisasterRecover(ActivityCollection root, ActivityPhase phase, string filename, int serviceStopAndStartTimeout, int singleUserModeSqlTimeout, int restoreTimeout)
        {
            // Both checks run before any service is touched, even in the Prepare phase. The
            // instance must be on this machine, and the file must be a Full backup of master from
            // this instance, matched through Name.Matches and a case-insensitive database name. In
            // Prepare with a non-null root the pass only registers the four activities, apart from
            // setting and clearing ForceRestoreOnly.
            if (!IsLocalInstance)
                throw new InvalidOperationException(
                    String.Format("Cannot perform disaster recovery on a remote machine: local is '{0}', sql is '{1}'",
                        WindowsInfo.Instance.ComputerName, Server));

            BackupFileSpecification fs = new BackupFileSpecification(filename);
            if (!Name.Matches(fs.Server) || fs.Database.ToLower() != "master" || fs.Type != BackupType.Full)
                throw new ArgumentException(String.Format(
                    "The filename specified isn't a FULL backup of the master database for the current instance: local is '{0}', sql is '{1}', selected is '{2}/{3}/{4}'",
                        WindowsInfo.Instance.ComputerName, Server, fs.Server, fs.Database, fs.Type));

            // force is true only while a retry is pending: it is set when the restore reports that
            // the database cannot be overwritten and a DatabaseCannotBeOverwritten handler returns
            // true, and the next pass repeats all four steps with the overwrite forced.
            bool force = false;
            do
            {
                // On a forced retry, every sub-activity left from the failed pass is marked
                // Cancelled first, so the activity tree does not keep stale Error or Success
                // states.
                if (force && root != null)
                {
                    for (int i = 0; i < root.NumSubActivities; i++)
                        root[i].End(ActivityStatus.Cancelled);
                }

                // Once a step returns false, phase becomes Skip. Every later step then only marks
                // its activity Skipped and does no work. Steps after one that was skipped are
                // therefore skipped as well.
                if (!DisasterRecovery_StopService(root, phase, serviceStopAndStartTimeout))
                    phase = ActivityPhase.Skip;
                // The stop step runs outside this try, so an exception from it leaves without the
                // normal restart in the finally block.
                try
                {
                    // Kept on for the single-user start and the restore, and turned off again in
                    // the finally block before the restart.
                    sqlImpl.ForceRestoreOnly = true;
                    if (!DisasterRecovery_StartInSingleUserMode(root, phase, serviceStopAndStartTimeout))
                        phase = ActivityPhase.Skip;
                    if (!DisasterRecovery_RestoreDatabase(root, phase, filename, singleUserModeSqlTimeout, restoreTimeout, force))
                        phase = ActivityPhase.Skip;
                    // Reached only when the pass completed, so the loop ends.
                    force = false;
                }
                catch (DatabaseCannotBeOverwrittenException)
                {
                    // With no subscriber, or a handler returning false, force stays false and the
                    // exception is rethrown after the finally block has restarted the server.
                    force = false;
                    if (this.DatabaseCannotBeOverwritten != null)
                    {
                        // With several subscribers only the last handler's return value counts, as
                        // for any multicast delegate.
                        force = this.DatabaseCannotBeOverwritten();
                    }
                    if (!force)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs on success, on rethrow and on retry. It turns off restore-only mode and
                    // takes the server out of single-user mode, so a failed restore does not leave
                    // the instance unusable. If phase has become Skip, the restart step is
                    // skipped as well.
                    sqlImpl.ForceRestoreOnly = false;
                    DisasterRecovery_RestartService(root, phase, serviceStopAndStartTimeout);
                    // Waits 2000 ms after the normal restart before the next pass begins.
                    if (force)
                        System.Threading.Thread.Sleep(2000);
                }
            }
            while (force);
        }

        /// <summary>
        /// Stops the dependent services first and then the engine, recording which dependent
        /// services were running so the restart step can start them again. The boolean results of
        /// both stop calls are not checked, so only an exception marks the activity Error.
        /// </summary>
        bool DisasterRecovery_StopService(ActivityCollection root, ActivityPhase phase, int serviceStopAndStartTimeout)
        {
            Activity stopActivity = null;

            // Prepare phase only registers the activity in root, which must then be non-null, and
            // does no work. The Prepare branch of each step uses the same pattern.
            if (phase == ActivityPhase.Prepare)
            {
                stopActivity = root.AddActivityAtomic("10StopService", lsActivityDescription_StopService);
                return true;
            }

            // With a null root the step works without an activity; otherwise the activity is found
            // by the key it was registered under in the Prepare pass.
            if (root != null)
                stopActivity = root["10StopService"];
            if (phase == ActivityPhase.Skip)
            {
                if (stopActivity != null)
                    stopActivity.End(ActivityStatus.Skipped);
                return false;
            }

            if (stopActivity != null)
                stopActivity.Start();

            try
            {
                // Fills the restart flags that RestartOtherServices reads in the last step.
                StopOtherServices(serviceStopAndStartTimeout);
                bool wasAlreadyStopped;
                // StopServer also clears any single-user switch left in the startup parameters,
                // even when the stop throws.
                StopServer(serviceStopAndStartTimeout, out wasAlreadyStopped);

                if (stopActivity != null)
                    stopActivity.End(ActivityStatus.Success);
                // Nulling the local variable after success keeps the finally block from also
                // marking the activity Error. The finally block marks it Error only when an
                // exception escapes. The other steps use the same pattern.
                stopActivity = null;

                return true;
            }
            finally
            {
                if (stopActivity != null)
                    stopActivity.End(ActivityStatus.Error);
            }
        }

        /// <summary>
        /// Writes the single-user switch and starts the engine; it relies on the previous step
        /// having stopped the service, because startup parameters are read only when the service
        /// starts.
        /// </summary>
        bool DisasterRecovery_StartInSingleUserMode(ActivityCollection root, ActivityPhase phase, int serviceStopAndStartTimeout)
        {
            Activity singleUserModeActivity = null;

            if (phase == ActivityPhase.Prepare)
            {
                singleUserModeActivity = root.AddActivityAtomic("20StartInSingleUserMode", lsActivityDescription_StartInSingleUserMode);
                return true;
            }

            if (root != null)
                singleUserModeActivity = root["20StartInSingleUserMode"];
            if (phase == ActivityPhase.Skip)
            {
                if (singleUserModeActivity != null)
                    singleUserModeActivity.End(ActivityStatus.Skipped);
                return false;
            }

            if (singleUserModeActivity != null)
                singleUserModeActivity.Start();

            try
            {
                bool wasAlreadyStarted;
                StartServer(ServiceMode.SingleUserMode, serviceStopAndStartTimeout, out wasAlreadyStarted);

                if (singleUserModeActivity != null)
                    singleUserModeActivity.End(ActivityStatus.Success);
                singleUserModeActivity = null;

                return true;
            }
            finally
            {
                if (singleUserModeActivity != null)
                    singleUserModeActivity.End(ActivityStatus.Error);
            }
        }

        /// <summary>
        /// Restores the single master backup through the implementation with DateTime.MinValue as
        /// point in time and the two per-file flags that RestoreDatabase sets both false;
        /// sqlTimeout is the single-user SQL timeout, and forceOverwrite is true only on a retry
        /// pass.
        /// </summary>
        bool DisasterRecovery_RestoreDatabase(ActivityCollection root, ActivityPhase phase, string filename, int sqlTimeout, int restoreTimeout, bool forceOverwrite)
        {
            Activity restoreActivity = null;

            if (phase == ActivityPhase.Prepare)
            {
                restoreActivity = root.AddActivityAtomic("30RestoreMaster", lsActivityDescription_RestoreDatabase);
                return true;
            }

            if (root != null)
                restoreActivity = root["30RestoreMaster"];
            if (phase == ActivityPhase.Skip)
            {
                if (restoreActivity != null)
                    restoreActivity.End(ActivityStatus.Skipped);
                return false;
            }

            if (restoreActivity != null)
                restoreActivity.Start();

            try
            {
                BackupFileSpecification dbBackupFileSpec = new BackupFileSpecification(filename);

                sqlImpl.RestoreDatabase(Auth, dbBackupFileSpec, false, false, DateTime.MinValue, restoreTimeout, sqlTimeout, forceOverwrite);

                if (restoreActivity != null)
                    restoreActivity.End(ActivityStatus.Success);
                restoreActivity = null;

                return true;
            }
            finally
            {
                if (restoreActivity != null)
                    restoreActivity.End(ActivityStatus.Error);
            }
        }

        /// <summary>
        /// Stop then start brings the engine back in normal mode: StopServer clears the single-user
        /// switch in its finally block, and StartServer with Normal clears it again before
        /// starting. Only the dependent services recorded by the stop step are then started, and
        /// their flags are cleared.
        /// </summary>
        bool DisasterRecovery_RestartService(ActivityCollection root, ActivityPhase phase, int serviceStopAndStartTimeout)
        {
            Activity restartActivity = null;

            if (phase == ActivityPhase.Prepare)
            {
                restartActivity = root.AddActivityAtomic("40RestartService", lsActivityDescription_RestartService);
                return true;
            }

            if (root != null)
                restartActivity = root["40RestartService"];
            if (phase == ActivityPhase.Skip)
            {
                if (restartActivity != null)
                    restartActivity.End(ActivityStatus.Skipped);
                return false;
            }

            if (restartActivity != null)
                restartActivity.Start();

            try
            {
                bool wasAlreadyStopped;
                StopServer(serviceStopAndStartTimeout, out wasAlreadyStopped);

                bool wasAlreadyStarted;
                StartServer(ServiceMode.Normal, serviceStopAndStartTimeout, out wasAlreadyStarted);

                RestartOtherServices(serviceStopAndStartTimeout);

                if (restartActivity != null)
                    restartActivity.End(ActivityStatus.Success);
                restartActivity = null;

                return true;
            }
            finally
            {
                if (restartActivity != null)
                    restartActivity.End(ActivityStatus.Error);
            }
        }

        public void CreateDatabase(string database, DatabaseFile[] files, int timeout)
        {
            sqlImpl.CreateDatabase(Server, Auth, database, files, timeout);
        }
        public void DropDatabase(string database, int timeout)
        {
            sqlImpl.DropDatabase(Server, Auth, database, timeout);
        }
        public void RecreateDatabaseUsingBackupAsTemplate(BackupFileSpecification backupSpec, int backupTimeout, int dropTimeout, int queryTimeout, int createTimeout)
        {
            sqlImpl.RecreateDatabaseUsingBackupAsTemplate(backupSpec, Auth, backupTimeout, dropTimeout, queryTimeout, createTimeout);
        }
        /// <summary>
        /// Finds the startup parameter that begins with -e and opens the rest of its text, the
        /// error log path, in Notepad; data "-eC:\Logs\ERRORLOG" gives "C:\Logs\ERRORLOG". Throws
        /// ArgumentException when no such value appears before the first missing SQLArg value.
        /// </summary>
        public void ViewLogFile()
        {
            string paramValueName;
            string paramData;
            if (!FindStartupParameter(RegistrySQLErrorLogFileStartupParameterValue, out paramValueName, out paramData))
                throw new ArgumentException(lsErrorMessageLogFileCannotBeFoundInStartupParams);

            Process.Start("notepad", paramData);
        }
        public DatabaseStatus GetDatabaseStatus(string database, int timeout)
        {
            return sqlImpl.GetDatabaseStatus(Server, Auth, database, timeout);
        }
        public bool StartServer(int timeout, out bool wasStarted)
        {
            return StartServer(ServiceMode.Normal, timeout, out wasStarted);
        }
        /// <summary>
        /// The single-user switch is written or cleared in the registry before the service starts.
        /// Both branches pass true to the private overload, so its parameter check does not throw
        /// here.
        /// </summary>
        public bool StartServer(ServiceMode serviceMode, int timeout, out bool wasStarted)
        {
            if (serviceMode == ServiceMode.Normal)
            {
                SetSingleUserModeStartupParameter(false);

                return StartServer(true, timeout, out wasStarted);
            }
            else
            {
                SetSingleUserModeStartupParameter(true);

                return StartServer(true, timeout, out wasStarted);
            }
        }

        /// <summary>
        /// Starts the dependent services recorded by the last StopOtherServices, then clears all
        /// four flags; if a start throws, for instance for a disabled service, the flags are left
        /// set.
        /// </summary>
        public bool RestartOtherServices(int timeout)
        {
            bool success = RestartOtherServices(timeout, restartAgentService, restartAnalysisService, restartReportService, restartFullTextService);

            restartAgentService = false;
            restartAnalysisService = false;
            restartReportService = false;
            restartFullTextService = false;

            return success;
        }

        /// <summary>
        /// Only services whose flag is true are touched. A start counts as a failure only when it
        /// returns false and the service was not already running, so the result is true when every
        /// requested service started or was running.
        /// </summary>
        bool RestartOtherServices(int timeout, bool restartAgent, bool restartAnalysisService, bool restartReportService, bool restartFullTextService)
        {
            bool alreadyStarted, started;
            bool failure = false;

            if (restartAgent)
            {
                started = StartService(timeout, AgentServiceName, out alreadyStarted);
                failure |= (!started && !alreadyStarted);
            }

            if (restartAnalysisService)
            {
                started = StartService(timeout, AnalysisServiceName, out alreadyStarted);
                failure |= (!started && !alreadyStarted);
            }

            if (restartReportService)
            {
                started = StartService(timeout, ReportServiceName, out alreadyStarted);
                failure |= (!started && !alreadyStarted);
            }

            if (restartFullTextService)
            {
                started = StartService(timeout, FullTextServiceName, out alreadyStarted);
                failure |= (!started && !alreadyStarted);
            }

            return !failure;
        }

        public bool StopOtherServices(int timeout)
        {
            // The out arguments write straight into the four restart flags, replacing any earlier
            // values.
            return StopOtherServices(timeout, out restartAgentService, out restartAnalysisService, out restartReportService, out restartFullTextService);
        }

        /// <summary>
        /// All four services are attempted even after one fails. A flag is true only when this call
        /// stopped a running service: a running agent gives stopped true and alreadyStopped false,
        /// so it is flagged; whenever alreadyStopped is true the flag is false and no failure is
        /// counted.
        /// </summary>
        bool StopOtherServices(int timeout, out bool stoppedAgent, out bool stoppedAnalysisService, out bool stoppedReportService, out bool stoppedFullTextService)
        {
            bool alreadyStopped, stopped;
            bool failure = false;

            // SQL Server Agent
            stopped = StopService(timeout, AgentServiceName, out alreadyStopped);
            stoppedAgent = (stopped && !alreadyStopped);
            failure |= (!stopped && !alreadyStopped);

            // SQL Server Analysis Service
            stopped = StopService(timeout, AnalysisServiceName, out alreadyStopped);
            stoppedAnalysisService = (stopped && !alreadyStopped);
            failure |= (!stopped && !alreadyStopped);

            // SQL Server Reporting Service
            stopped = StopService(timeout, ReportServiceName, out alreadyStopped);
            stoppedReportService = (stopped && !alreadyStopped);
            failure |= (!stopped && !alreadyStopped);

            // SQL Server Full Text Search Service
            stopped = StopService(timeout, FullTextServiceName, out alreadyStopped);
            stoppedFullTextService = (stopped && !alreadyStopped);
            failure |= (!stopped && !alreadyStopped);

            return !failure;
        }

        /// <summary>
        /// The machine argument is null for a local instance and the host part of the name
        /// otherwise.
        /// </summary>
        bool StopService(int timeout, string serviceName, out bool wasAlreadyStopped)
        {
            return ServiceEx.ServiceStopNoException(serviceName, timeout,
                IsLocalInstance ? null : server.Server, out wasAlreadyStopped);
        }
        /// <summary>
        /// Stops the engine service; the finally block clears the single-user switch whether the
        /// stop succeeds, fails or throws.
        /// </summary>
        public bool StopServer(int timeout, out bool wasAlreadyStopped)
        {
            try
            {
                return StopService(timeout, MSSQLServiceName, out wasAlreadyStopped);
            }
            finally
            {
                // always fire this, to ensure it is off
                SetSingleUserModeStartupParameter(false);
            }
        }

        /// <summary>
        /// A service that is installed but disabled raises ServiceDisabledException instead of
        /// giving a false result; otherwise starting is delegated with the same local-or-remote
        /// machine choice as StopService.
        /// </summary>
        bool StartService(int timeout, string serviceName, out bool wasAlreadyStarted)
        {
            if (ServiceEx.IsServiceInstalled(serviceName))
            {
                if (ServiceEx.IsServiceDisabled(serviceName))
                {
                    throw new ServiceDisabledException(serviceName);
                }
            }
            // ok, proceed as normal
            return ServiceEx.ServiceStartNoException(serviceName, timeout,
                IsLocalInstance ? null : server.Server, out wasAlreadyStarted);
        }
        /// <summary>
        /// Throws when the caller signals that the startup parameters are wrong; otherwise starts
        /// the engine service.
        /// </summary>
        bool StartServer(bool areStartupParametersOK, int timeout, out bool wasAlreadyStarted)
        {
            if (!areStartupParametersOK)
            {
                throw new ArgumentException(lsErrorMessageEnsureStartupParametersAreOK);
            }
            return StartService(timeout, MSSQLServiceName, out wasAlreadyStarted);
        }

        /// <summary>
        /// Scans SQLArg0, SQLArg1 and onward until a value reads as null or throws, looking for
        /// data that starts with parameterToFind, case-sensitively. On a hit it returns true with
        /// that value's name and the text after the switch. Otherwise parameterValueName names a
        /// slot where the switch can be written: the last value with empty data, or else the first
        /// index that does not exist.
        /// </summary>
        bool FindStartupParameter(string parameterToFind, out string parameterValueName, out string parameterData)
        {
            parameterValueName = null;
            parameterData = "";
            bool found = false;
            int i = 0;
            for (;;)
            {
                string name = string.Format(RegistrySQLStartupParameterValueNameFormat, i);
                string data = null;
                try
                {
                    data = RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, RegistryStartupParametersKey, name);
                }
                catch
                {
                }
                if (data == null)
                {
                    // Example searching for -m: SQLArg0 = "-dX", SQLArg1 = "", SQLArg2 missing
                    // gives SQLArg1 and false; without the empty SQLArg1 value it gives the
                    // missing SQLArg1 index instead, since that is the first gap.
                    if (parameterValueName == null)
                    {
                        parameterValueName = name;
                        found = false;
                    }
                    break;
                }
                else if (string.IsNullOrEmpty(data))
                {
                    // An emptied value, as left by SetSingleUserModeStartupParameter(false), is
                    // remembered as reusable, and the scan goes on in case the switch appears
                    // later.
                    parameterValueName = name;
                    found = false;
                }
                else if (data.StartsWith(parameterToFind))
                {
                    parameterValueName = name;
                    // Searching for -e with SQLArg1 = "-eC:\Logs\ERRORLOG" gives true, name
                    // SQLArg1 and data "C:\Logs\ERRORLOG".
                    parameterData = data.Substring(parameterToFind.Length);
                    found = true;
                    break;
                }
                i++;
            }
            return found;
        }

        string RegistryStartupParametersKey
        {
            // A root of SOFTWARE\Microsoft\MSSQLServer\MSSQLServer gives
            // SOFTWARE\Microsoft\MSSQLServer\MSSQLServer\Parameters.
            get { return string.Format("{0}\\{1}", instanceRootKey, RegistrySQLStartupParametersKeyName); }
        }

        /// <summary>
        /// With a mapping entry the versioned layout is used under the view the entry came from.
        /// Otherwise the older layout applies: MSSQLServer\MSSQLServer for the default instance,
        /// Microsoft SQL Server\&lt;instance&gt;\MSSQLServer for a named one, taking the native key
        /// when it exists and the Wow6432node key otherwise, without checking that the latter
        /// exists.
        /// </summary>
        void DetermineInstanceRootKey()
        {
            string instanceNumberName;
            bool isWowInstance;
            if (TryGetInstanceNumberName(out instanceNumberName, out isWowInstance))
            {
                instanceRootKey = string.Format(RegistrySQLSpecificInstanceServerKeyFormat, isWowInstance ? @"\Wow6432node" : "", instanceNumberName);
            }
            else
            {
                string keyToTest;
                if (IsDefaultInstance)
                {
                    keyToTest = string.Format(RegistrySQL2KDefaultInstanceServerKeyFormat, "");
                    if (RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, keyToTest))
                        instanceRootKey = keyToTest;
                    else
                        instanceRootKey = string.Format(RegistrySQL2KDefaultInstanceServerKeyFormat, @"\Wow6432node");
                }
                else
                {
                    keyToTest = string.Format(RegistrySQLSpecificInstanceServerKeyFormat, "", server.Instance);
                    if (RegistryKeyEx.DoesKeyExist(RegistryHive.LocalMachine, keyToTest))
                        instanceRootKey = keyToTest;
                    else
                        instanceRootKey = string.Format(RegistrySQLSpecificInstanceServerKeyFormat, @"\Wow6432node", server.Instance);
                }
            }
        }

        void SetStartupParameter(string parameterName, string parameterValue)
        {
            RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, RegistryStartupParametersKey, parameterName, parameterValue);
        }
        /// <summary>
        /// Disabling blanks the data of the value holding -m rather than deleting it, and
        /// FindStartupParameter later offers that empty slot for reuse; enabling writes -m into the
        /// free slot. Nothing changes when the switch is already as wanted. Example: -m in SQLArg3
        /// and disable sets SQLArg3 to ""; a later enable finds SQLArg3 empty and writes -m there
        /// again.
        /// </summary>
        void SetSingleUserModeStartupParameter(bool enabled)
        {
            string paramValueName;
            string paramData;
            bool isPresent = FindStartupParameter(RegistrySQLSingleUserModeStartupParameterValue, out paramValueName, out paramData);
            if (isPresent && !enabled)
                SetStartupParameter(paramValueName, "");
            if (!isPresent && enabled)
                SetStartupParameter(paramValueName, RegistrySQLSingleUserModeStartupParameterValue);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Removes the subscription made in the constructor; a newly built handler equals the
        /// original because delegate equality compares target and method. Any exception is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (sqlImpl != null)
                {
                    sqlImpl.AboutToKillProcessesForRestore -= new CancelEventHandler(sqlImpl_AboutToKillProcessesForRestore);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
