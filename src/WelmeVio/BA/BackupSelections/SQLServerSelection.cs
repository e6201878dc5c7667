/*
 * Abstract backup selection for one SQL Server instance, holding the connection settings and the
 * databases to back up. Subclasses supply the database helper through SqlDb and the server object
 * through GetServer. The server object is created lazily and recreated whenever the instance name
 * or a credential changes. The database choice is kept as include and exclude arrays that the
 * setters keep complementary against the union of both, and IsAllDatabases decides which array
 * applies at run time. TestRuntimeSelection checks the connection and the database list and
 * reports problems as backup conditions.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

using WelmeVio.Logging;
using WelmeVio.UserId;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;
using WelmeVio.DB;
using MSSql = WelmeVio.DB.MSSql;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// Class that serves as a list of SQLServerSelection backup tasks. It is used under backup sets
    /// </summary>
	[Serializable, ClassSettingAttribute(ClassSectionType.Full)]
    public abstract class SQLServerSelection : SettingsBase, IBackupSelection
	{
        #region Data Members

        #region static data

        /// <summary>
        /// Format with one placeholder, filled with the instance name by ToString.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsServerNameFormat = "SQL Server: {0}";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string STR_ErrorObtainingDatabaseList = "Error obtaining database list: {0}";
        [LocalizedSetting]
        private static string STR_UnknownError = "Unknown error";
		#endregion

		#region Settings
		/// <summary>
		/// Must be set by the derived class. The SqlDb getter throws if it is missing.
		/// </summary>
		[NonSetting]
        private ISqlDb sqlDb;
        /// <summary>
        /// Cached result of GetServer, replaced by RefreshServerObject.
        /// </summary>
        [NonSetting]
        private ISqlServer sqlServer;
        [Setting]
        protected string instanceName = String.Empty;
        [Setting]
        protected bool isActive = true;
        [Setting]
        protected bool useIntegratedAuthentication;
        [EncryptedSetting]
        protected string userName;
        [EncryptedHiddenSetting]
        protected string password;
        /// <summary>
        /// When true, every database on the server except excludeDatabases is used. When false,
        /// only includeDatabases are used.
        /// </summary>
        [Setting]
        protected bool isAllDatabases = false;
        /// <summary>
        /// The property setters and DesignTimeUpdateSelections keep this as the complement of
        /// includeDatabases within the known databases.
        /// </summary>
        [Setting]
        protected string[] excludeDatabases = new string[0];
        [Setting]
        protected string[] includeDatabases = new string[0];
		#endregion
        #region Properties
        /// <summary>
        /// A property that receives some specific implementation of SqlDb
        /// </summary>
        protected ISqlDb SqlDb
        {
            get
            {
                if (sqlDb == null)
                {
                    // Signals that the derived constructor never assigned SqlDb.
                    throw new ArgumentException("Please set SqlDb in constructor of derived class");
                }
                return sqlDb;
            }
            set { sqlDb = value; }
        }

        public ISqlServer SqlServer
        {
            get 
            {
                if (sqlServer == null)
                {
                    // Created on first use, so credentials set after construction are included.
                    RefreshServerObject();
                }
                return sqlServer; 
            }
        }

        public abstract ISqlServer GetServer();
        public bool IsLocalServer
        {
            get { return SqlDb.IsLocalServer(instanceName); }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public string InstanceName
        {
            get { return instanceName; }
            set 
            { 
                instanceName = value;
                // Replaces the server object so later calls use the new instance. Each credential
                // setter below does the same.
                RefreshServerObject();
            }
        }

        public bool UseIntegratedAuthentication
        {
            get { return useIntegratedAuthentication; }
            set 
            {
                useIntegratedAuthentication = value;
                RefreshServerObject();
            }
        }

        public string UserName
        {
            get { return userName; }
            set 
            { 
                userName = value;
                RefreshServerObject();
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                RefreshServerObject();
            }
        }

        public bool IsAllDatabases
        {
            get { return isAllDatabases; }
            set { isAllDatabases = value; }            
        }

        /// <summary>
        /// Used in MSSQLBackupTask.
        /// Gets/sets the list of databases to exclude. If the field is IsAllDatabases is false then we do not fetch exclude databases
        /// </summary>
        public string[] ExcludeDatabases
        {
            get { return excludeDatabases; }
            set 
            {
                // Reads the union before changing either array, because the union is built from
                // both. Example: include {A} and exclude {B, C}; setting exclude to {C} gives
                // include {A, B}.
                string[] allDatabases = this.AllRememberedDatabases;
                // Null is stored as an empty array.
                excludeDatabases = value == null ? new string[0] : value;
                includeDatabases = GetExclusions(excludeDatabases, allDatabases);  
            }
        }

        /// <summary>
        /// Used in MSSQLBackupTask.
        /// Gets/sets the list of databases to include. If the field is IsAllDatabases is true then we do not fetch include databases
        /// </summary>
        public string[] IncludeDatabases
        {
            get { return includeDatabases; }
            set 
            {
                // Example: include {A} and exclude {B}; setting include to {B} gives exclude {A}.
                // A name outside the earlier union stays only in the array it was set in.
                string[] allDatabases = this.AllRememberedDatabases;
                includeDatabases = value == null ? new string[0] : value;
                excludeDatabases = GetExclusions(includeDatabases, allDatabases);  
            }
        }

        /// <summary>
        /// This property is only used to load selections. It shouldn't be used anywhere else
        /// <remarks>
        /// The reason we need to load all databases inside an array: 
        /// when backup selections are loaded from .config file, Include/Exclude Arrays are not in any order.
        /// </remarks>
        /// </summary>
        public string[] AllRememberedDatabases
        {
            get
            {
                // Built from the current arrays, so a name present in both appears twice.
                ArrayList databases = new ArrayList(IncludeDatabases);
                databases.AddRange(ExcludeDatabases);
                return (string[])databases.ToArray(typeof(string));
            }
        }
		#endregion
        #endregion
        /*****************************************METHODS***********************************************/
        public SQLServerSelection()
		{
        }

		public SQLServerSelection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

        static SQLServerSelection()
        {
            // Runs once before the type is first used, loading its static settings.
            StaticSettings.Load(typeof(SQLServerSelection));
        }

		public virtual void ChangeAuth(ISqlAuth auth)
		{
            if (sqlServer == null)
            {
                //Do nothing in this case, because it will get instantiated in the future with the appropriate credentials
            }
            else
            {
                // Changes only the existing server object. The stored user name and password
                // fields stay as they are.
                sqlServer.Auth = auth;
            }
		}

        public abstract string AuthDescription
        {
            get;
        }

        public bool TestRuntimeSelection(out BackupCondition[] conditions, bool callerCanBlock)
        {
            conditions = new BackupCondition[0];
            string errorMessage = null;
            Exception outputException;
            // A failed test or any reported exception counts as failure. With no exception, the
            // generic unknown-error text is used.
            if (!SqlServer.TestConnection(MSSql.MSSqlServer.SQLTimeoutInSeconds, out outputException) || outputException != null)
            {
                errorMessage = outputException == null ? STR_UnknownError : outputException.Message;
            }

            if (errorMessage != null)
            {
                // An unreachable server is a minor warning and ends the check.
                conditions = new BackupCondition[]{new BackupCondition(
                    BackupConditionSeverity.MinorWarning,
                    BackupConditionEnum.SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP,
                    String.Format("{0} - {1}", ToString(), errorMessage),
                    "SQLServerSelection.TestRuntimeSelection")};
                return false;
            }

            // In all-databases mode it is enough that at least one database is left after
            // exclusions. A failed listing also yields none here, since GetRuntimeDatabases
            // returns an empty array on error.
            if (IsAllDatabases)
            {
                string[] databasesToInclude = GetRuntimeDatabases();     //to check whether all databases are excluded
                if (databasesToInclude.Length == 0)
                {
                    // No database left is a major warning, with empty detail text.
                    conditions = new BackupCondition[]{new BackupCondition(
                    BackupConditionSeverity.MajorWarning,
                    BackupConditionEnum.SQL_SERVER_NOT_AVAILABLE_FOR_BACKUP,
                    String.Format("{0} - {1}", ToString(), ""),
                    "SQLServerSelection.TestRuntimeSelection")};
                    return false;
                }
                return true;
            }

            string[] databases = null;
            errorMessage = null;
            try
            {
                databases = SqlServer.GetDatabases(MSSql.MSSqlServer.SQLTimeoutInSeconds);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }
            // A null list becomes a minor warning carrying the exception message, which is empty
            // when nothing was thrown.
            if (databases == null)
            {
                conditions = new BackupCondition[] {new BackupCondition(
                    BackupConditionSeverity.MinorWarning, 
                    BackupConditionEnum.UNHANDLED_EXCEPTION_SQL_ENGINE,
                    String.Format(STR_ErrorObtainingDatabaseList, errorMessage),
                    "SQLServerSelection.TestRuntimeSelection")};
                return false;
            }

            ArrayList databasesOnServer = new ArrayList(databases);
            ArrayList selectedDatabases = new ArrayList();
            if (IncludeDatabases != null)
                selectedDatabases.AddRange(IncludeDatabases);
            bool someDatabaseSelected = false;
            ArrayList possibleConditions = new ArrayList();
            // Each selected database missing from the server gets an information note.
            // ArrayList.Contains compares names case-sensitively.
            foreach (string dbName in selectedDatabases)
            {
                if (databasesOnServer.Contains(dbName))
                {
                    someDatabaseSelected = true;
                }
                else
                {
                    possibleConditions.Add(new BackupCondition(
                         BackupConditionSeverity.Information,
                         BackupConditionEnum.SQL_DATABASE_NOT_FOUND,
                         String.Format("Database '{0}' not found on {1}", dbName, ToString()),
                         "SQLServerSelection.TestRuntimeSelection"));
                }
            }
            // If none of the selected databases exist, the per-database notes are replaced by one
            // condition and the result is false. Example: selected {A, B} and server {B} gives
            // true with a note for A; server {C} gives false.
            if (!someDatabaseSelected)
            {
                possibleConditions.Clear();
                possibleConditions.Add(new BackupCondition(
                    BackupConditionSeverity.Information,
                    BackupConditionEnum.SQL_NO_DATABASES_NOT_FOUND, 
                    ToString(),
                   "SQLServerSelection.TestRuntimeSelection"));
            }

            if (possibleConditions.Count > 0)
            {
                conditions = (BackupCondition[])possibleConditions.ToArray(typeof(BackupCondition));
            }
            return someDatabaseSelected;
        }

        /// <summary>
        /// Resolves the databases to back up now: everything on the server minus the exclusions, or
        /// the included names that still exist. An error while listing is logged and yields an
        /// empty array.
        /// </summary>
        public string[] GetRuntimeDatabases()
        {
            ArrayList databases = new ArrayList();
            string[] allDatabases = null;
            try
            {
                allDatabases = SqlServer.GetDatabases(MSSql.MSSqlServer.SQLTimeoutInSeconds);
            }
            catch (Exception e)
            {
                LogError(ErrorLevel.Critical, "", String.Format("{0} failed.", "GetDatabases"), e);
            }

            if (allDatabases == null)
            {
                return new string[0];
            }
            ArrayList allDatabasesList = new ArrayList(allDatabases);
            if (IsAllDatabases == true)
            {
                databases = allDatabasesList;
                if (ExcludeDatabases != null)
                {
                    foreach (string excludeDatabase in ExcludeDatabases)
                    {
                        // Remove takes out only the first occurrence and ignores names that are
                        // not present.
                        databases.Remove(excludeDatabase);
                    }
                }
            }
            else
            {
                if (IncludeDatabases != null)
                {
                    ArrayList listOfAllDatabases = new ArrayList(allDatabasesList);
                    foreach (string databaseToIncludeInBackup in this.IncludeDatabases)
                    {
                        if (listOfAllDatabases.Contains(databaseToIncludeInBackup))
                        {
                            databases.Add(databaseToIncludeInBackup);
                        }
                    }
                }
            }
            // The result is in sorted order whatever order the server listed the names in.
            databases.Sort();
            return (string[])databases.ToArray(typeof(string));
        }

        /// <summary>
        /// Sets the fields directly, bypassing the property setters. Exclusions are computed
        /// against the full design-time list instead of the remembered union, and the server object
        /// is not refreshed.
        /// </summary>
        public void DesignTimeUpdateSelections(bool isAllDatabases, string[] designTimeSelectedDatabases, string[] allDesignTimeDatabases, bool isActive)
        {
            this.isAllDatabases = isAllDatabases;
            this.includeDatabases = designTimeSelectedDatabases;
            this.excludeDatabases = GetExclusions(designTimeSelectedDatabases, allDesignTimeDatabases);
            this.isActive = isActive;
        }

        private void RefreshServerObject()
        {
            sqlServer = GetServer();
        }

        private string[] GetExclusions(string[] includedDatabases, string[] allDatabases)
        {
            // Every name in allDatabases minus the included ones. An included name absent from
            // allDatabases is ignored. Example: included {A} and all {A, B, C} give {B, C}.
            ArrayList excludedDatabases = new ArrayList(allDatabases);
            foreach (string dbName in includedDatabases)
            {
                if (excludedDatabases.Contains(dbName))
                {
                    excludedDatabases.Remove(dbName);
                }
            }
            return (string[])excludedDatabases.ToArray(typeof(string));
        }
        public bool HasActiveSelections()
        {
            // Only the active flag counts, so an active selection with no databases still reports
            // true.
            return isActive;
        }
        public override string ToString()
        {
            // Example: instance name "Main" gives "SQL Server: Main" with the default format.
            return String.Format(lsServerNameFormat, InstanceName);            
        }
	}
}
