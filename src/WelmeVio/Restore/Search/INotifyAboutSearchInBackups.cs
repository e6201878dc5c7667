/*
 * Events for one backup's search finishing and for the whole search finishing.
 */
using System;

namespace WelmeVio.Restore.Search
{
    public interface INotifyAboutSearchInBackups
    {
        event EventHandler<SearchInOneBackupEventArgs> SearchInOneBackupCompleted;

        event EventHandler<SearchInBackupsEventArgs> SearchCompleted;
    }
}
