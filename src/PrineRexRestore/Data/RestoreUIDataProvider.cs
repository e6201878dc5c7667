using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Activities;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using PrineRexRestore.Controls;

namespace PrineRexRestore.Data
{
    /// <summary>
    /// The backups the restore console knows: a repository of the catalogues loaded (from the
    /// catalogues folder, or from a folder the user browses to) with their metadata cached, which
    /// the job list and the search read.
    /// </summary>
    public class RestoreUIDataProvider
    {
        private FileCatalogueRepository repository;
        private readonly IPasswordPrompter<CatalogueID> passwordPrompter;
        private KeyValuePair<CatalogueKey, Path> jobToSelect;

        public event EventHandler repositoryUpdated;

        public RestoreUIDataProvider(IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            this.passwordPrompter = passwordPrompter;
            NewRepository();
        }

        private void NewRepository()
        {
            repository = new FileCatalogueRepository(passwordPrompter);
            repository.SetMetadataCacheEnabled(true);
        }

        public MetadataCache Metadata
        {
            get { return repository.CatalogueMetadataCache; }
        }

        public int NumberOfCatalogs
        {
            get { return repository.GetAllCatalogueID().Count(); }
        }

        /// <summary>
        /// The first backup of the execution keys the console was started with, once loaded.
        /// </summary>
        public KeyValuePair<CatalogueKey, Path> JobToSelect_KeyValuePair
        {
            get { return jobToSelect; }
        }

        /// <summary>
        /// The catalogues loaded, newest backup first.
        /// </summary>
        public List<CatalogueID> Catalogues
        {
            get
            {
                return repository.GetAllCatalogueID().OrderByDescending(id => Metadata.GetMetadataByID(id).JobRunTime).ToList();
            }
        }

        /// <summary>
        /// Loads up to numToLoad catalogues (newest first) found in the folder, and its subfolders
        /// when asked; only those of the execution keys when some are given.
        /// </summary>
        public void LoadCatalogues(Path folder, bool searchSubdirectories, int numToLoad, ProgressState progressState, IEnumerable<string> executionKeys)
        {
            var keys = repository.LookForCatalogue(folder, searchSubdirectories, numToLoad, progressState,
                executionKeys == null ? Maybe<IEnumerable<string>>.Nothing : Maybe<IEnumerable<string>>.Just(executionKeys));
            if (executionKeys != null && keys.Count > 0)
            {
                jobToSelect = keys[0];
            }
            OnRepositoryUpdated();
        }

        public void Clear()
        {
            NewRepository();
            jobToSelect = new KeyValuePair<CatalogueKey, Path>();
            OnRepositoryUpdated();
        }

        /// <summary>
        /// Searches the catalogues from where the last search stopped, newest backup first, for
        /// files whose name matches the criteria's wildcard, until the results say to stop.
        /// </summary>
        public void PopulateSearchResults(SearchResults results)
        {
            List<CatalogueID> catalogues = Catalogues;
            SearchCriteria criteria = results.Criteria;
            results.TotalCatalogsInRepository = catalogues.Count;
            Filter filter = new FilePathFilterWildcard(criteria.WildCard);
            while (results.LastCatalogIndex < catalogues.Count && !results.StopSearch)
            {
                CatalogueID id = catalogues[results.LastCatalogIndex];
                CatalogueMetadata metadata = Metadata.GetMetadataByID(id);
                if ((criteria.AreJobCriteria && !criteria.JobNames.Contains(metadata.JobName))
                    || (criteria.AreDateCriteria && (metadata.JobRunTime < criteria.MinDate || metadata.JobRunTime > criteria.MaxDate)))
                {
                    results.IncrimentCatalogsSearched(false);
                    continue;
                }
                results.LastJobSearched = metadata.JobName;
                results.LastJobDate = metadata.JobRunTime;
                results.LastCatalogName = id.Name;
                results.LastCatalogPath = id.Directory.LogicalPath;
                using (var catalogue = new WelmeVio.FileCatalogue.FileCatalogue(id))
                {
                    catalogue.Open(passwordPrompter);
                    foreach (FileRecord record in catalogue.FilterFileRecords(filter))
                    {
                        WelmeVio.Traverser.FileInfo info = record.GetFileInfo();
                        if (criteria.AreSizeCriteria && (info.Size < (ulong)criteria.MinSize || (criteria.MaxSize > 0 && info.Size > (ulong)criteria.MaxSize)))
                            continue;
                        Path path = Path.FromString(catalogue.GetDirectoryFromFileRecord(record).Name) / new Path.Component(record.Name);
                        results.AddResult(path.LogicalPath, info);
                        if (results.FindsRemaining == 0 && !criteria.SearchEntireRepository)
                            break;
                    }
                }
                results.IncrimentCatalogsSearched(true);
            }
            results.EndOfCatalogReached = true;
            results.EndOfCatalogRepositoryReached = results.LastCatalogIndex >= catalogues.Count;
        }

        /// <summary>
        /// Gives each result found without file details the details its catalogue holds.
        /// </summary>
        public void PopulateSearchResultsListWithFileInfo(SearchResults results)
        {
            foreach (var group in results.ResultList.Where(r => r.FileInformation == null).GroupBy(r => new CatalogueID(r.FileCatalogName, Path.FromString(r.FileCatalogPath))))
            {
                var traverser = new FileCatalogueTraverser(group.Key.Name, group.Key.Directory, passwordPrompter);
                foreach (SearchResult result in group)
                {
                    foreach (WelmeVio.Traverser.FileInfo info in traverser.LookupFile(Path.FromString(result.FilePath)))
                    {
                        result.FileInformation = info;
                    }
                }
            }
        }

        private void OnRepositoryUpdated()
        {
            if (repositoryUpdated != null)
            {
                repositoryUpdated(this, EventArgs.Empty);
            }
        }
    }
}
