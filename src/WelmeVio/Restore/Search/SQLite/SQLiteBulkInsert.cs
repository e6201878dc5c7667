using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace WelmeVio.Restore.Search.SQLite {
    /// <summary>
    /// Inserts many rows into one table: one parameterized INSERT whose columns are the parameters
    /// added, rows written inside a transaction that is committed every CommitMax rows and on Flush.
    /// </summary>
    public class SQLiteBulkInsert {
        private const int CommitMax = 10000;

        private readonly SQLiteConnection dbConnection;
        private readonly string tableName;
        private readonly List<SQLiteParameter> parameters = new List<SQLiteParameter>();
        private SQLiteCommand command;
        private SQLiteTransaction transaction;
        private int rowsInTransaction;

        public SQLiteBulkInsert(SQLiteConnection dbConnection, string tableName) {
            this.dbConnection = dbConnection;
            this.tableName = tableName;
        }

        public void AddParameter(string name, DbType dbType) {
            parameters.Add(new SQLiteParameter("@" + name, dbType) { SourceColumn = name });
        }

        /// <summary>
        /// The values go to the columns in the order the parameters were added.
        /// </summary>
        public void Insert(object[] values) {
            if (command == null) {
                transaction = dbConnection.BeginTransaction();
                command = dbConnection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName,
                    string.Join(", ", parameters.Select(p => "[" + p.SourceColumn + "]")),
                    string.Join(", ", parameters.Select(p => p.ParameterName)));
                command.Parameters.AddRange(parameters.ToArray());
            }
            for (int i = 0; i < values.Length; i++)
                parameters[i].Value = values[i];
            command.ExecuteNonQuery();
            if (++rowsInTransaction >= CommitMax) {
                transaction.Commit();
                transaction = dbConnection.BeginTransaction();
                command.Transaction = transaction;
                rowsInTransaction = 0;
            }
        }

        /// <summary>
        /// Commits the rows inserted so far.
        /// </summary>
        public void Flush() {
            if (command == null)
                return;
            transaction.Commit();
            transaction.Dispose();
            command.Dispose();
            transaction = null;
            command = null;
            rowsInTransaction = 0;
        }
    }
}
