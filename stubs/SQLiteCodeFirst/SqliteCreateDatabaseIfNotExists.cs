// Stand-in for SQLite.CodeFirst (SqliteCreateDatabaseIfNotExists, Collate): creates the SQLite
// tables of an Entity Framework 6 context from its DbSet properties and the entities' mapping
// attributes ([Table], [Key], [Column(TypeName)], [StringLength], [Collate], [NotMapped]).
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Reflection;

namespace SQLite.CodeFirst
{
    public enum CollationFunction
    {
        NoCase
    }

    /// <summary>
    /// The collation of the column in SQLite, e.g. NOCASE for names compared in any case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CollateAttribute : Attribute
    {
        public CollateAttribute(CollationFunction collation)
        {
            Collation = collation;
        }

        public CollationFunction Collation { get; private set; }
    }

    /// <summary>
    /// Creates the context's tables where they are not in the database yet.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        /// <summary>
        /// The model is read from the context's DbSet properties and the entities' attributes.
        /// </summary>
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
        }

        public virtual void InitializeDatabase(TContext context)
        {
            DbConnection connection = context.Database.Connection;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            foreach (PropertyInfo set in typeof(TContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = CreateTableSql(set.PropertyType.GetGenericArguments()[0], set.Name);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The database file the context's connection names ("Data Source").
        /// </summary>
        protected string GetDatabasePathFromContext(TContext context)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = context.Database.Connection.ConnectionString };
            object dataSource;
            return builder.TryGetValue("Data Source", out dataSource) ? Convert.ToString(dataSource) : context.Database.Connection.DataSource;
        }

        private static string CreateTableSql(Type entityType, string setName)
        {
            TableAttribute table = entityType.GetCustomAttribute<TableAttribute>();
            List<string> columns = new List<string>();
            List<string> keys = new List<string>();
            foreach (PropertyInfo property in entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetCustomAttribute<NotMappedAttribute>() != null || !property.CanRead || !property.CanWrite)
                {
                    continue;
                }

                ColumnAttribute column = property.GetCustomAttribute<ColumnAttribute>();
                string sql = "[" + (column?.Name ?? property.Name) + "] " + (column?.TypeName ?? SqliteType(property.PropertyType));
                CollateAttribute collate = property.GetCustomAttribute<CollateAttribute>();
                if (collate != null)
                {
                    sql += " COLLATE " + collate.Collation.ToString().ToUpperInvariant();
                }
                columns.Add(sql);
                if (property.GetCustomAttribute<KeyAttribute>() != null)
                {
                    keys.Add("[" + (column?.Name ?? property.Name) + "]");
                }
            }
            if (keys.Count > 0)
            {
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            }
            return "CREATE TABLE IF NOT EXISTS [" + (table?.Name ?? setName) + "] (" + string.Join(", ", columns) + ")";
        }

        private static string SqliteType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(byte[]))
            {
                return "BLOB";
            }
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                return "INTEGER";
            }
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return "REAL";
            }
            return "TEXT";
        }
    }
}
