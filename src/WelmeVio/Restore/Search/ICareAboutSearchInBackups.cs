/*
 * Exposes SearchStarted, raised with SearchInBackupsEventArgs for a search in backups.
 */
using System;

namespace WelmeVio.Restore.Search
{
    public interface ICareAboutSearchInBackups
    {
        event EventHandler<SearchInBackupsEventArgs> SearchStarted;
    }
}
