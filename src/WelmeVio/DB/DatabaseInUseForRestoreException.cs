using System;
using WelmeVio.Globalization;

namespace WelmeVio.DB
{
    /// <summary>
    /// Describes the type of exception that is thrown when attempting to restore a currently-in-use database/instance over itself.
    /// </summary>
    public class DatabaseInUseForRestoreException : ApplicationException
    {
        [LocalizedSetting, LocalizedSettingVerification(1)]
        private static string lsDatabaseInUseMessageFormat = "Database {0} is currently in use. Please ensure there are no applications, management or query sessions using this database,and then retry the restore.";

        private string database;
        public string Database
        {
            get { return database; }
        }

        public DatabaseInUseForRestoreException(string database) : this(database, null) { }
        public DatabaseInUseForRestoreException(string database, Exception inner) : base(String.Format(lsDatabaseInUseMessageFormat, database), inner)
        {
            this.database = database;
        }
    }
}
