using System.Data.Entity;
using SQLite.CodeFirst;
using WelmeVio.BA.IntegrityData;
using WelmeVio.Logging;

namespace WelmeVio.BA.IntegrityData
{
    /// <summary>
    ///     Supplement <see cref="SqliteCreateDatabaseIfNotExists{BackupIntegrityDbContext}"/> using "CreatedNewDatabase" flag instead to determine create database.
    /// </summary>
    /// <remarks>
    ///     Use <see cref="SqliteCreateDatabaseIfNotExists{BackupIntegrityDbContext}"/> (base class) to create table schemas.
    ///     Use <see cref="BackupIntegrityDbContext.CreatedNewDatabase"/> to determine if existing .db is "corrupted", and needs to be migrated to a new one.
    /// </remarks>
    internal class CustomSqliteDbInitializer : SqliteCreateDatabaseIfNotExists<BackupIntegrityDbContext>
    {
        public CustomSqliteDbInitializer(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        /// <summary>
        /// Unlike the base class, the existence of the .db file is not checked; only the context's
        /// CreatedNewDatabase flag decides.
        /// </summary>
        public override void InitializeDatabase(BackupIntegrityDbContext context)
        {
            if (context.CreatedNewDatabase)
            {
                LoggingHelper.LogVerbose(this, () => $"CreatedNewDatabase '{this.GetDatabasePathFromContext(context)}'");
                // Schema creation runs only for a newly created database; an existing database is
                // left untouched.
                base.InitializeDatabase(context);
            }
            
        }
    }
}
