/*
 * Pairs one backup's search results with a settable OrderNumber.
 */
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue.Searchable;

namespace WelmeVio.Restore.Search
{
    public interface IHaveBackupSearchResults
    {
        int OrderNumber { get; set; }
        IBackupSearchResults SearchResults { get; set; }
    }
}
