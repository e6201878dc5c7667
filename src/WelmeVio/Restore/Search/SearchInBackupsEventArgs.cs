/*
 * Event data for SearchCompleted that carries the finished searcher, from which handlers read
 * Results, Exception and Canceled.
 */
using System;

namespace WelmeVio.Restore.Search
{
    public class SearchInBackupsEventArgs : EventArgs
    {
        public SearchInBackupsEventArgs(ISearchInBackups searcher)
        {
            Searcher = searcher;
        }

        public ISearchInBackups Searcher
        {
            get;
            protected set;
        }
    }
}
