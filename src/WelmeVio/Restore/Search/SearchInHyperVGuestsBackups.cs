/*
 * Searches the catalogues of HyperV guest computers inside repository backups. DoSearch replaces
 * the base loop. It first expands Query.Backups into BackupSearchResults: when the query is
 * limited to HyperV guests, it makes one per guest of each backup if no guest is selected,
 * otherwise one per selected guest; in all other cases it makes one per backup. It then processes
 * that list in order with the same cancellation, error and progress handling as the base class.
 * ProcessTheBackup pulls each guest's sub-catalogue out of the backup's catalogue and searches it.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using WelmeVio.Zip;
using WelmeVio.Traverser;
using WelmeVio.Globalization;
using WelmeVio.Restore.Passwords;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.FileCatalogue.Searchable;
using WelmeVio.Functional;
using WelmeVio.HyperV;

namespace WelmeVio.Restore.Search
{
    /// <summary>
    /// Searches all HyperV Guest Computers (OS) catalogues in all repository backups that are loaded
    /// </summary>
    public class SearchInHyperVGuestsBackups : BaseBackupSearcher
    {
        #region Steps

        const int steps_Extraction = 1;

        #endregion

        public SearchInHyperVGuestsBackups(SearchQuery query)
            : base(query)
        {
        }


        /// <summary>
        /// Guests are counted only when every guest of every backup is searched. For example, two
        /// backups with 3 and 1 guests give 4 × 3 = 12. In all other cases the total is backups
        /// times MaxStepsPerBackup.
        /// </summary>
        public override int MaxSteps
        {
            get
            {
                var sum = 0;
                if (Query.OnlyHyperVGuests)
                {
                    if (Query.Guest.IsEmpty)
                    {
                        foreach (BackupSummary bk in Query.Backups)
                            sum += bk.HyperVGuest.Count();
                        return sum * MaxStepsPerBackup;
                    }
                }
                return Query.Backups.Count * MaxStepsPerBackup;
            }
        }

        protected override int MaxStepsPerBackup
        {
            get
            {
                // Only the extraction step is added in ProcessTheBackup, and DoSearch fills in the
                // rest when each result finishes.
                int hyperVSteps = 1; //Bundle catalogues
        
                return 
                    hyperVSteps +
                    steps_Extraction +
                    1;
            }
        }

        protected override void ProcessTheBackup(BackupSearchResults resultComposer, int currentBackupNo, int totalBackups)
        {

            // Each guest in resultComposer.Guest is searched in turn, and all of them feed the
            // same result.
            foreach (var guestBackup in resultComposer.Guest)
            {
                Backup backup = resultComposer.CurrentBackup;

                Maybe<ComputerCatalogue> computerCatalogueMaybe = Maybe<ComputerCatalogue>.Nothing;
                StatusText = string.Format(lsIndexing, currentBackupNo, totalBackups);
                string catFullPath = resultComposer.CurrentBackup.Catalogue_FullPath;
                // A missing catalogue ends processing of the whole result, not just this guest.
                if (!System.IO.File.Exists(catFullPath))
                {
                    resultComposer.Exception = new FileNotFoundException(lsCatalogueNotFound, catFullPath);
                    return;
                }

                // The extraction step is counted whether or not a sub-catalogue comes back. The
                // loop below searches whatever the Maybe yields and disposes each catalogue after
                // its search.
                computerCatalogueMaybe = FileCatalogue.FileCatalogue.GetSubcatalogue(catFullPath, backup.Started, guestBackup.GuestId);
                resultComposer.CurrentStep += steps_Extraction;

                foreach (ComputerCatalogue ccat in computerCatalogueMaybe)
                {
                    using (ccat)
                    {
                        StatusText = string.Format(lsSearching, currentBackupNo, totalBackups);
                        ccat.SearchBackup(resultComposer, Query, () => PendingCancel);
                    }
                }

            }
        }

        protected override void DoSearch(DoWorkEventArgs args)
        {
            try
            {
                var backupSearchResults = new List<BackupSearchResults>();
                foreach (var catalogueSummary in Query.Backups)
                {
                    if (this.PendingCancel)
                        throw new OperationCanceledException();

                    var backup = new Backup("", catalogueSummary);
                    if (Query.OnlyHyperVGuests)
                    {
                        if (Query.Guest.IsEmpty)
                        {//query all guests
                            foreach (IKnowHyperVGuest theGuest in backup.HyperVGuests)
                            {
                                // Each guest gets its own Backup built from the same summary. This
                                // differs from the selected-guest branch below, where all results
                                // of one summary share a single Backup.
                                var newBackup = new Backup("", catalogueSummary);
                                var backupSearchResult = new BackupSearchResults(newBackup, MaxStepsPerBackup, theGuest);
                                backupSearchResults.Add(backupSearchResult);
                            }
                        }
                        else
                        {//query selected guests
                            foreach (IKnowHyperVGuest theGuest in Query.Guest)
                            {
                                var backupSearchResult = new BackupSearchResults(backup, MaxStepsPerBackup, theGuest);
                                backupSearchResults.Add(backupSearchResult);
                            }
                        }
                    }
                    else
                    {//no hyper-V result
                        var backupSearchResult = new BackupSearchResults(backup, MaxStepsPerBackup);
                        backupSearchResults.Add(backupSearchResult);
                    }
                }
                
                //then do search:

                int totalBackups = backupSearchResults.Count;

                for (int backupIndex = 0; backupIndex < totalBackups; backupIndex++)
                {
                    if (this.PendingCancel)
                        throw new OperationCanceledException();

                    var backupSearchResult = backupSearchResults[backupIndex];
                    
                    int currentBackupNo = backupIndex + 1;

                    try
                    {
                        // Registered just before processing, so Results and CurrentStep only
                        // include results that have started.
                        AddResult(backupSearchResult);
                        ProcessTheBackup(backupSearchResult, currentBackupNo, totalBackups);
                    }
                    catch (Exception e)
                    {
                        backupSearchResult.Exception = e;
                        if (e is OperationCanceledException)
                            throw;
                    }
                    finally
                    {
                        // As in the base loop, the result is marked fully stepped and reported
                        // even when it failed or was cancelled.
                        backupSearchResult.CurrentStep = MaxStepsPerBackup;
                        worker.ReportProgress(currentBackupNo, backupSearchResult);
                    }
                }
            }
            catch (Exception e)
            {
                Exception = e;
                // Setting args.Cancel makes the completion event report the run as cancelled.
                if (e is OperationCanceledException)
                    args.Cancel = true;
            }
        }
    }

}
