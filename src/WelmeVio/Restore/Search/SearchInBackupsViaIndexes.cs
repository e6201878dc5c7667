/*
 * Searches each backup through a ComputerCatalogue index opened for the catalogue file.
 * ProcessTheBackup checks that the catalogue exists, opens the ComputerCatalogue and calls
 * IndexBackup, which builds the index from the extracted catalogue unless IsMatchingBackup already
 * holds. The search runs only when indexing succeeded. Each backup counts four progress steps: two
 * for extraction and indexing, and two left to the search, which DoSearch fills in at the end.
 */
using System;
using System.IO;

using WelmeVio.Zip;
using WelmeVio.Traverser;
using WelmeVio.Globalization;
using WelmeVio.Restore.Passwords;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.Searchable;

namespace WelmeVio.Restore.Search
{
    public class SearchInBackupsViaIndexes : BaseBackupSearcher
    {		
        #region Steps

        /// <summary>
        /// IndexBackup adds these to the counter, one after extraction and one after building.
        /// </summary>
        const int steps_Indexing = 2;//(un)zipping + indexing

        #endregion


        public SearchInBackupsViaIndexes(SearchQuery query)
            : base(query)
        {
        }
        


        public override int MaxSteps
        {
            get
            {
                // For example, 3 backups give 3 × 4 = 12 steps.
                return Query.Backups.Count * MaxStepsPerBackup;
            }
        }

        protected override int MaxStepsPerBackup
        {
            get
            {
                return 
                    steps_Indexing + 
                    2;
            }
        }

        protected override void ProcessTheBackup(BackupSearchResults resultComposer, int currentBackupNo, int totalBackups)
        {
            StatusText = string.Format(lsIndexing, currentBackupNo, totalBackups);
            string catFullPath = resultComposer.CurrentBackup.Catalogue_FullPath;
            // A missing catalogue is recorded on this backup's results instead of being thrown, so
            // the other backups still run, and DoSearch then marks this backup's steps complete.
            if (!System.IO.File.Exists(catFullPath))
            {
                resultComposer.Exception = new FileNotFoundException(lsCatalogueNotFound, catFullPath);
                return;
            }
            // The using block disposes the index on every path, including cancellation.
            using (ComputerCatalogue ccat = new ComputerCatalogue(catFullPath, resultComposer.CurrentBackup.Started, "", "Host"))
            {
                //index db:
                //	extract
                //	create index
                //	search index
                if (IndexBackup(resultComposer, ccat))
                {
                    StatusText = string.Format(lsSearching, currentBackupNo, totalBackups);
                    ccat.SearchBackup(resultComposer, Query, () => PendingCancel);
                }
            }
        }

        /// <summary>
        /// Returns true when the index can be searched. Every path except cancellation adds exactly
        /// steps_Indexing to CurrentStep: both at once when the index already matches, otherwise
        /// one per stage, with unaccountedSteps topping up what a failure skipped. For example, a
        /// build failure after a successful extraction adds 1 + 1.
        /// </summary>
        private bool IndexBackup(BackupSearchResults resultComposer, ComputerCatalogue ccat)
        {
            int unaccountedSteps = steps_Indexing;
            if (ccat.IsMatchingBackup())
            {
                resultComposer.CurrentStep += unaccountedSteps;
                return true;
            }
            if (PendingCancel)
                throw new OperationCanceledException();
            string catFullPath = resultComposer.CurrentBackup.Catalogue_FullPath;
            try
            {
                using (var cat = ExtractCatalogue(catFullPath))
                {
                    resultComposer.CurrentStep++;
                    unaccountedSteps--;

                    // Checked again after extraction, and the builder runs only if the index still
                    // does not match.
                    if (!ccat.IsMatchingBackup())
                    {
                        using (var builder = new ComputerCatalogueBuilder(catFullPath, resultComposer.CurrentBackup.Started, cat.ComputerName, "Host"))
                        {
                            builder.Build(cat);
                        }
                    }

                    if (PendingCancel)
                        throw new OperationCanceledException();

                    resultComposer.CurrentStep++;
                    unaccountedSteps--;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through so DoSearch stops the whole search. Without this
                // clause the general handler below would record it as an ordinary indexing
                // failure.
                throw;
            }
            catch (Exception e)
            {
                resultComposer.Exception = e;
                resultComposer.CurrentStep += unaccountedSteps;
                return false;
            }
            return true;
        }
    }

}
