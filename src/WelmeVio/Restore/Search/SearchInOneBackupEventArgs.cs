/*
 * Event data for SearchInOneBackupCompleted holding one finished backup's or guest's results, set
 * only by the constructor.
 */
using System;

using WelmeVio.FileCatalogue.Searchable;

namespace WelmeVio.Restore.Search
{
    public class SearchInOneBackupEventArgs : EventArgs
    {
        public SearchInOneBackupEventArgs(IBackupSearchResults results)
        {
            Results = results;
        }

        public IBackupSearchResults Results
        {
            get;
            private set;
        }
    }
}
