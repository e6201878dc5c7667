/*
 * Cancellable search over backups: Run starts it and Cancel requests a stop. Flags, step counts
 * and StatusText report its state, Exception exposes an error, and Results holds the per-backup
 * results.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue.Searchable;

namespace WelmeVio.Restore.Search
{
    public interface ISearchInBackups
    {
        void Run();
        void Cancel();

        bool Completed { get; }
        bool PendingCancel { get; }
        bool Canceled { get; }
        int MaxSteps { get; }
        int CurrentStep { get; }
        string StatusText { get; }
        Exception Exception { get; }

        IList<IBackupSearchResults> Results { get; }
    }
}
