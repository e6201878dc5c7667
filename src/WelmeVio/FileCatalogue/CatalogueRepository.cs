/*
 * Keeps a list of catalogue IDs found on disk and runs searches across them. LookForCatalogue
 * scans a directory tree for .bac files, newest first. A file that passes CheckCatalogueFiles goes
 * into the repository, optionally with its metadata cached and its key returned. Any other file
 * goes into the incomplete list, and the cataloguesAdded event fires at the end of a full scan.
 * SearchFiles and SearchDirectories open each catalogue in turn and merge matching records,
 * dropping entries that match one already kept. Sorting by job date needs PreSortProcessing first,
 * which copies run times from the metadata cache into the IDs; that step fails unless the cache
 * holds one entry per repository ID.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.Activities;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using Filter = WelmeVio.Traverser.Filter;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// a container that hold a succession of catalogues
    /// </summary>
    public abstract class CatalogueRepository
    {
        #region Constructor

        /// <summary>
        /// The prompter is stored and passed to every FileCatalogue.Open call, so catalogues that
        /// need a password can ask for it. The cache gets a reference back to this repository.
        /// </summary>
        protected CatalogueRepository(IPasswordPrompter<CatalogueID> passwordPrompter)
        {
            this.passwordPrompter = passwordPrompter;
            this.repository = new List<CatalogueID>();
            this.incompleteCatalogue = new List<CatalogueID>();
            this.metadataCache = new MetadataCache(this);
        }
        #endregion

        #region Public Properties

        public bool MetadataCacheEnabled { get { return this.metadataCacheEnabled; } } 

        public MetadataCache CatalogueMetadataCache { get { return this.metadataCache; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// The metadata is cached only on a change from disabled to enabled. Enabling twice does
        /// not rebuild the cache, and disabling keeps the cached data.
        /// </summary>
        public void SetMetadataCacheEnabled(bool enabled)
        {
            // Prior to setting to true, cached the metadata if it previously was false
            if (!this.metadataCacheEnabled & enabled)
            {
                this.metadataCache.CacheCatalogueMetadata(this);
            }            
            this.metadataCacheEnabled = enabled;
        }
 
        /// <summary>
        /// Copies each catalogue's JobRunTime from the cached metadata into its ID so the IDs carry
        /// run times before sorting.
        /// </summary>
        public void PreSortProcessing()
        {
            // If any ID has no cached metadata, the counts differ and the method throws before
            // touching any ID.
            if (repository.Count != this.metadataCache.NumberOfCatalogue)
                throw new Exception("Please cache the catalogue metadata first! Repository: " + repository.Count  + " Cache: " + this.metadataCache.NumberOfCatalogue );
            
            for (int i = 0; i < this.metadataCache.NumberOfCatalogue; i++)
            {
                // The lookup goes by ID rather than by position, so the cache's internal order
                // does not need to match the repository's.
                this.repository[i].BackupJobRunTime = this.metadataCache.GetMetadataByID(this.repository[i]).JobRunTime;
            }
        }

        /// <summary>
        /// Adds the ID without a duplicate check, unlike LookForCatalogue, so the same catalogue
        /// can appear twice.
        /// </summary>
        public virtual void InsertCatalogue(String name, Path path)
        {
            repository.Add(new CatalogueID(name, path));
        }

        public void InsertCatalogue(CatalogueID id)
        {
            repository.Add(id);
        }

        /// <summary>
        /// get all catalogues in the container
        /// </summary>
        /// <returns></returns>
        public IEnumerable <CatalogueID> GetAllCatalogueID()
        {
            foreach (CatalogueID id in repository)
            {
               yield return id;
            }  
        }

        /// <summary>
        /// return all cataloguers that don't have all three files.
        /// </summary>
        /// <returns>IEnumerable IDs of the Catalogues incomplete</returns>
        public IEnumerable<CatalogueID> GetAllIncompleteCatalogueID()
        {
            foreach (CatalogueID id in incompleteCatalogue)
            {
                yield return id;
            }
        }

        /// <summary>
        /// looks for all files according to the filter given in the catalogue container
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public virtual ListOfRecordsInCatalogue SearchFiles(Filter filter)
        {
            // Catalogues are searched in repository order. When two catalogues hold the same file,
            // the record from the one earlier in the list is kept.
            ListOfRecordsInCatalogue records = new ListOfRecordsInCatalogue();
            //for each catalogue search in them
            foreach (CatalogueID id in repository)
            {
                // Each catalogue is opened and disposed in turn, so only one is open at any time.
                FileCatalogue file = new FileCatalogue(id);
                try
                {
                    //open file cataloguer
                    file.Open(this.passwordPrompter);

                    //search through all files to find a match
                    foreach (FileRecord item in file.FilterFileRecords(filter))
                    {
                        // The duplicate check scans every record kept so far, so the cost grows
                        // with the number of results times the number of matches.
                        bool add = true;
                        //check for duplicate: duplication occur when two catlaogue backup an identical file
                        foreach (RecordInCatalogue subject in records)
                        {
                            // Two files count as the same only when relative name, creation time,
                            // modification time and size all match. A file changed between backups
                            // appears once per distinct version.
                            if (Path.FromRelativePath(item.Name) == subject.FileName &&
                                item.CreationTime == subject.FileInfo.CreationTime &&
                                item.LastModifiedTime == subject.FileInfo.ModificationTime &&
                                item.FileSize == subject.FileInfo.Size)
                            {
                                add = false;
                                break;
                            }
                        }
                        if (add)
                        {
                            // find directory in the record
                            DirectoryRecord directory = file.GetDirectoryFromFileRecord(item);
                            // add this inside list
                            records.Add(new RecordInCatalogue(directory, item, id, file.BackupLocation));
                        }
                    }
                }
                finally
                {
                    // Disposal happens in the finally block, so the catalogue is closed even when
                    // Open or the filter throws.
                    if (file != null) ((IDisposable)file).Dispose();
                }
            }
            return records;
        }

        public virtual ListOfRecordsInCatalogue SearchDirectories(Filter filter)
        {
            ListOfRecordsInCatalogue records = new ListOfRecordsInCatalogue();
            //for each catalogue search in them
            foreach (CatalogueID id in repository)
            {
                using (FileCatalogue file = new FileCatalogue(id))
                {
                    //open file cataloguer
                    file.Open(this.passwordPrompter);
                    //search through all directory to find a match
                    foreach (DirectoryRecord item in file.FilterDirectoryRecords(filter))
                    {
                        bool add = true;
                        //check for duplicate: duplication occur when two catlaogue backup an identical file
                        foreach (RecordInCatalogue subject in records)
                        {
                            // Paths are compared without their volume root. Example: C:\Data and
                            // D:\Data with equal creation and modification times are treated as
                            // one directory.
                            if (Path.FromString(item.Name).PathWithoutVolumeRoot == subject.FullPath.PathWithoutVolumeRoot &&
                                item.CreationTime == subject.FileInfo.CreationTime &&
                                item.LastModifiedTime == subject.FileInfo.ModificationTime)
                            {
                                add = false;
                                break;
                            }
                        }
                        // A directory result is paired with an empty file record built for the
                        // catalogue's medium, because the record type always carries both.
                        if (add) records.Add(new RecordInCatalogue(item, new FileRecord(file.Medium), id, file.BackupLocation));
                    } 
                } 
            }      
            return records;
        }

        public virtual List<KeyValuePair<CatalogueKey, Path>> LookForCatalogue(Path path, ProgressState progressState, Maybe<IEnumerable<string>> executionKeys)
        {
            // int.MaxValue means no limit, so this overload loads every catalogue found, up to the
            // depth limit.
            return this.LookForCatalogue(path, true, int.MaxValue, progressState, executionKeys);
        }

        public virtual List<KeyValuePair<CatalogueKey, Path>> LookForCatalogue(Path path, bool searchSubDirectory, ProgressState progressState, Maybe<IEnumerable<string>> executionKeys)
        {
            return this.LookForCatalogue(path, searchSubDirectory,  int.MaxValue, progressState, executionKeys);
        }

        /// <summary>
        /// The arguments are compared in reverse order, which puts the newest modification time
        /// first when sorting.
        /// </summary>
        private int ModifiedDateComparison(KeyValuePair<Path,FileInfo> file1, KeyValuePair<Path, FileInfo> file2)
        {
            return DateTime.Compare(file2.Value.ModificationTime, file1.Value.ModificationTime);
        }

        public virtual List<KeyValuePair<CatalogueKey, Path>> LookForCatalogue(Path path, bool searchSubdirectory, int numToLoad, ProgressState progressState, Maybe<IEnumerable<string>> executionKeys)
        {
            var count = 0;
            // The progress value is reset first so a caller watching it does not see a value left
            // from an earlier scan.
            progressState.Progress = 0;
            Traverser.Traverser traverser = new FilesystemTraverser(path);
            var keys = new List<KeyValuePair<CatalogueKey, Path>>();

            Filter filter = new FilePathFilterWildcard("*.bac");
            // A depth bound of 1 keeps the search to the given directory itself. Otherwise the
            // search goes at most 5 levels deep.
            if (!searchSubdirectory) filter = filter & new DepthBoundedFilter(1);
            else filter = filter & new DepthBoundedFilter(5);

            // The Maybe yields at most one sequence. A missing or empty sequence adds no
            // execution-key filter, so all .bac files qualify.
            foreach(var executionKeyEnumerable in executionKeys)
            {
                    if (!executionKeyEnumerable.IsEmpty())
                    {
                        filter = filter & new ExecutionKeyFilter(executionKeyEnumerable);
                    }        
            }

            // This traverser applies the combined pattern, depth and key filters.
            traverser = new FilterTraverser(filter, traverser);

            // Sorts the CatalogueFiles by Date Created, so we can get the number stated by numToLoad
            if (numToLoad != int.MaxValue)
                traverser = GetCatalogueFilesSortedByCreationDate(traverser);
            
            //sorts catalogs by modification date
            var catalogFiles = new List<KeyValuePair<Path, FileInfo>>(traverser.GetAllFilesAndFileInfos());
            // The list is always sorted newest first here, so with a limit the newest catalogues
            // are the ones loaded.
            catalogFiles.Sort(ModifiedDateComparison);

            // The divisor for progress is the smaller of the limit and the file count. Example: 4
            // files and a limit of 10 give 4, so progress reads 0, 25, 50 and 75.
            var MetaDataCalculator = numToLoad >= catalogFiles.Count ? catalogFiles.Count : numToLoad;

            //for all files
            foreach (var catalogFile in catalogFiles)
            {
                Path catalogueFilePath = catalogFile.Key;
                // A cancelled scan returns the keys gathered so far and skips the cataloguesAdded
                // event.
                if (progressState.Cancelled)
                {
                    return keys;
                }
                // The limit is checked before the progress division, so a limit of 0 exits here
                // and never divides by zero. An empty file list never enters the loop at all.
                if (count >= numToLoad) break;
                progressState.Progress = (count * 100) / MetaDataCalculator;

                //add file name to the repository
                CatalogueID id = GetCatalogueID(catalogueFilePath);
                
                    // Only a .bac archive that holds a catalogue database entry counts as
                    // complete. Any other file is recorded as incomplete.
                    if (CheckCatalogueFiles(id.Name, catalogueFilePath.Parent))
                    {
                        // Already known IDs are skipped and do not count toward the limit.
                        if (!repository.Contains(id))
                        {
                            //add file metadata to the cache
                            if (metadataCacheEnabled)
                            {
                                try
                                {
                                    // A missing summary becomes null, which the null-conditional
                                    // checks below handle.
                                    var backupSummary = BackupSummary.FromFileCatalogue(catalogueFilePath).FromMaybe(null);
                                    // Metadata is cached only when the container is not known to
                                    // be encrypted. An encrypted catalogue is still added to the
                                    // repository without a cache entry.
                                    if (!(backupSummary?.IsContainerEncrypted ?? false))
                                    {
                                        metadataCache.AddMetadataToCache(id); //Not the best of solutions, but it's avoid the "You must be logged on" issue.  
                                    }
                                    // Keys are returned only for catalogues with a summary, and
                                    // only while caching is enabled.
                                    if (backupSummary != null)
                                    {
                                        var key = new CatalogueKey(backupSummary.ComputerName, backupSummary.JobKey,
                                            backupSummary.StartTime);
                                        keys.Add(new KeyValuePair<CatalogueKey, Path>(key, catalogueFilePath));
                                    }
                                }
                                catch (Exception e)
                                {
                                    EventLog.LogError(ErrorLevel.Error, "LookForCatalogue", "", e.Message);
                                    // On failure the catalogue is logged and skipped entirely: it
                                    // is not added to the repository and does not count toward the
                                    // limit.
                                    continue;
                                }
                            }
                            // The ID is added and counted only here, after the metadata step
                            // succeeds or when caching is off.
                            repository.Add(id);
                            count++;
                        }
                    }
                    else
                    {
                        // Incomplete IDs are appended without a duplicate check, so scanning the
                        // same folder twice lists them twice.
                        incompleteCatalogue.Add(id);
                    }

            }

            // The event fires after every scan that is not cancelled, even if no new catalogue was
            // found.
            OnCataloguesAdded();
            return keys;
        }


        /// <summary>
        ///  checks whether the catalog files exists in the path provided
        /// </summary>
        /// <param name="cataloguename"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        public bool CheckCatalogueFiles(string cataloguename, Path directory)
        {
 
            // The archive is expected next to the catalogue's directory entry as the catalogue
            // name followed by ".bac".
            AbstractFile zipFile = new DiskFile( (directory / (Path.Component)( cataloguename + ".bac")).LogicalPath );

            if (!zipFile.Exists) return false;
            
            try
            {
                ZipArchive zip = new ZipArchive(zipFile);
                // The check is only for at least one entry matching "*.ba3128". The entry's
                // contents are not read.
                var catalogueDatabaseZip3128 = zip.GetFiles(false, "*.ba3128"); 
                if (catalogueDatabaseZip3128.Length == 0) return false;
            }
            catch (Exception e)
            {
                // An unreadable archive is logged and reported as incomplete rather than thrown to
                // the caller.
                WelmeVio.Logging.EventLog.LogError(ErrorLevel.Error, "CheckCatalogueFiles", "", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// method for sorting the repository by the date of the jobID executed
        /// </summary>
        public void SortRepositoryByJobDate(bool ascending)
        {
            // A descending order is produced by reversing the ascending sort.
            repository.Sort(new BackupJobRunTimeComparer());
            if (!ascending) repository.Reverse();
        }

        #endregion

        #region Utility Methods

        // Takes the name of a Catalogue file and removes the extension to return the name
        // to be used for the catalogue
        public static string ExtractCatalogueName(Path path)
        {
            // The extension test ignores case, but the name keeps its original case. Example:
            // "Job1.BAC" gives "Job1", while "notes.txt" gives an empty string.
            var fileName = path.FileName.ToString();
            // Remove the .BAC to get catalogue name
            return fileName.ToLower().EndsWith(".bac".ToLower()) ? fileName.Remove(fileName.Length - ".bac".Length) : "";
        }

        public static CatalogueID GetCatalogueID(Path path)
        {
            // The ID pairs the extracted name with the file's parent directory.
            // CheckCatalogueFiles later rebuilds the .bac path from these two parts.
            return new CatalogueID(ExtractCatalogueName(path), path.Parent);
        }

        /// <summary>
        /// Gets the catalogue files sorted by date created.
        /// </summary>
        /// <param name="traverser">The traverser.</param>
        /// <returns>a sortTraverser of catalog files sorted by date created from the input traverser.</returns>
        private Traverser.Traverser GetCatalogueFilesSortedByCreationDate(Traverser.Traverser traverser)
        {
            // The files are ordered by modification time, newest first. LookForCatalogue sorts
            // them the same way again afterwards.
            return new SortTraverser(
                SortTraverser.Reverse(SortTraverser.ModificationTime), traverser);
        }
        #endregion

        #region Events

        public event EventHandler cataloguesAdded;

        private void OnCataloguesAdded()
        {
            // The null check avoids invoking the event when no handler is attached.
            if (cataloguesAdded != null) cataloguesAdded(this, new EventArgs());
        }
        #endregion

        #region Private Property

        public IPasswordPrompter<CatalogueID> PasswordPrompter
        {
            get { return this.passwordPrompter; }
        }

        #endregion

        #region Private Data

        /// <summary>
        /// These are the complete catalogue IDs, in insertion order until one of the sort methods
        /// reorders them.
        /// </summary>
        private List<CatalogueID> repository;
        /// <summary>
        /// These are IDs whose .bac file lacked a valid catalogue database entry. It is filled only
        /// by LookForCatalogue.
        /// </summary>
        private List<CatalogueID> incompleteCatalogue;
        private MetadataCache metadataCache;
        /// <summary>
        /// The cache starts disabled, so LookForCatalogue adds IDs without metadata until
        /// SetMetadataCacheEnabled(true) is called.
        /// </summary>
        private bool metadataCacheEnabled = false;

        private readonly IPasswordPrompter<CatalogueID> passwordPrompter;
        #endregion

    }
}
