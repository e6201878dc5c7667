/*
 * Runs a search across the backups listed in a SearchQuery on a BackgroundWorker thread, and
 * leaves the per-backup work and step counts to subclasses through ProcessTheBackup, MaxSteps and
 * MaxStepsPerBackup. Run creates the worker once. DoSearch then walks Query.Backups in order: it
 * registers a BackupSearchResults for each backup before processing it and reports it through
 * ReportProgress, which raises SearchInOneBackupCompleted. When the worker finishes, an error not
 * already stored goes into Exception and SearchCompleted fires. Progress is the sum of CurrentStep
 * over the stored results, and a cancelled search ends with an OperationCanceledException in
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using WelmeVio.Traverser;
using WelmeVio.Restore.Passwords;
using WelmeVio.Globalization;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.Searchable;


namespace WelmeVio.Restore.Search
{
    public abstract class BaseBackupSearcher : ISearchInBackups, INotifyAboutSearchInBackups
    {
        #region LocalizedSettings

        [LocalizedSetting()]
        protected static string lsStarting = "Starting search...";

        /// <summary>
        /// Formatted with the one-based number of the backup being processed and the total, e.g.
        /// backup 2 of 5.
        /// </summary>
        [LocalizedSetting()]
        [LocalizedSettingVerification(2)]
        protected static string lsIndexing = "Indexing backup {0} of {1}...";

        [LocalizedSetting()]
        [LocalizedSettingVerification(2)]
        protected static string lsSearching = "Searching in backup {0} of {1}...";

        [LocalizedSetting()]
        protected static string lsCatalogueNotFound = "Backup catalogue file is not found.";

        static BaseBackupSearcher()
        {
            // The static constructor runs before any instance is built, so whatever Load assigns
            // is in place before the statusText initializer reads lsStarting.
            LocalizedSettings.Load(typeof(BaseBackupSearcher));
        }
        #endregion

        /// <summary>
        /// Guards adds to _results and writes to statusText; CurrentStep also holds it while
        /// summing.
        /// </summary>
        object locker = new object();
        protected BackgroundWorker worker;
        List<IBackupSearchResults> _results = new List<IBackupSearchResults>();
        bool _completed = false;
        /// <summary>
        /// Created on the first read of Results. AsReadOnly wraps _results rather than copying it,
        /// so results added later still show through the cached wrapper.
        /// </summary>
        IList<IBackupSearchResults> _resultsReadOnly = null;
        /// <summary>
        /// Shows the starting text until ProcessTheBackup switches it to the indexing or searching
        /// text.
        /// </summary>
        string statusText = lsStarting;

        public BaseBackupSearcher(SearchQuery query)
        {
            Query = query;
        }

        protected void AddResult(BackupSearchResults result)
        {
            lock (locker)
            {
                _results.Add(result);
            }
        }


        #region ISearchInBackups Members

        public SearchQuery Query
        {
            get;
            protected set;
        }

        /// <summary>
        /// Only the first call starts work: later calls return because worker is already set, so a
        /// searcher cannot be rerun. All handlers are attached before RunWorkerAsync, so no event
        /// is missed. ReportProgress and CancelAsync need the two flags set here and throw
        /// InvalidOperationException without them.
        /// </summary>
        public void Run()
        {
            if (worker != null)
                return;
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only requests cancellation. The search stops at its next PendingCancel check, which the
        /// worker thread polls between steps.
        /// </summary>
        public void Cancel()
        {
            if (null != worker)
            {
                worker.CancelAsync();
                System.Threading.Thread.Sleep(0);
            }
        }

        public bool Completed
        {
            get
            {
                return _completed;
            }
            protected set
            {
                _completed = value;
            }
        }

        /// <summary>
        /// True only when DoSearch or the completion handler stored an OperationCanceledException.
        /// A normal finish leaves Exception null.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return Exception is OperationCanceledException;
            }
        }

        public bool PendingCancel
        {
            get
            {
                return worker.CancellationPending;
            }
        }

        /// <summary>
        /// Results not yet added count as zero. For example, with 3 backups of 4 steps each, one
        /// finished and one halfway, this gives 6 out of a MaxSteps of 12.
        /// </summary>
        public int CurrentStep
        {
            get
            {
                int currentStep = 0;
                lock (locker)
                {
                    var results = this.Results;
                    if (results != null)
                        foreach (var r in results)
                            currentStep += r.CurrentStep;
                }
                return currentStep;
            }
        }

        public abstract int MaxSteps
        {
            get;
        }

        /// <summary>
        /// DoSearch sets every result's CurrentStep to this value once that backup is done,
        /// whatever happened in it.
        /// </summary>
        protected abstract int MaxStepsPerBackup
        {
            get;
        }

        public string StatusText
        {
            get
            {
                return statusText;
            }
            protected set
            {
                lock (locker)
                {
                    statusText = value;
                }
            }
        }

        public Exception Exception
        {
            get;
            protected set;
        }

        public IList<IBackupSearchResults> Results
        {
            get
            {
                if (_resultsReadOnly == null)
                {
                    _resultsReadOnly = _results.AsReadOnly();
                }
                return _resultsReadOnly;
            }
        }

        public event EventHandler<SearchInOneBackupEventArgs> SearchInOneBackupCompleted;
        public event EventHandler<SearchInBackupsEventArgs> SearchCompleted;


        void backgroundWorker_DoWork(object sender, DoWorkEventArgs args)
        {
            DoSearch(args);
        }

        /// <summary>
        /// UserState is the BackupSearchResults passed to ReportProgress in DoSearch.
        /// BackgroundWorker raises this on the synchronization context that was current when Run
        /// was called.
        /// </summary>
        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            FireSearchInOneBackupCompleted(args.UserState as BackupSearchResults);
        }

        /// <summary>
        /// DoSearch catches its own exceptions, so args.Error only holds something that escaped it,
        /// and an exception already stored is kept.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Error != null && Exception == null)
                Exception = args.Error;
            FireSearchCompleted();
        }

        protected void FireSearchInOneBackupCompleted(IBackupSearchResults results)
        {
            if (SearchInOneBackupCompleted != null)
            {
                SearchInOneBackupCompleted.Invoke(this, new SearchInOneBackupEventArgs(results));
            }
        }

        protected void FireSearchCompleted()
        {
            // Completed is set before the handlers run, so they see the search as finished.
            _completed = true;
            if (SearchCompleted != null)
            {
                SearchCompleted.Invoke(this, new SearchInBackupsEventArgs(this));
            }
        }

        #endregion

        /// <summary>
        /// Runs on the worker thread. A failure in one backup is stored on that backup's results
        /// and the loop goes on. Only cancellation leaves the loop; it is then stored in Exception
        /// and args.Cancel is set.
        /// </summary>
        protected virtual void DoSearch(DoWorkEventArgs args)
        {
            try
            {
                int totalBackups = Query.Backups.Count;

                for (int backupIndex = 0; backupIndex < totalBackups; backupIndex++)
                {
                    if (this.PendingCancel)
                        throw new OperationCanceledException();

                    var catalogueSummary = Query.Backups[backupIndex];
                    var backup = new Backup("", catalogueSummary);
                    var backupSearchResults = new BackupSearchResults(backup, MaxStepsPerBackup);
                    // Registered before processing, so CurrentStep includes this backup's progress
                    // while it runs.
                    AddResult(backupSearchResults);
                    int currentBackupNo = backupIndex + 1;

                    try
                    {
                        ProcessTheBackup(backupSearchResults, currentBackupNo, totalBackups);
                    }
                    catch (Exception e)
                    {
                        backupSearchResults.Exception = e;
                        if (e is OperationCanceledException)
                            throw;
                    }
                    finally
                    {
                        // The counter is set to full even for a failed, skipped or cancelled
                        // backup, so overall progress advances by exactly MaxStepsPerBackup per
                        // backup reached.
                        backupSearchResults.CurrentStep = MaxStepsPerBackup;
                        // The one-based backup number goes in the percentage slot. This also runs
                        // on the cancel path, before the exception is rethrown.
                        worker.ReportProgress(currentBackupNo, backupSearchResults);
                    }
                }
            }
            catch (Exception e)
            {
                Exception = e;
                // Setting args.Cancel makes the Cancelled flag true in the completion event
                // arguments.
                if (e is OperationCanceledException)
                    args.Cancel = true;
            }
        }

        protected abstract void ProcessTheBackup(BackupSearchResults resultComposer, int currentBackupNo, int totalBackups);

        /// <summary>
        /// Splits the catalogue path. The file name without extension is passed as the user name
        /// and the folder as the root, e.g. "C:\Data\job1.cat" gives "job1" and "C:\Data". The
        /// traverser's FileCatalogue is returned, and callers dispose it.
        /// </summary>
        protected WelmeVio.FileCatalogue.FileCatalogue ExtractCatalogue(string catalogueLocation)
        {
            string username = System.IO.Path.GetFileNameWithoutExtension(catalogueLocation);
            string directory = System.IO.Path.GetDirectoryName(catalogueLocation);
            var pwPrompter = new WelmeVio.FileCatalogue.CachingPasswordPrompter<CatalogueID>(new CataloguePasswordPrompter());
            var traverser = new WelmeVio.FileCatalogue.FileCatalogueTraverser(username, Path.FromString(directory), pwPrompter);
            return traverser.FileCatalogue;
        }
    }
}
