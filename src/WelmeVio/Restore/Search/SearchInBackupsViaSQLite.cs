/*
 * Searches each backup through a SQLite database opened for the catalogue path, importing the
 * catalogue into it when needed. ProcessTheBackup reuses an existing database only when its
 * version metadata matches the current value and it already holds this backup; otherwise the
 * database is recreated and ImportCatalogue fills it. SearchBackup then fetches directories and
 * files up to the query's limit and completes their paths into the results. Each backup counts six
 * steps, three for import and three for search, and both helpers add any steps they skipped when
 * they fail.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using System.Collections.Generic;

using WelmeVio.Traverser;
using WelmeVio.Globalization;
using WelmeVio.Restore.Search.SQLite;
using WelmeVio.Restore.Passwords;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.Searchable;

namespace WelmeVio.Restore.Search
{
    public class SearchInBackupsViaSQLite : BaseBackupSearcher
    {
        #region Steps

        /// <summary>
        /// ImportCatalogue adds one step after each of extraction, directory import and file
        /// import.
        /// </summary>
        readonly int maxSteps_Importing = 3;//(un)zipping + import
        /// <summary>
        /// SearchBackup adds one step after each of the directory query, the file query and path
        /// completion.
        /// </summary>
        readonly int maxSteps_Searching = 3;//query files+directories

        #endregion


        public SearchInBackupsViaSQLite(SearchQuery query)
            : base(query)
        {
        }


        #region BaseBackupSearcher Members

        public override int MaxSteps
        {
            get
            {
                return Query.Backups.Count * MaxStepsPerBackup;
            }
        }



        protected override int MaxStepsPerBackup
        {
            get
            {
                return 
                    maxSteps_Importing + 
                    maxSteps_Searching;
            }
        }

        protected override void ProcessTheBackup(BackupSearchResults resultComposer, int currentBackupNo, int totalBackups)
        {
            StatusText = string.Format(lsIndexing, currentBackupNo, totalBackups);
            string catFullPath = resultComposer.CurrentBackup.Catalogue_FullPath;
            if (!System.IO.File.Exists(catFullPath))
            {
                resultComposer.Exception = new FileNotFoundException(lsCatalogueNotFound, catFullPath);
                return;
            }
            SQLiteConnection dbConnection = null;
            try
            {
                // A null connection is taken to mean there is no database yet, so one is created
                // and must then be imported.
                dbConnection = SQLiteBackupDB.OpenDB(catFullPath, SQLiteBackupDB.OpenDBEnum.OpenExisting);
                bool imported = false;
                if (dbConnection == null)
                {
                    dbConnection = SQLiteBackupDB.OpenDB(catFullPath, SQLiteBackupDB.OpenDBEnum.CreateIfNotExist);
                }
                else
                {
                    var meta = SQLiteBackupDB.ReadMetaData(dbConnection);
                    bool isDbVersionCurrent = false; string dbVerison = "";
                    // A missing version key leaves isDbVersionCurrent false, which forces a
                    // rebuild.
                    if (meta.TryGetValue(SQLiteBackupDB.meta_DBVersion, out dbVerison))
                        isDbVersionCurrent = (dbVerison == SQLiteBackupDB.meta_DBVersion_currentValue);

                    Backup catalogueBk = resultComposer.CurrentBackup;
                    // Looked up by job name, execution key and start time. A null result means
                    // this backup is not in the database.
                    Backup dbBk = SQLiteBackupDB.FindBackup(dbConnection, catalogueBk.Job_Name, catalogueBk.Execution_Key, catalogueBk.Started);

                    if (!isDbVersionCurrent || dbBk == null)
                    {//re-create the database
                        // The old connection is closed before reopening with ReCreate, so the
                        // finally block only has to close the new one.
                        dbConnection.Close();//close it
                        dbConnection = SQLiteBackupDB.OpenDB(catFullPath, SQLiteBackupDB.OpenDBEnum.ReCreate);
                    }
                    else
                    {//no need to import: dbBk is already in the Db!
                        imported = true;
                        
                        //ensure we still have the Computer Name
                        resultComposer.CurrentBackup.Computer_Name = dbBk.Computer_Name;
                        
                        // The import steps are credited at once because no import runs.
                        resultComposer.CurrentStep += maxSteps_Importing;
                    }
                }


                // Here imported is false only for a newly created or recreated database. A failed
                // import returns false, so the search is skipped.
                if (!imported)
                    imported = ImportCatalogue(dbConnection, resultComposer);

                if (imported)
                {
                    StatusText = string.Format(lsSearching, currentBackupNo, totalBackups);
                    SearchBackup(dbConnection, resultComposer, Query);
                }
            }
            finally
            {
                // Closes whichever connection is current, including one reopened by ReCreate, also
                // when an exception leaves the method.
                if (dbConnection != null)
                    dbConnection.Close();
            }
        }

        #endregion


        #region helpers

        /// <summary>
        /// Cancellation is checked between stages. On any error the remaining import steps are
        /// added and the error is stored. Cancellation is then rethrown, while other errors return
        /// false, which skips the search for this backup.
        /// </summary>
        private bool ImportCatalogue(SQLiteConnection dbConnection, BackupSearchResults resultComposer)
        {
            int unaccountedSteps = maxSteps_Importing;
            if (PendingCancel)
                throw new OperationCanceledException();
            string catFullPath = resultComposer.CurrentBackup.Catalogue_FullPath;
            try
            {
                using (var cat = ExtractCatalogue(catFullPath))
                {
                    resultComposer.CurrentStep++;
                    unaccountedSteps--;
                    // Copies the computer name from the catalogue onto the backup, as the reuse
                    // path in ProcessTheBackup does from the database.
                    resultComposer.CurrentBackup.Computer_Name = cat.ComputerName;
                    
                    if (PendingCancel)
                        throw new OperationCanceledException();

                    SQLiteBackupDB.BulkImportDirs(dbConnection, cat);
                    resultComposer.CurrentStep++;
                    unaccountedSteps--;

                    if (PendingCancel)
                        throw new OperationCanceledException();

                    SQLiteBackupDB.BulkImportFiles(dbConnection, cat);
                    resultComposer.CurrentStep++;
                    unaccountedSteps--;

                    if (PendingCancel)
                        throw new OperationCanceledException();

                    SQLiteBackupDB.InsertBackup(dbConnection, cat);
                }
            }
            catch (Exception e)
            {
                resultComposer.Exception = e;
                resultComposer.CurrentStep += unaccountedSteps;
                if (e is OperationCanceledException)
                    throw;
                return false;
            }
            return true;
        }

        private void SearchBackup(SQLiteConnection dbConnection, BackupSearchResults resultComposer, SearchQuery query)
        {
            // Every exit adds exactly maxSteps_Searching in total: one per finished stage, plus
            // whatever is left when an error is caught.
            int unaccountedSteps = maxSteps_Searching;

            int totalCount = query.LimitResults;
            try
            {
                if (PendingCancel)
                    throw new OperationCanceledException();

                bool searchSizeEmpty = (query.SizeOption == SearchQuery.SizeEnum.anySize);

                #region getting list of dirs

                var files = new List<WelmeVio.FileCatalogue.Searchable.File>();
                var dirs = new List<Dir>();
                // Directories are fetched only when the query has no size condition; otherwise
                // dirs stays empty and only files can match.
                if (searchSizeEmpty)
                    dirs = SQLiteBackupDB.GetDirs(dbConnection, query, totalCount + 1); //+1 to see if there is more...

                resultComposer.CurrentStep++;
                unaccountedSteps--;

                if (PendingCancel)
                    throw new OperationCanceledException();

                // Asking for LimitResults + 1 rows shows whether more matches exist than the limit
                // allows.
                files = SQLiteBackupDB.FindFiles(dbConnection, query, totalCount + 1); //+1 to see if there is more...
                
                resultComposer.CurrentStep++;
                unaccountedSteps--;

                #endregion

                #region proportional Firts-to-Dirst presentation

                int dirsCount = dirs.Count();
                int filesCount = files.Count();
                // The split keeps the ratio of files to directories. For example, with a limit of
                // 10, 8 files and 4 dirs give 8 × 10 / 12 = 6.67, rounded to 7 files and 3.33
                // rounded to 3 dirs. Math.Round rounds halves to even.
                if (dirsCount + filesCount > totalCount)
                {
                    //devide results so that they are correctly proportioned
                    double filesCount_double = filesCount;
                    filesCount_double = filesCount_double * totalCount / (filesCount + dirsCount);
                    double dirsCount_double = totalCount - filesCount_double;

                    filesCount = (int)Math.Round(filesCount_double);
                    dirsCount = (int)Math.Round(dirsCount_double);

                    // Because one extra row was fetched, a combined count above the limit means
                    // matches were cut off. Exactly 10 fetched with a limit of 10 are not flagged.
                    resultComposer.MoreResultsBeyoundSetLimit = true;
                }
                #endregion


                #region prepare the result
                resultComposer.FoundObjects = new List<IFileSystemObject>(filesCount + dirsCount);

                if (PendingCancel)
                    throw new OperationCanceledException();

                // Files are passed before directories, and FilesCount stores how many files were
                // taken. The cancel callback lets path completion check PendingCancel while it
                // runs.
                SQLiteBackupDB.CompleteWithPath(dbConnection, files.Take(filesCount), resultComposer.FoundObjects, () => PendingCancel);
                
                if (PendingCancel)
                    throw new OperationCanceledException();

                SQLiteBackupDB.CompleteWithPath(dbConnection, dirs.Take(dirsCount), resultComposer.FoundObjects, () => PendingCancel);
                resultComposer.FilesCount = filesCount;

                #endregion

                resultComposer.CurrentStep++;
                unaccountedSteps--;
            }
            catch (Exception e)
            {
                // Other errors stay on this backup's results, and the method returns normally.
                resultComposer.Exception = e;
                resultComposer.CurrentStep += unaccountedSteps;
                if (e is OperationCanceledException)
                    throw;
            }
        }

        #endregion
    }

}
