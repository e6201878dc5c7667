/*
 * Exposes the currently selected backups as a list of BackupSummary entries.
 */
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue.Searchable;
using WelmeVio.FileCatalogue.BackupManagement;

namespace WelmeVio.Restore.Search
{
    public interface ISelectBackups
    {
        IList<BackupSummary> SelectedBackups { get; }
    }
}
