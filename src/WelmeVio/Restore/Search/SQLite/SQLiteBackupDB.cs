/*
 * Builds and queries a SQLite search index for one file catalogue, kept in a file whose path is
 * derived from the catalogue location. OpenDB opens or creates that file; only a newly created
 * file gets the six tables and a DBVersion metadata row. InsertBackup, BulkImportDirs and
 * BulkImportFiles fill it: names are stored once each in their own tables, and directory and file
 * rows refer to them by number. FindFiles and GetDirs turn a SearchQuery into SQL text, adding
 * indexes on demand for the columns they filter on. CompleteWithPath then rebuilds each result's
 * folder path by following parent numbers up to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelmeVio.Core.Trie;
using WelmeVio.Functional;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.FileCatalogue.Searchable;
using WelmeVio.Restore.Search.SQLite;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Traverser;

namespace WelmeVio.Restore.Search.SQLite {
    public class SQLiteBackupDB {
        /// <summary>
        /// The index file path comes from SearchIndexLocator with a ".sqlite" extension. OpenDB and
        /// the connection string both use it, so they always address the same file.
        /// </summary>
        public static string ComposeDBName(string catalogueLocation) {
            return SearchIndexLocator.ComposeIndexFileFullPath(catalogueLocation, ".sqlite");
        }

        /// <summary>
        /// Only the data source is given here. Other settings, such as the journal mode, are
        /// applied by OpenDB after the connection opens.
        /// </summary>
        public static string ComposeConnectionString(string catalogueLocation) {
            return $"Data Source={ComposeDBName(catalogueLocation)};";
        }

        /// <summary>
        /// Returns null only for OpenExisting when the file is missing; the other modes always
        /// return an open connection, which the caller owns and must dispose. Tables are created
        /// only when this call made the file.
        /// </summary>
        public static System.Data.SQLite.SQLiteConnection OpenDB(string catalogueLocation, OpenDBEnum how) {
            var dbName = ComposeDBName(catalogueLocation);
            var exist = System.IO.File.Exists(dbName);
            var created = false;

            switch (how) {
                case OpenDBEnum.OpenExisting:
                    // A missing file yields null rather than a new empty index.
                    if (false == exist) {
                        return null;
                    }
                    break;
                case OpenDBEnum.CreateIfNotExist:
                    if (false == exist) {
                        // An existing file is opened as it is, without checking its schema here;
                        // ReadMetaData can be used to read its DBVersion.
                        System.Data.SQLite.SQLiteConnection.CreateFile(dbName);
                        created = true;
                    }
                    break;
                case OpenDBEnum.ReCreate:
                    if (exist) {
                        // Up to four delete attempts. After failures one to three the code waits
                        // 50, 100 and 150 ms, and after the first failure it also forces a garbage
                        // collection. A fourth failure rethrows the exception.
                        var sleepTime = 4;
                        for (var i = 1; i <= sleepTime; ++i) {
                            try {
                                System.IO.File.Delete(dbName);
                            } catch (Exception) {
                                if (i >= sleepTime) {
                                    throw;
                                }
                                if (1 == i) {
                                    System.GC.Collect();
                                }
                                System.Threading.Thread.Sleep(50 * i);
                            }
                        }
                    }
                    // ReCreate always ends with a new empty file, whether or not one existed
                    // before.
                    System.Data.SQLite.SQLiteConnection.CreateFile(dbName);
                    created = true;
                    break;
            }


            var db = new System.Data.SQLite.SQLiteConnection(ComposeConnectionString(catalogueLocation));
            db.Open();
            SetPragma(db, "journal_mode", "memory");

            if (created) {
                CreateTables(db);
            }

            return db;
        }

        /// <summary>
        /// A name/value pair. Its property names supply the MetaData column names through
        /// GetMemberName, so they must match the columns made in CreateTables.
        /// </summary>
        private class MetaData {
            public MetaData() { }

            public MetaData(string name, string value) {
                Name = name;
                Value = value;
            }

            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Reads every Backup row in table order and returns the first one whose execution key
        /// matches exactly, whose job name matches ignoring case under the invariant culture, and
        /// whose start time equals the given one. Returns null if no row matches.
        /// </summary>
        public static WelmeVio.FileCatalogue.Searchable.Backup FindBackup(System.Data.SQLite.SQLiteConnection dbConnection, string jobName, string executionKey, System.DateTime startTime) {
            // Keeps the same ticks as startTime and only clears the Kind; the comparison below
            // uses this copy.
            var startTimeWithoutKind = new DateTime(startTime.Ticks, DateTimeKind.Unspecified);
            using (var cmd = dbConnection.CreateCommand()) {
                cmd.CommandText = $"SELECT * from {table_Backup}";
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    var first = new WelmeVio.FileCatalogue.Searchable.Backup(
                        reader["Computer_Name"].ToString(),
                        reader["Job_Name"].ToString(),
                        (DateTime)reader["Started"],
                        WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Unknown,
                        reader["Execution_Key"].ToString(),
                        reader["Catalogue_FullPath"].ToString());

                    if (first.Execution_Key == executionKey && StringHelper.EqualWithInvariantCultureIgnoringCase(first.Job_Name, jobName) && first.Started == startTimeWithoutKind) {
                        return first;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all metadata rows as a dictionary. A freshly created database holds one row,
        /// DBVersion = "1". A repeated Name would make Dictionary.Add throw.
        /// </summary>
        public static IDictionary<string, string> ReadMetaData(System.Data.SQLite.SQLiteConnection dbConnection) {
            var dict = new Dictionary<string, string>();

            using (var cmd = dbConnection.CreateCommand()) {
                cmd.CommandText = $"SELECT * from {table_MetaData}";
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    dict.Add(reader["Name"].ToString(), reader["Value"].ToString());
                }
            }
            return dict;
        }


        /// <summary>
        /// Writes one Backup row from the catalogue's properties. Each column name comes from a
        /// Backup property name, and the values array below must follow the same order as the
        /// AddParameter calls.
        /// </summary>
        public static void InsertBackup(System.Data.SQLite.SQLiteConnection dbConnection, WelmeVio.FileCatalogue.FileCatalogue fc) {
            var backup = new WelmeVio.FileCatalogue.Searchable.Backup(fc.ComputerName, fc.JobName, fc.JobRunTime,
                WelmeVio.FileCatalogue.BackupManagement.BackupEngineType.Unknown,
                fc.ExecutionKey, fc.CatalogueFullPath.LogicalPath);

            var bulk = new SQLiteBulkInsert(dbConnection, table_Backup);
            bulk.AddParameter(backup.GetMemberName(x => x.Computer_Name), System.Data.DbType.String);
            bulk.AddParameter(backup.GetMemberName(x => x.Job_Name), System.Data.DbType.String);
            bulk.AddParameter(backup.GetMemberName(x => x.Started), System.Data.DbType.DateTime);
            bulk.AddParameter(backup.GetMemberName(x => x.Execution_Key), System.Data.DbType.String);
            bulk.AddParameter(backup.GetMemberName(x => x.Catalogue_FullPath), System.Data.DbType.String);

            bulk.Insert(new object[] {
                backup.Computer_Name,
                backup.Job_Name,
                backup.Started,
                backup.Execution_Key,
                backup.Catalogue_FullPath});
            bulk.Flush();
        }


        /// <summary>
        /// Numbers directory records from 1 in enumeration order and resolves each parent's number
        /// as it goes. Distinct names are collected in a trie, numbered from 1 and written to
        /// DirNames before the Dirs rows that refer to them. Indexes are added last.
        /// </summary>
        public static void BulkImportDirs(System.Data.SQLite.SQLiteConnection dbConnection, WelmeVio.FileCatalogue.FileCatalogue fc) {
            var count = (int) fc.DirectoryCount;
            var index = 1;

            var outputDirs = new List<Dir>(count);
            // Maps a directory's path text to its number. Children look their parent up here, so a
            // parent must be enumerated before its children, or the lookup throws
            // KeyNotFoundException.
            var hierarchy = new Dictionary<string, long>();
            var names = new Trie<int>(); 

            foreach (DirectoryRecord dr in fc.GetAllDirectoryRecords()) {
                var path = Path.FromString(dr.Name);

                String name, parent;
                long parentNo = 0;

                // A volume root is stored with its trailing backslash trimmed and keeps parentNo
                // 0, which GetPath treats as the end of the chain. ComposePath adds a backslash
                // after every name, so the trim stops the root's separator from being doubled.
                if (path.IsVolumeRoot) {
                    name = path.VolumeRoot.LogicalPath.TrimEnd('\\'); // stripping "\"
                    hierarchy.Add(name, index);
                    parent = "";
                } else {
                    hierarchy.Add(dr.Name, index);
                    var child = path.FileName;
                    name = child.Name;

                    // A root key was stored trimmed, so a child of a root must look up the trimmed
                    // form as well. A deeper parent is looked up by Parent.LogicalPath, which must
                    // equal the dr.Name that parent was stored under.
                    if (path.Parent.IsVolumeRoot) {
                        // stripping "\" 
                        parent = path.Parent.VolumeRoot.LogicalPath.TrimEnd('\\');
                    } else {
                        parent = path.Parent.LogicalPath; // not stripping "\" on purpose
                    }
                    parentNo = hierarchy[parent];
                }

                // Only the keys are used; the value 0 is never read.
                names.Add(name, 0);

                // Name_PK is still unset here; it is filled in after all distinct names have been
                // numbered.
                var dir = new WelmeVio.FileCatalogue.Searchable.Dir((uint) index, name, dr.CreationTime, dr.LastModifiedTime, "") {
                    ParentNo = (uint) parentNo,
                };
                outputDirs.Add(dir);
                index += 1;
            }

            // Each distinct name gets a 1-based key in the order the trie returns its keys.
            // Dictionary.Add would throw if a key came back twice.
            var nameToKey = new Dictionary<string, int>();

            var transaction = new List<Name>();
            {
                var nameIndex = 1;
                foreach (var name in names.Keys) {
                    nameToKey.Add(name, nameIndex);
                    transaction.Add(new Name(nameIndex, name));
                    nameIndex += 1;
                }

                BulkInsertNames(dbConnection, transaction, table_DirNames);

                // Assumes outputDirs holds DirectoryCount entries in numbering order, so entry
                // index-1 is directory number index.
                for ( index = 1 ; index <= fc.DirectoryCount ; ++index ) {
                    var dir = outputDirs[index-1];
                    // Every directory name was added to the trie, so this lookup finds a key.
                    var pk = nameToKey[dir.Name];
                    dir.Name_PK = pk;
                }

                // Dirs is written after DirNames, and its indexes are created only after the bulk
                // insert.
                BulkInsertDirs(dbConnection, outputDirs);
                AddIndex(dbConnection, "Dirs", "PK");
                AddIndex(dbConnection, "Dirs", "Name_PK");
            }
        }



        /// <summary>
        /// Follows the same steps as BulkImportDirs for files, without a parent lookup. The sixth
        /// File constructor argument is fr.Index here, and BulkInsertFiles writes file.ParentNo as
        /// Dir_PK.
        /// </summary>
        public static void BulkImportFiles(System.Data.SQLite.SQLiteConnection dbConnection, WelmeVio.FileCatalogue.FileCatalogue fc) {
            var count = (int) fc.FileCount;
            var index = 1;
            var files = new List<File>(count);

            var names = new Trie<int>();

            foreach (var fr in fc.GetAllFileRecords()) {
                var name = fr.Name;
                names.Add(name, 0);

                var file = new File((uint) index, name, fr.CreationTime, fr.LastModifiedTime, (Int64)fr.FileSize, fr.Index, "");
                files.Add(file);
                index += 1;
            }

            // The names are numbered in this dictionary's enumeration order.
            var sorted = names.ToDictionary();

            var nameToKey = new Dictionary<string, int>();

            var transaction = new List<Name>();
            {
                int nameIndex = 1;
                foreach (var pair in sorted) {
                    var name = pair.Key;

                    nameToKey.Add(name, nameIndex);
                    transaction.Add(new Name(nameIndex, name));
                    nameIndex += 1;
                }
            }

            // FileNames is written before Files, whose rows refer to it through Name_PK.
            BulkInsertNames(dbConnection, transaction, table_FileNames);

            for (index = 1 ; index <= count ; ++index ) {
                var file = files[index - 1];
                var pk = nameToKey[file.Name];
                file.Name_PK = pk;
            }

            BulkInsertFiles(dbConnection, files);
            // Only Name_PK is indexed at import time; FindFiles adds Size, Modified and Created
            // indexes when a query first filters on them.
            AddIndex(dbConnection, table_Files, "Name_PK");
        }


        /// <summary>
        /// Builds a single SELECT joining Files to FileNames. The name condition comes first, then
        /// the optional size and date clauses, each starting with AND, then the LIMIT. A limit of
        /// zero or less means no limit. Values are written into the SQL text, not bound as
        /// parameters.
        /// </summary>
        public static List<File> FindFiles(System.Data.SQLite.SQLiteConnection dbConnection, SearchQuery query, int limit) {
            var foundFiles = new List<File>();
            using (var cmd = dbConnection.CreateCommand()) {
                var size_condition = "";
                switch (query.SizeOption) {
                    case SearchQuery.SizeEnum.equal:
                        size_condition = $" AND Size = {query.SizeEqual} ";
                        break;
                    case SearchQuery.SizeEnum.lessThan:
                        size_condition = $" AND Size < {query.SizeLessThan} ";
                        break;
                    case SearchQuery.SizeEnum.biggerThan:
                        size_condition = $" AND Size > {query.SizeBiggerThan} ";
                        break;
                    case SearchQuery.SizeEnum.between:
                        // SizeBiggerThan is the lower bound and SizeLessThan the upper one, and
                        // BETWEEN includes both ends. For example, 100 and 200 gives " AND Size
                        // BETWEEN 100 AND 200 ", which matches sizes of exactly 100 and 200.
                        size_condition = $" AND Size BETWEEN {query.SizeBiggerThan} AND {query.SizeLessThan} ";
                        break;
                    case SearchQuery.SizeEnum.anySize:
                        break;
                }

                if ( false == string.IsNullOrWhiteSpace(size_condition)) {
                    // The index is created the first time a query needs it, so a search can write
                    // to the database file. Later calls do nothing because of IF NOT EXISTS.
                    AddIndex(dbConnection, table_Files, "Size");
                }

                var modified_condition = ComposeDateCondition(
                    "Modified",
                    query.ModifiedOption,
                    query.ModifiedEqual,
                    query.ModifiedBefore,
                    query.ModifiedAfter);
                if (false == string.IsNullOrWhiteSpace(modified_condition)) {
                    AddIndex(dbConnection, table_Files, "Modified");
                }

                var created_condition = ComposeDateCondition(
                    "Created",
                    query.CreatedOption,
                    query.CreatedEqual,
                    query.CreatedBefore,
                    query.CreatedAfter);
                if (false == string.IsNullOrWhiteSpace(created_condition)) {
                    AddIndex(dbConnection, table_Files, "Created");
                }

                // For example, a limit of 50 gives " LIMIT 50" and a limit of 0 gives "".
                var limit_condition = limit > 0 ? $" LIMIT {limit}" : "";


                var name_condition = ComposeNameCondition(query.SearchFor);
                // With no filters and no limit, the WHERE part reduces to "1=1" followed by
                // blanks, so every file is returned.
                cmd.CommandText = $"SELECT F.PK, FN.Name, F.Created, F.Modified, F.Size, F.Dir_PK "
                                  + $" FROM {table_Files} F INNER JOIN {table_FileNames} FN ON F.Name_PK = FN.PK "
                                  + " WHERE " + name_condition
                                  + $" {size_condition} {modified_condition} {created_condition} {limit_condition}";
                var reader = cmd.ExecuteReader();

                while (reader.Read()) {
                    var dir_pk = (Int64)reader["Dir_PK"];
                    var rec = new File((uint)(Int64) reader["PK"],
                        reader["Name"].ToString(),
                        (DateTime)reader["Created"],
                        (DateTime)reader["Modified"],
                        (Int64) reader["Size"],
                        (uint)dir_pk,
                        "");
                    foundFiles.Add(rec);
                }
            }
            return foundFiles;
        }

  
        /// <summary>
        /// Works like FindFiles but on Dirs and DirNames and without a size filter. Parent_Dir_PK
        /// is read into ParentNo so that CompleteWithPath can rebuild the path.
        /// </summary>
        public static List<Dir> GetDirs(System.Data.SQLite.SQLiteConnection dbConnection, SearchQuery query, int limit) {
            var foundDirs = new List<Dir>();
            using (var cmd = dbConnection.CreateCommand()) {

                var modified_condition = ComposeDateCondition(
                    "Modified",
                    query.ModifiedOption,
                    query.ModifiedEqual,
                    query.ModifiedBefore,
                    query.ModifiedAfter);
                if (false == string.IsNullOrWhiteSpace(modified_condition)) {
                    AddIndex(dbConnection, table_Dirs, "Modified");
                }

                var created_condition = ComposeDateCondition(
                    "Created",
                    query.CreatedOption,
                    query.CreatedEqual,
                    query.CreatedBefore,
                    query.CreatedAfter);
                if (false == string.IsNullOrWhiteSpace(created_condition)) {
                    AddIndex(dbConnection, table_Dirs, "Created");
                }

                var limit_condition = limit > 0 ? $" LIMIT {limit}" : "";

                var name_condition = ComposeNameCondition(query.SearchFor);
                cmd.CommandText = $"SELECT D.PK, DN.Name, D.Created, D.Modified, D.Parent_Dir_PK "
                                  + $" FROM {table_Dirs} D INNER JOIN {table_DirNames} DN ON D.Name_PK = DN.PK "
                                  + " WHERE " + name_condition
                                  + $" {modified_condition} {created_condition} {limit_condition}";
                var reader = cmd.ExecuteReader();

                while (reader.Read()) {
                    var rec = new Dir((uint)(Int64)reader["PK"],
                        reader["Name"].ToString(),
                        (DateTime)reader["Created"],
                        (DateTime)reader["Modified"],
                        "");
                    // Root directories were stored with 0 here, which is where GetPath stops.
                    rec.ParentNo = (uint) (Int64) reader["Parent_Dir_PK"];

                    foundDirs.Add(rec);
                }
            }
            return foundDirs;
        }

        /// <summary>
        /// Sets each item's Path from its ParentNo, then adds the item to completedItems.
        /// Cancellation is checked only after the add, so the current item is always completed, and
        /// items already added stay in the list. Each item costs one query per ancestor plus one
        /// name query.
        /// </summary>
        public static void CompleteWithPath(System.Data.SQLite.SQLiteConnection dbConnection, IEnumerable<IFileSystemObject> incompleteItems, IList<IFileSystemObject> completedItems, Func<bool> pendingCancel) {
            foreach (var f in incompleteItems) {
                f.Path = GetPath(dbConnection, f.ParentNo);
                completedItems.Add(f);

                if (pendingCancel()) {
                    break;
                }
            }
        }

        #region private part - implementation
  
        /// <summary>
        /// Returns "1=1", which matches every name, for null or blank input. Otherwise * and ? become
        /// the SQL wildcards, and literal %, _ and \ are escaped. For example, "a_b*.txt" becomes
        /// "a\_b%.txt".
        /// </summary>
        private static string ComposeNameCondition(string searchFor) {
            var name_condition = "1=1";

            if (false == string.IsNullOrWhiteSpace(searchFor)) {
                // Backslashes are escaped first, so the backslashes added before % and _ are not
                // doubled again.
                var escaped = searchFor
                    .Replace("\\", "\\\\")
                    .Replace("%", "\\%")
                    .Replace("_", "\\_");
                var isWildcard =
                    searchFor.Contains('*') || searchFor.Contains('?');
                // Without * or ?, the pattern has no wildcards, and LIKE compares the whole name,
                // ignoring case for ASCII letters under SQLite's default behaviour.
                if (isWildcard)
                    escaped = escaped
                        .Replace('*', '%')
                        .Replace('?', '_');
                // Quotes are doubled last so the pattern fits inside the single-quoted SQL
                // literal; O'Brien becomes O''Brien.
                escaped = escaped.Replace("'", "''");
                name_condition = $" Name LIKE '{escaped}' ESCAPE '\\'";
            }
            return name_condition;
        }

        /// <summary>
        /// Returns "" for anyDate and for any unrecognised option. Otherwise it returns an AND
        /// clause comparing only the date part of the column with a yyyy-MM-dd string. For between,
        /// after is the lower bound and before the upper one, and both ends are included.
        /// </summary>
        private static string ComposeDateCondition(string column, SearchQuery.DateEnum option, DateTime equal, DateTime before, DateTime after) {
            var modified_condition = "";
            switch (option) {
                
                case SearchQuery.DateEnum.equal:
                    modified_condition = $" AND DATE({column}) = '{equal.ToString("yyyy-MM-dd")}' ";
                    break;
                case SearchQuery.DateEnum.before:
                    modified_condition = $" AND DATE({column}) < '{before.ToString("yyyy-MM-dd")}' ";
                    break;
                case SearchQuery.DateEnum.after:
                    modified_condition = $" AND DATE({column}) > '{after.ToString("yyyy-MM-dd")}' ";
                    break;
                case SearchQuery.DateEnum.between:
                    modified_condition = $" AND DATE({column}) BETWEEN '{after.ToString("yyyy-MM-dd")}' AND '{before.ToString("yyyy-MM-dd")}' ";
                    break;
                case SearchQuery.DateEnum.anyDate:
                    break;
                default:
                    break;
            }
            return modified_condition;
        }


        /// <summary>
        /// Creates the six tables, each with IF NOT EXISTS, then writes the version metadata. PK in
        /// Files and Dirs is an ordinary integer column, not a declared primary key, and it is
        /// indexed separately. The name tables have no column types.
        /// </summary>
        private static void CreateTables(System.Data.SQLite.SQLiteConnection dbConnection) {

            var sql = $"create table if not exists {table_MetaData} ("
                            + "Name varchar(128) NOT NULL, Value varchar(512) NOT NULL)";



            var cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
         
            cmd.ExecuteNonQuery();

            // SQLite does not enforce varchar lengths, so these sizes do not limit the stored
            // text.
            sql = $"create table if not exists {table_Backup} ("                +
                  "Computer_Name varchar(64) NOT NULL, "                         +
                  "Job_Name varchar(128) NOT NULL, "                             +
                  "Execution_Key varchar(10) NOT NULL, "                         +
                  "Started datetime NOT NULL, "                                  +
                  "Catalogue_FullPath varchar(512) NOT NULL "                    +
                  ")";
            cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
            cmd.ExecuteNonQuery();

   
            sql = $"create table if not exists {table_Files} ("  +
                  "PK INTEGER NOT NULL,"        +
                  "Name_PK integer NOT NULL, "  +
                  "Created datetime NOT NULL, " +
                  "Modified datetime NOT NULL, " +
                  "Size integer NOT NULL, "      +
                  "Dir_PK integer  NOT NULL"
                   +")";
            cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
            cmd.ExecuteNonQuery();


            // Parent_Dir_PK allows NULL, but BulkInsertDirs always writes a number, with 0 for
            // roots.
            sql = $"create table if not exists {table_Dirs} ("       +
                  "PK INTEGER NOT NULL,"        +
                  "Name_PK integer NOT NULL, "  +
                  "Created datetime NOT NULL, " +
                  "Modified datetime NOT NULL, " +
                  "Parent_Dir_PK integer NULL "     +
                   ")";
            cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
            cmd.ExecuteNonQuery();

            sql = $"create table if not exists {table_DirNames}("    +
                  "PK, Name)";
            cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
            cmd.ExecuteNonQuery();


            sql = $"create table if not exists {table_FileNames}("   +
                  "PK, Name)";
            cmd = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
            cmd.ExecuteNonQuery();

            WriteCurrentMetadata(dbConnection);
        }

        /// <summary>
        /// Writes the single row DBVersion = meta_DBVersion_currentValue, using the MetaData
        /// property names as column names.
        /// </summary>
        private static void WriteCurrentMetadata(System.Data.SQLite.SQLiteConnection dbConnection) {
            var bulk = new SQLiteBulkInsert(dbConnection, table_MetaData);
            var md = new MetaData(meta_DBVersion, meta_DBVersion_currentValue);
            bulk.AddParameter(md.GetMemberName(x => x.Name), System.Data.DbType.String);
            bulk.AddParameter(md.GetMemberName(x => x.Value), System.Data.DbType.String);
            bulk.Insert(new object[] { md.Name, md.Value });
            bulk.Flush();
        }


        /// <summary>
        /// The index is named tableName_column. IF NOT EXISTS lets the query methods call this
        /// every time without error.
        /// </summary>
        private static void AddIndex(System.Data.SQLite.SQLiteConnection dbConnection, String tableName, String column) {
            using (var cmd = dbConnection.CreateCommand()) {
                cmd.CommandText =
                    $"CREATE INDEX IF NOT EXISTS '{tableName}_{column}' ON '{tableName}' ('{column}' ASC)";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Follows Parent_Dir_PK upward, pushing each directory's Name_PK, and stops at 0. For
        /// directory 3, whose parent is 2, whose parent is root 1, the keys are pushed for 3, 2 and
        /// 1. The stack therefore enumerates them root first, which is the order ComposePath needs.
        /// </summary>
        private static String GetPath(System.Data.SQLite.SQLiteConnection dbConnection, long dir_PK) {
            var stack = new Stack<long>();

            while (dir_PK != 0) {
                long name_pk;
                dir_PK = GetParent(dbConnection, dir_PK, out name_pk);
                stack.Push(name_pk);
            }

            return ComposePath(dbConnection, stack);
        }

        /// <summary>
        /// Returns the parent number and gives the name key through name_pk. Both are 0 when dir_PK
        /// is not positive or no row has that PK.
        /// </summary>
        private static long GetParent(System.Data.SQLite.SQLiteConnection dbConnection, long dir_PK, out long name_pk) {
            var parent = (long) 0;
            name_pk = (long) 0;

            if (dir_PK > 0) {
                using (var cmd = dbConnection.CreateCommand()) {
                    cmd.CommandText = $"SELECT Name_PK, Parent_Dir_PK FROM {table_Dirs} WHERE PK = {dir_PK}";
                    var reader = cmd.ExecuteReader();

                    // Only the first row is read; the loop breaks straight after it.
                    while (reader.Read()) {
                        parent = (Int64) reader["Parent_Dir_PK"];
                        name_pk = (Int64) reader["Name_PK"];
                        break;

                    }
                }
            }

            return parent;
        }


        /// <summary>
        /// Each name is followed by a backslash, the last one included. For example, names "C:" and
        /// "Data" give "C:\Data\", and an empty stack gives "".
        /// </summary>
        private static String ComposePath(System.Data.SQLite.SQLiteConnection dbConnection, Stack<long> dirs) {
            var names = GetNames(dbConnection, table_DirNames, dirs);

            var sb = new StringBuilder();
            foreach (var dir in dirs) {
                sb.AppendFormat("{0}\\", names[dir]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fetches all the requested names with one IN query. With no keys, no query runs and the
        /// dictionary is empty.
        /// </summary>
        private static Dictionary<long, string> GetNames(System.Data.SQLite.SQLiteConnection dbConnection, string tableName, IEnumerable<long> PKs) {
            var names = new Dictionary<long, string>();

            if (PKs.Any()) {
                var comma_separated = string.Join(",", PKs);

                using (var cmd = dbConnection.CreateCommand()) {
                    cmd.CommandText = $"SELECT * FROM {table_DirNames} WHERE PK IN ({comma_separated})";
                    var reader = cmd.ExecuteReader();
                    while (reader.Read()) {
                        var pk = (Int64)reader["PK"];
                        var name = reader["Name"].ToString();
                        names.Add(pk, name);
                    }
                }
            }

            return names;
        }


        /// <summary>
        /// Writes nothing for an empty list. The same six-slot array is refilled for each row, in
        /// the same order as the AddParameter calls.
        /// </summary>
        private static void BulkInsertFiles(System.Data.SQLite.SQLiteConnection dbConnection, IList<File> data) {
            if (data.Count > 0) {
                var bulk = new SQLiteBulkInsert(dbConnection, table_Files);
                var firstItem = data[0];
                bulk.AddParameter("PK", System.Data.DbType.Int64);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Name_PK), System.Data.DbType.Int64);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Created), System.Data.DbType.DateTime);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Modified), System.Data.DbType.DateTime);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Size), System.Data.DbType.Int64);
                bulk.AddParameter("Dir_PK", System.Data.DbType.Int64);

                var row = new object[6];
                foreach (var file in data) {
                    row[0] = file.ObjectNo;
                    row[1] = file.Name_PK;
                    row[2] = file.Created;
                    row[3] = file.Modified;
                    row[4] = file.Size;
                    row[5] = file.ParentNo;
                    bulk.Insert(row);
                }
                bulk.Flush();
            }
        }

        /// <summary>
        /// A number/text pair. Its property names "PK" and "name" become the column names when it
        /// is written to the name tables.
        /// </summary>
        private class Name {
            public Name() { }

            public Name(long pk, string name) {
                PK = pk;
                this.name = name;
            }
            public long PK { get; set; }
            public String name { get; set; }
        }

        /// <summary>
        /// Writes nothing for an empty list. The same array is refilled for each row, and Flush is
        /// called once after the last Insert.
        /// </summary>
        private static void BulkInsertNames(System.Data.SQLite.SQLiteConnection dbConnection, IList<Name> data, string tableName) {
            if (data.Count > 0) {
                var bulk = new SQLiteBulkInsert(dbConnection, tableName);
                var firstItem = data[0];
                bulk.AddParameter(firstItem.GetMemberName(x => x.PK), System.Data.DbType.Int64);
                bulk.AddParameter(firstItem.GetMemberName(x => x.name), System.Data.DbType.String);

                var row = new object[2];
                foreach (var rec in data) {
                    row[0] = rec.PK;
                    row[1] = rec.name;
                    bulk.Insert(row);
                }
                bulk.Flush();
            }
        }

        /// <summary>
        /// Works like BulkInsertFiles for Dirs, writing ParentNo as Parent_Dir_PK.
        /// </summary>
        private static void BulkInsertDirs(System.Data.SQLite.SQLiteConnection dbConnection, IList<Dir> data) {
            if (data.Count > 0) {
                var bulk = new SQLiteBulkInsert(dbConnection, table_Dirs);
                var firstItem = data[0];
                bulk.AddParameter("PK", System.Data.DbType.Int64);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Name_PK), System.Data.DbType.Int64);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Created), System.Data.DbType.DateTime);
                bulk.AddParameter(firstItem.GetMemberName(x => x.Modified), System.Data.DbType.DateTime);
                bulk.AddParameter("Parent_Dir_PK", System.Data.DbType.Int64);

                var row = new object[5];
                foreach (var dir in data) {
                    row[0] = dir.ObjectNo;
                    row[1] = dir.Name_PK;
                    row[2] = dir.Created;
                    row[3] = dir.Modified;
                    row[4] = dir.ParentNo;
                    bulk.Insert(row);
                }
                bulk.Flush();
            }
        }

        /// <summary>
        /// sets a pragma on a database that was previously opened
        /// </summary>
        private static void SetPragma(System.Data.SQLite.SQLiteConnection db, string name, string value) {
            using (var cmd = db.CreateCommand()) {
                cmd.CommandText = $"PRAGMA {name}={value};";
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region private part - definitions

        /// <summary>
        /// These names appear in all the SQL built here. Renaming one affects new databases only;
        /// files created earlier keep the old table names.
        /// </summary>
        private static String table_MetaData = "MetaData";
        private static String table_Backup = "Backup";
        private static String table_Files = "Files";
        private static String table_Dirs = "Dirs";
        private static String table_FileNames = "FileNames";
        private static String table_DirNames = "DirNames";

        public static readonly String meta_DBVersion = "DBVersion";
        /// <summary>
        /// Written into every new database through WriteCurrentMetadata and can be read back with
        /// ReadMetaData.
        /// </summary>
        public static readonly String meta_DBVersion_currentValue = "1";

        /// <summary>
        /// Sets how OpenDB treats the file: OpenExisting returns null when the file is missing,
        /// CreateIfNotExist makes the file only when it is missing, and ReCreate deletes the file
        /// first.
        /// </summary>
        public enum OpenDBEnum {
            OpenExisting,
            CreateIfNotExist,
            ReCreate
        }

        #endregion
    }
}
