namespace WelmeVio.BA.IntegrityData
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.SQLite;
    using System.IO;
    using System.Threading;
    using WelmeVio.Encryption;
    using WelmeVio.Logging;
    using Path = WelmeVio.Traverser.Path;

    /// <summary>
    /// The integrity database of one backed-up folder (a "~$bkint.db" SQLite file in it), holding
    /// each file's checksum in the Files table. Added and updated rows are written by SaveChanges.
    /// </summary>
    [DbConfigurationType(typeof(BackupIntegrityDbConfiguration))]
    public class BackupIntegrityDbContext : DbContext, IBackupIntegrityDbContext
    {
        private static int _openedCount;
        private static int _createdCount;

        private readonly Dictionary<string, FileIntegrityInfo> _changes = new Dictionary<string, FileIntegrityInfo>(StringComparer.OrdinalIgnoreCase);

        public BackupIntegrityDbContext(Path directoryPath, bool createdNewDatabase)
            : base(new SQLiteConnection("Data Source=" + GetDatabaseFullPath(directoryPath).FullPath), true)
        {
            this.DirectoryPath = directoryPath;
            this.CreatedNewDatabase = createdNewDatabase;
            if (createdNewDatabase)
            {
                Interlocked.Increment(ref _createdCount);
            }
            else
            {
                Interlocked.Increment(ref _openedCount);
            }
        }

        public DbSet<FileIntegrityInfo> Files { get; set; }

        public Path DirectoryPath { get; private set; }

        public bool CreatedNewDatabase { get; private set; }

        /// <summary>
        /// Creates the tables of a new database.
        /// </summary>
        public void Initialize()
        {
            new CustomSqliteDbInitializer(new DbModelBuilder()).InitializeDatabase(this);
        }

        /// <summary>
        /// The file's row, with changes not saved yet; null where the file has none.
        /// </summary>
        public FileIntegrityInfo FindIntegrityInfo(string fileName)
        {
            FileIntegrityInfo changed;
            if (this._changes.TryGetValue(fileName, out changed))
            {
                return changed;
            }

            using (DbCommand command = CreateCommand("SELECT FileName, HashBytes FROM Files WHERE FileName = @fileName"))
            {
                AddParameter(command, "@fileName", fileName);
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }

                    byte[] hashBytes = reader.IsDBNull(1) ? new byte[0] : (byte[])reader.GetValue(1);
                    return new FileIntegrityInfo(reader.GetString(0), hashBytes.Length > 0 ? new Hash(hashBytes.Length, hashBytes) : Hash.Empty);
                }
            }
        }

        public void Add(FileIntegrityInfo fileIntegrityInfo)
        {
            this._changes[fileIntegrityInfo.FileName] = fileIntegrityInfo;
        }

        public void AddRange(IEnumerable<FileIntegrityInfo> fileIntegrityInfos)
        {
            foreach (FileIntegrityInfo fileIntegrityInfo in fileIntegrityInfos)
            {
                Add(fileIntegrityInfo);
            }
        }

        public void Update(FileIntegrityInfo fileIntegrityInfo)
        {
            this._changes[fileIntegrityInfo.FileName] = fileIntegrityInfo;
        }

        /// <summary>
        /// Writes the added and updated rows in one transaction; returns how many.
        /// </summary>
        public override int SaveChanges()
        {
            OpenConnection();
            using (DbTransaction transaction = this.Database.Connection.BeginTransaction())
            {
                foreach (FileIntegrityInfo fileIntegrityInfo in this._changes.Values)
                {
                    using (DbCommand command = CreateCommand("INSERT OR REPLACE INTO Files (FileName, HashBytes) VALUES (@fileName, @hashBytes)"))
                    {
                        command.Transaction = transaction;
                        AddParameter(command, "@fileName", fileIntegrityInfo.FileName);
                        AddParameter(command, "@hashBytes", fileIntegrityInfo.HashBytes);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }

            int saved = this._changes.Count;
            this._changes.Clear();
            return saved;
        }

        public static Path GetDatabaseFullPath(Path directoryPath)
        {
            return directoryPath / Path.FromString(BackupIntegrityDbContextUtils.DirectoryIntegrityDbFileName);
        }

        public static bool DatabaseExists(Path directoryPath, bool logErrors)
        {
            try
            {
                return File.Exists(GetDatabaseFullPath(directoryPath).FullPath);
            }
            catch (Exception e)
            {
                if (logErrors)
                {
                    LoggingHelper.LogError(e, $"Cannot check the integrity database of '{directoryPath}'.");
                }
                return false;
            }
        }

        /// <summary>
        /// False where no database path can be made in the folder (no folder, or a path the file
        /// system refuses).
        /// </summary>
        public static bool ValidateDatabasePath(Path directoryPath, bool logErrors)
        {
            try
            {
                if (directoryPath == null || directoryPath.IsEmpty)
                {
                    return false;
                }
                System.IO.Path.GetFullPath(GetDatabaseFullPath(directoryPath).FullPath);
                return true;
            }
            catch (Exception e)
            {
                if (logErrors)
                {
                    LoggingHelper.LogError(e, $"No integrity database can be kept in '{directoryPath}'.");
                }
                return false;
            }
        }

        public static void DeleteDatabaseIfExists(Path directoryPath, bool logErrors)
        {
            try
            {
                string databaseFile = GetDatabaseFullPath(directoryPath).FullPath;
                if (File.Exists(databaseFile))
                {
                    File.Delete(databaseFile);
                }
            }
            catch (Exception e)
            {
                if (logErrors)
                {
                    LoggingHelper.LogError(e, $"Cannot delete the integrity database of '{directoryPath}'.");
                }
            }
        }

        public static void LogPerformanceCounters()
        {
            EventLog.LogDebug(nameof(BackupIntegrityDbContext), "Integrity databases", $"opened: {_openedCount}, created: {_createdCount}");
        }

        private DbCommand CreateCommand(string sql)
        {
            OpenConnection();
            DbCommand command = this.Database.Connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private void OpenConnection()
        {
            if (this.Database.Connection.State != ConnectionState.Open)
            {
                this.Database.Connection.Open();
            }
        }
    }

    /// <summary>
    /// Entity Framework's configuration for the integrity databases, named on the context so EF
    /// doesn't search the whole assembly's types for one (a search that fails on the types whose
    /// Windows-only field types can't be loaded).
    /// </summary>
    public class BackupIntegrityDbConfiguration : DbConfiguration
    {
    }
}
