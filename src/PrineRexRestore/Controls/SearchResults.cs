/*
 * Holds search settings, collects matches from a catalog search that can be resumed, and pages
 * those matches for a list view. SearchAllFilterController owns one SearchResults, whose
 * SearchCriteria sets the limits. ContinueSearch refills the find budget, hands the SearchResults
 * to the data provider's PopulateSearchResults, picks the current page and raises
 * SearchResultsUpdated. The Last* cursor properties, the find budget and both result lists survive
 * between calls; only ClearResults resets them. When AddResult gets file details, it either adds a
 * new ResultList entry or records a differing modification time of an already-found file in
 * OtherVersionsList.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Activities;
using WelmeVio.Core;

namespace PrineRexRestore.Controls
{
    /// <summary>
    /// Settings bag read by SearchResults and the controller; WildCard is the only property that
    /// changes its input.
    /// </summary>
    public class SearchCriteria
    {
        /// <summary>
        /// Glob-style pattern; for non-null input the setter keeps it non-empty and containing at
        /// least one "*".
        /// </summary>
        private string wildCard = "*";
        private string[] jobNames;
        private bool searchEntireRepository = false;
        private bool returnFirst = true;
        private bool includeFilePath = true;
        private DateTime minDate = DateTime.MinValue;
        private DateTime maxDate = DateTime.MaxValue;
        /// <summary>
        /// Both size bounds default to 0; areSizeCriteria, not these values, says whether size
        /// filtering applies.
        /// </summary>
        private int minSize = 0;
        private int maxSize = 0;
        //Page Search Parameters.
        private int resultsPerPage = 1000;
        private int pagesPerSearch = 1;
        /// <summary>
        /// MaxResults seeds the find budget in SearchResults; MaxCatalogs caps the catalogs
        /// searched once a match exists, and also scales the progress value.
        /// </summary>
        private int maxResults = 1000;
        private int maxCatalogs = 20;

        /// <summary>
        /// Callers set these flags; they are not derived from the bounds above, and
        /// FilterOnFileCriteria combines only the date and size flags.
        /// </summary>
        private bool areJobCriteria = false;
        private bool areDateCriteria = false;
        private bool areSizeCriteria = false;

        public string[] JobNames
        {
            get { return jobNames; }
            set { jobNames = value; }
        }

        public string WildCard
        {
            get { return wildCard; }
            set
            {
                wildCard = value;
                // Empty input falls back to matching everything, so "" becomes "*".
                if (wildCard == "")
                {
                    wildCard = "*";
                }
                // A pattern with no "*" becomes a substring match: "report" turns into "*report*",
                // while "rep*" is kept as is.
                if (wildCard.IndexOf("*") == -1)
                {
                    wildCard = "*" + wildCard + "*";
                }
            }
        }

        public bool SearchEntireRepository
        {
            get { return searchEntireRepository; }
            set { searchEntireRepository = value; }
        }

        public bool ReturnFirst
        {
            get { return returnFirst; }
            set { returnFirst = value; }
        }

        public bool IncludeFilePath
        {
            get { return includeFilePath; }
            set { includeFilePath = value; }
        }

        public DateTime MinDate
        {
            get { return minDate; }
            set { minDate = value; }
        }

        public DateTime MaxDate
        {
            get { return maxDate; }
            set { maxDate = value; }
        }

        public int MinSize
        {
            get { return minSize; }
            set { minSize = value; }
        }

        public int MaxSize
        {
            get { return maxSize; }
            set { maxSize = value; }
        }

        public int ResultsPerPage
        {
            get { return resultsPerPage; }
            set { resultsPerPage = value; }
        }

        public int PagesPerSearch
        {
            get { return pagesPerSearch; }
            set { pagesPerSearch = value; }
        }

        /// <summary>
        /// True when date or size filtering is switched on; job criteria do not count here.
        /// </summary>
        public bool FilterOnFileCriteria
        {
            get { return (areDateCriteria || areSizeCriteria); }
        }

        public int MaxResults
        {
            get { return maxResults; }
            set { maxResults = value; }
        }

        public int MaxCatalogs
        {
            get { return maxCatalogs; }
            set { maxCatalogs = value; }
        }

        public bool AreJobCriteria
        {
            get { return areJobCriteria; }
            set { areJobCriteria = value; }
        }

        public bool AreDateCriteria
        {
            get { return areDateCriteria; }
            set { areDateCriteria = value; }
        }

        public bool AreSizeCriteria
        {
            get { return areSizeCriteria; }
            set { areSizeCriteria = value; }
        }
    }

    /// <summary>
    /// Running state of one search: the criteria, the matches so far, the cursor for the last
    /// catalog, job and file visited, and the remaining find budget. Only ClearResults resets the
    /// cursor and the lists.
    /// </summary>
    public class SearchResults
    {
        //Criteria for this search.
        private SearchCriteria criteria;
        //Searching
        
        private int catalogsSearched;
        /// <summary>
        /// StopSearch refreshes this from Progress.Cancelled each time it is read; while it is
        /// true, StartSearch does not refill the find budget.
        /// </summary>
        private bool isCancelled;
        //Results
        private List<SearchResult> resultList = new List<SearchResult>();
        private List<SearchResult> otherVersionsList = new List<SearchResult>();
        /// <summary>
        /// Must be set before StopSearch is read, because that getter dereferences it;
        /// UpdateSearchProgress skips reporting when it is null.
        /// </summary>
        private ProgressState progress;
        //Most recent data values.
        private string lastCatalogName = "";
        private string lastCatalogPath = "";
        /// <summary>
        /// Catalog cursor; IncrimentCatalogsSearched advances it and resets lastFileIndex, and it
        /// feeds the progress percentage.
        /// </summary>
        private int lastCatalogIndex;
        /// <summary>
        /// Job name and date are copied into each SearchResult that AddResult creates, using
        /// whatever values are current at the time of the call.
        /// </summary>
        private string lastJobSearched = "";
        private DateTime lastJobDate = WelmeVio.DateTimeEx.Now;
        private int lastFileIndex = 0;
        /// <summary>
        /// Counts down from MaxResults with each new ResultList entry; other versions do not use it
        /// up, and zero stops a search that is not repository-wide.
        /// </summary>
        private int findsRemaining = 0;

        //End of file info:
        private bool endOfCatalogReached = false;
        /// <summary>
        /// EOF needs both flags, but ClearResults resets only endOfCatalogReached.
        /// </summary>
        private bool endOfCatalogRepositoryReached = false;
        /// <summary>
        /// Divisor for repository-wide progress, so it must be nonzero before a repository-wide
        /// search adds results.
        /// </summary>
        private int totalCatalogsInRepository = 0;

        /// <summary>
        /// The default constructor starts with fresh criteria; the other constructor shares the
        /// caller's instance, so later edits to it affect this search.
        /// </summary>
        public SearchResults()
        {
            criteria = new SearchCriteria();
        }
        public SearchResults(SearchCriteria CriteriaForSearch)
        {
            this.criteria = CriteriaForSearch;
        }

        public SearchCriteria Criteria
        {
            set { criteria = value; }
            get { return criteria; }
        }

        public bool IsCancelled
        {
            get { return isCancelled; }
            set { isCancelled = value; }
        }

        public List<SearchResult> ResultList
        {
            get { return resultList; }
            set { resultList = value; }
        }

        public List<SearchResult> OtherVersionsList
        {
            get { return otherVersionsList; }
            set { otherVersionsList = value; }
        }

        public ProgressState Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        public string LastCatalogName
        {
            get { return lastCatalogName; }
            set { lastCatalogName = value; }
        }

        public string LastCatalogPath
        {
            get { return lastCatalogPath; }
            set { lastCatalogPath = value; }
        }

        public int LastCatalogIndex
        {
            get { return lastCatalogIndex; }
            set { lastCatalogIndex = value; }
        }

        public string LastJobSearched
        {
            get { return lastJobSearched; }
            set { lastJobSearched = value; }
        }

        public DateTime LastJobDate
        {
            get { return lastJobDate; }
            set { lastJobDate = value; }
        }

        public int LastFileIndex
        {
            get { return lastFileIndex; }
            set { lastFileIndex = value; }
        }

        /// <summary>
        /// Read-only from outside; only ClearResults, StartSearch and AddResult change it.
        /// </summary>
        public int FindsRemaining
        {
            get { return findsRemaining; }
        }

        public bool EndOfCatalogReached
        {
            get { return endOfCatalogReached; }
            set { endOfCatalogReached = value; }
        }

        public bool EndOfCatalogRepositoryReached
        {
            get { return endOfCatalogRepositoryReached; }
            set { endOfCatalogRepositoryReached = value; }
        }

        public int TotalCatalogsInRepository
        {
            get { return totalCatalogsInRepository; }
            set { totalCatalogsInRepository = value; }
        }

        /// <summary>
        /// Moves on to the next catalog, and the file cursor restarts at 0 for it. Only catalogs
        /// actually searched count toward MaxCatalogs in StopSearch, but skipped ones still advance
        /// lastCatalogIndex and therefore the progress value.
        /// </summary>
        public void IncrimentCatalogsSearched(bool WasSearched)
        {
            lastCatalogIndex++;
            lastFileIndex = 0;
            if (WasSearched)
            {
                catalogsSearched++;
            }
        }

        /// <summary>
        /// Resets for a brand-new search: the cursor, the job and catalog names, the searched
        /// count, the cancel flag and both lists. The budget is refilled from the current
        /// MaxResults, while endOfCatalogRepositoryReached, totalCatalogsInRepository and
        /// lastJobDate keep their values.
        /// </summary>
        public void ClearResults()
        {
            lastJobSearched = "";
            lastCatalogName = "";
            lastCatalogPath = "";
            findsRemaining = criteria.MaxResults;
            catalogsSearched = 0;

            lastCatalogIndex = 0;
            lastFileIndex = 0;

            IsCancelled = false;

            resultList.Clear();
            otherVersionsList.Clear();

            this.endOfCatalogReached = false;
        }

        /// <summary>
        /// Begins a search pass without touching the results or the cursor. After a cancel the
        /// budget keeps its earlier value, so a continued search adds at most what was left;
        /// catalogsSearched restarts at 0, so each pass gets a fresh MaxCatalogs allowance.
        /// </summary>
        public void StartSearch()
        {
            if (!isCancelled)
            {
                this.findsRemaining = Criteria.MaxResults;
            }
            catalogsSearched = 0;
        }

        /// <summary>
        /// Appends with no file details and no duplicate check, and uses up one unit of the budget.
        /// </summary>
        public void AddResult(string FilePath)
        {
            resultList.Add(new SearchResult(lastJobDate, lastJobSearched, FilePath, lastCatalogPath, lastCatalogName));
            findsRemaining--;
            UpdateSearchProgress();
        }

        /// <summary>
        /// With ReturnFirst, a later hit for the same file (matched by full path, or by file name
        /// alone when IncludeFilePath is false) does not create a second ResultList entry. A
        /// different modification time is recorded once in OtherVersionsList instead. Without
        /// ReturnFirst, no match is looked up, so every call adds a new ResultList entry.
        /// </summary>
        public void AddResult(string FilePath, WelmeVio.Traverser.FileInfo FileInformation)
        {
            SearchResult matchingResult = null;
            bool addCurrentResult = true;


            //When only one result per file is returned, that result is the
            // most recent backup. 
            if (criteria.ReturnFirst)
            {
                if (criteria.IncludeFilePath)
                {
                    matchingResult = resultList.Find(r => r.FilePath == FilePath);
                }
                else
                {
                    matchingResult = resultList.Find(r => r.FileName == SearchResult.GetFileName(FilePath));
                }
            }

            // Only this branch uses up the find budget.
            if (matchingResult == null)
            {
                //This file is not already in the list
                //add to list.
                matchingResult = new SearchResult(lastJobDate, lastJobSearched,
                    FilePath,
                    lastCatalogPath, lastCatalogName,
                    FileInformation);

                resultList.Add(matchingResult);

                findsRemaining--;
            }
            else if (matchingResult.FileInformation.ModificationTime != FileInformation.ModificationTime)
            {
                // A hit with the same modification time as the first-found entry is dropped.
                // Otherwise this collects the versions already recorded for the file, so a time
                // seen before is not stored twice.
                List<SearchResult> foundAll;
                if (criteria.IncludeFilePath)
                {
                    foundAll = otherVersionsList.FindAll(r => r.FilePath == FilePath);
                }
                else
                {
                    foundAll = otherVersionsList.FindAll(r => r.FileName == SearchResult.GetFileName(FilePath));
                }
                foreach (SearchResult r in foundAll)
                {
                    if (r.FileInformation.ModificationTime == FileInformation.ModificationTime)
                    {
                        addCurrentResult = false;
                        break;
                    }
                }
                //if no duplicate times are found, then add the result
                if (addCurrentResult)
                {
                    SearchResult newOtherVersion = new SearchResult(lastJobDate, lastJobSearched,
                    FilePath,
                    lastCatalogPath, lastCatalogName,
                    FileInformation);
                    // Version numbering: the first-found entry starts at 1, so the first other
                    // version gets -1 and the entry becomes 2; the next gets -2 and the entry
                    // becomes 3.
                    newOtherVersion.OtherVersionsCount = 0 - matchingResult.OtherVersionsCount;
                    this.otherVersionsList.Add(newOtherVersion);
                    matchingResult.OtherVersionsCount += 1;
                }
            }

            // Progress is reported even when the hit was dropped as a duplicate.
            UpdateSearchProgress();
        }

        /// <summary>
        /// The getter has a side effect: it copies Progress.Cancelled into isCancelled. A
        /// repository-wide search stops only on cancel. Otherwise it stops when the budget reaches
        /// 0, on cancel, or once at least one match exists and MaxCatalogs catalogs were searched.
        /// For example, with MaxCatalogs 20 and no match after 20 catalogs, it keeps going.
        /// </summary>
        public bool StopSearch
        {
            get
            {
                this.isCancelled = progress.Cancelled;
                if (criteria.SearchEntireRepository)
                {
                    return isCancelled;
                }
                return (this.FindsRemaining == 0 || isCancelled)
                    || ((this.ResultList.Count > 0) && (!(this.catalogsSearched < criteria.MaxCatalogs)));
            }
        }
        /// <summary>
        /// True only when both the current catalog and the repository are exhausted.
        /// </summary>
        public bool EOF
        {
            get
            {
                return (EndOfCatalogReached && EndOfCatalogRepositoryReached);
            }
        }

        /// <summary>
        /// Pages needed to show ResultList at ResultsPerPage each, rounded up: 2500 results at 1000
        /// per page give 2.5, so the ceiling is 3, and 0 results give 0.
        /// </summary>
        public int PagesFound
        {
            get
            {
                double minPages = Math.Ceiling(
                    double.Parse(this.ResultList.Count.ToString()) / 
                    double.Parse(this.Criteria.ResultsPerPage.ToString()) * 10 / 10);
                //pages should be atleast 1 if we have data.
                if (minPages != 0)
                {
                    minPages = Math.Max(1, minPages);
                }
                return int.Parse(minPages.ToString());
            }
        }

        /// <summary>
        /// Sets Progress.Progress as an integer percentage. Repository-wide, lastCatalogIndex 5 of
        /// 40 catalogs gives 500/40 = 12. Otherwise it takes the higher of finds and catalogs:
        /// MaxResults 1000 with 750 left gives 25, and lastCatalogIndex 6 of MaxCatalogs 20 gives
        /// 30, so the result is 30.
        /// </summary>
        private void UpdateSearchProgress()
        {

            if (progress != null)
            {
                if (criteria.SearchEntireRepository)
                {
                    //All catalogs in repo..
                    progress.Progress = (
                        (lastCatalogIndex * 100) / totalCatalogsInRepository);
                    return;
                }
                progress.Progress = Math.Max(
                //Higher of (number of finds) or (catalogs searched).
                    ((criteria.MaxResults - this.FindsRemaining) * 100) / criteria.MaxResults,
                    (lastCatalogIndex * 100) / criteria.MaxCatalogs);
            }
        }
    }

    /// <summary>
    /// One match: the file path, the backup job and catalog it came from, optional file details and
    /// a version count. CompareTo orders results by backup job date, ascending.
    /// </summary>
    public class SearchResult : IComparable<SearchResult>
    {
        private string backupJobName;
        private DateTime backupJobDate;
        private string filePath;
        private string fileCatalogPath;
        private string fileCatalogName;
        private WelmeVio.Traverser.FileInfo fileInformation;

        /// <summary>
        /// Comparison delegates for sorting result lists by a column; the modification time and
        /// size delegates need FileInformation to be set.
        /// </summary>
        public static Comparison<SearchResult> FileNameComparison = delegate (SearchResult s1, SearchResult s2)
                                                                        {
                                                                            return s1.FileName.CompareTo(s2.FileName);
                                                                        };
        public static Comparison<SearchResult> ModificationTimeComparison = delegate (SearchResult s1, SearchResult s2)
                                                                        {
                                                                            return s1.fileInformation.ModificationTime.CompareTo(s2.fileInformation.ModificationTime);
                                                                        };
        public static Comparison<SearchResult> FileSizeComparison = delegate (SearchResult s1, SearchResult s2)
                                                                        {
                                                                            return s1.fileInformation.Size.CompareTo(s2.fileInformation.Size);
                                                                        };
        public static Comparison<SearchResult> BackupJobNameComparison = delegate (SearchResult s1, SearchResult s2)
                                                                        {
                                                                            return s1.backupJobName.CompareTo(s2.backupJobName);
                                                                        };
        public static Comparison<SearchResult> NumerOfVersionsComparison = delegate (SearchResult s1, SearchResult s2)
                                                                        {
                                                                            return s1.OtherVersionsCount.CompareTo(s2.otherVersionsCount);
                                                                        };
        public static Comparison<SearchResult> FilePathComparison = delegate(SearchResult s1, SearchResult s2)
                                                                    {
                                                                        return s1.FilePath.CompareTo(s2.FilePath);
                                                                    };
        /// <summary>
        /// Starts at 1 for an entry in ResultList; AddResult raises it for each extra version and
        /// stores negative values on entries in OtherVersionsList.
        /// </summary>
        private int otherVersionsCount = 1;

        /// <summary>
        /// Builds a result without file details, leaving FileInformation null.
        /// </summary>
        public SearchResult(DateTime BackupDate, string BackupJob, string FilePath, string FileCatalogPath, string FileCatalogName)
        {
            this.backupJobDate = BackupDate;
            this.backupJobName = BackupJob;
            this.filePath = FilePath;
            this.fileCatalogPath = FileCatalogPath;
            this.fileCatalogName = FileCatalogName;
            this.fileInformation = null;
        }

        public SearchResult(DateTime BackupDate, string BackupJob, string FilePath, string FileCatalogPath, string FileCatalogName, 
            WelmeVio.Traverser.FileInfo FileInformation)
        {
            this.backupJobDate = BackupDate;
            this.backupJobName = BackupJob;
            this.filePath = FilePath;
            this.fileCatalogPath = FileCatalogPath;
            this.fileCatalogName = FileCatalogName;
            this.fileInformation = FileInformation;
        }

        public string BackupJobName
        {
            get { return this.backupJobName; }
            set { this.backupJobName = value; }
        }

        public DateTime BackupJobDate
        {
            get { return this.backupJobDate; }
            set { this.backupJobDate = value; }
        }

        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        public string FileName
        {
            get { return SearchResult.GetFileName(this.FilePath); }
        }

        /// <summary>
        /// Negates the count before passing it with the file name: an other version holding -1
        /// passes 1, and an entry holding 3 passes -3.
        /// </summary>
        public string FileVersionName
        {
            get { return WelmeVio.Restore.PathBasedRestorer.GetFileVersionName(GetFileName(filePath),0-otherVersionsCount); }
        }

        public string FileCatalogPath
        {
            get { return this.fileCatalogPath; }
            set { this.fileCatalogPath = value; }
        }

        public string FileCatalogName
        {
            get { return this.fileCatalogName; }
            set { this.fileCatalogName = value; }
        }

        public WelmeVio.Traverser.FileInfo FileInformation
        {
            get { return this.fileInformation; }
            set { this.fileInformation = value; }
        }

        public int OtherVersionsCount
        {
            get { return otherVersionsCount; }
            set { this.otherVersionsCount = value; }
        }

        /// <summary>
        /// Builds a result from just a size and a modification time, with the remaining FileInfo
        /// arguments left at their defaults; the catalog path and name stay null.
        /// </summary>
        public SearchResult(DateTime BackupDate, string BackupJob, string FilePath, DateTime ModificationTime,  ulong FileSize)
        {
            this.backupJobDate = BackupDate;
            this.FileInformation = new WelmeVio.Traverser.FileInfo(FileSize, ModificationTime, default(System.DateTime), default(System.IO.FileAttributes), WelmeVio.Traverser.FileAttributesEx.None);
            this.backupJobName = BackupJob;
            this.FilePath = FilePath;
        }

        /// <summary>
        /// Returns the last path segment, so "C:\\data\\a.txt" gives "a.txt"; this is what the
        /// name-only matching compares.
        /// </summary>
        public static string GetFileName(string FromPath)
        {
            return System.IO.Path.GetFileName(FromPath);
        }

        #region IComparable<SearchResult> Members

        /// <summary>
        /// Used by the parameterless List.Sort in UpdateSearchResults.
        /// </summary>
        public int CompareTo(SearchResult other)
        {
            return this.backupJobDate.CompareTo(other.backupJobDate);
        }

        #endregion
    }

    /// <summary>
    /// Sits between the restore UI and the data provider: it runs searches into one SearchResults,
    /// tracks the 1-based current page and raises SearchResultsUpdated whenever the view should
    /// redraw.
    /// </summary>
    public class SearchAllFilterController
    {
        private PrineRexRestore.Data.RestoreUIDataProvider data;

        private WelmeVio.Windows.Forms.ListViewItemComparer sorter
            = new WelmeVio.Windows.Forms.ListViewItemComparer(0, false, 0);

        /// <summary>
        /// 0 means no page is shown; ContinueSearch sets 1 when the results fit within
        /// PagesPerSearch pages.
        /// </summary>
        private int currentPage = 0;
        private SearchResults searchResultData = new SearchResults();

        public event EventHandler SearchResultsUpdated;
        public event EventHandler CommitSelections;

        public event EventHandler repositoryUpdated;

        private bool isNewSearch = true;

        /// <summary>
        /// Relays the provider's repositoryUpdated event to this controller's subscribers, keeping
        /// the original sender.
        /// </summary>
        public SearchAllFilterController(PrineRexRestore.Data.RestoreUIDataProvider Data)
        {
            data = Data;
            data.repositoryUpdated += new EventHandler(data_RepositoryUpdated);
        }

        void data_RepositoryUpdated(object sender, EventArgs e)
        {
            if (repositoryUpdated != null)
            {
                repositoryUpdated(sender, e);
            }
        }

        public SearchResults SearchResultData
        {
            get { return this.searchResultData; }
            set { this.searchResultData = value; }
        }

        /// <summary>
        /// Uses the same path-or-name rule as AddResult, so it returns the versions recorded
        /// against a result.
        /// </summary>
        public List<SearchResult> GetOtherVersions(string PathToMatch)
        {
            if (searchResultData.Criteria.IncludeFilePath)
            {
                return SearchResultData.OtherVersionsList.FindAll(r => r.FilePath == PathToMatch);
            }
            else
            {
                return SearchResultData.OtherVersionsList.FindAll(r => r.FileName == SearchResult.GetFileName(PathToMatch));
            }
        }

        public int CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        public WelmeVio.Windows.Forms.ListViewItemComparer Sorter
        {
            get { return this.sorter; }
            set { this.sorter = value; }
        }

        /// <summary>
        /// Counts first-found entries and extra versions together.
        /// </summary>
        public int FilesFound
        {
            get { return searchResultData.OtherVersionsList.Count + searchResultData.ResultList.Count; }
        }

        public string[] JobNames
        {
            get
            {
                return data.Metadata.UniqueJobNames;
            }
        }

        /// <summary>
        /// Falls back to the current time when the metadata holds DateTime.MinValue, as MinDate
        /// does for DateTime.MaxValue.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                if (data.Metadata.MaxRunTime == DateTime.MinValue) return WelmeVio.DateTimeEx.Now;
                return data.Metadata.MaxRunTime;
            }
        }

        public DateTime MinDate
        {
            get
            {
                if (data.Metadata.MinRunTime == DateTime.MaxValue) return WelmeVio.DateTimeEx.Now;
                return data.Metadata.MinRunTime;
            }
        }

        public int PageCount
        {
            get { return searchResultData.PagesFound; }
        }

        public int PagesPerSearch
        {
            get { return searchResultData.Criteria.PagesPerSearch; }
        }

        public bool SearchAll
        {
            set { searchResultData.Criteria.SearchEntireRepository = value; }
        }

        public bool FindLimitReached
        {
            get
            {
                return (searchResultData.FindsRemaining == 0);
            }
        }

        public bool HasData { get { return !data.Metadata.IsEmpty; } }

        /// <summary>
        /// Also true when there are no results, so an empty search offers neither More nor Next.
        /// </summary>
        public bool EOF
        {
            get
            {
                return searchResultData.EOF || searchResultData.ResultList.Count == 0;
            }
        }

        /// <summary>
        /// On the last loaded page with more data possible, the button fetches more instead of
        /// paging: page 2 of 2 and not EOF shows "More".
        /// </summary>
        public string NextButtonText
        {
            get
            {
                if (CurrentPage == PageCount && !EOF)
                {
                    return "More";
                }
                else
                {
                    return "Next";
                }
            }
        }
        /// <summary>
        /// Enabled before the last page, or on the last page while more data can be fetched; page 0
        /// stays disabled even when pages exist.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                return (CurrentPage > 0 && CurrentPage < PageCount)
                    || (CurrentPage == PageCount && !EOF);
            }
        }
        public bool MoreEnabled
        {
            get
            {
                return !EOF;
            }
        }
        public bool PreviousEnabled
        {
            get
            {
                return CurrentPage > 1;
            }
        }
        //--------Page Text---------//
        public string PageText
        {
            get
            {
                return "Page " + CurrentPage + " of " + PageCount.ToString();
            }
        }

        /// <summary>
        /// Must be set before a search runs, because StopSearch reads the cancel flag from it.
        /// </summary>
        public WelmeVio.Activities.ProgressState Progress
        {
            set { this.searchResultData.Progress = value; }
        }

        public bool IsNewSearch
        {
            get { return isNewSearch; }
            set { isNewSearch = value; }
        }

        //Action!
        public void Clear()
        {
            searchResultData.ClearResults();

            OnSearchResultsUpdated();
        }

        /// <summary>
        /// Clears everything first, so the new pass starts at catalog index 0 with a full budget.
        /// </summary>
        public void NewSearch()
        {
            searchResultData.ClearResults();

            ContinueSearch();
        }

        /// <summary>
        /// Results, cursor and page are kept across this call, so repeated calls add to the same
        /// SearchResults.
        /// </summary>
        public void ContinueSearch()
        {
            searchResultData.StartSearch();

            data.PopulateSearchResults(this.searchResultData);

            // Page choice with PagesPerSearch 1: a single page of results lands on page 1, while
            // 1500 results at 1000 per page give 2 pages and leave the current page unchanged. No
            // results force page 0.
            if (PageCount <= this.SearchResultData.Criteria.PagesPerSearch)
            {
                CurrentPage = 1;
            }
            if(PageCount == 0)
            {
                CurrentPage = 0;
            }
            OnSearchResultsUpdated();
        }

        /// <summary>
        /// Sorts by backup job date through SearchResult.CompareTo, then tells the view to redraw.
        /// </summary>
        public void UpdateSearchResults()
        {
            searchResultData.ResultList.Sort();
            OnSearchResultsUpdated();
        }

        public void NewSearchResults()
        {
            isNewSearch = true;
            OnSearchResultsUpdated();
        }

        private void OnSearchResultsUpdated()
        {
            if (SearchResultsUpdated != null)
            {
                SearchResultsUpdated(this, new EventArgs());
            }
        }

        private void OnCommitSelections()
        {
            if (CommitSelections != null)
            {
                CommitSelections(this, new EventArgs());
            }
        }

        /// <summary>
        /// Wraps the current page's results in list view items; returns null when the page is empty
        /// or out of range.
        /// </summary>
        public PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[] GetListViewItemsForListView()
        {

            List<SearchResult> results = GetPageData();
            if (results != null)
            {
                PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[] sortResults
                    = new PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[results.Count];
                int i = 0;
                foreach (SearchResult result in results)
                {
                    sortResults[i++] = new PrineRexRestore.Controls.SearchAll.SearchResultListViewItem(result);
                }
                return sortResults;
            }
            return null;
        }

        /// <summary>
        /// Builds items only for results appended after the first currentItemCount, which must not
        /// exceed ResultList.Count. For example, 12 results with 10 shown give an array of 2
        /// holding results 10 and 11.
        /// </summary>
        public PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[] GetNewListViewItemsForListView(int currentItemCount)
        {

            if (searchResultData.ResultList != null)
            {
                PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[] sortResults = new
                    PrineRexRestore.Controls.SearchAll.SearchResultListViewItem[searchResultData.ResultList.Count - currentItemCount];
                int i = -1;
                foreach (SearchResult result in searchResultData.ResultList)
                {
                    i++;
                    if (i >= currentItemCount)
                    {
                        sortResults[i - currentItemCount] = new PrineRexRestore.Controls.SearchAll.SearchResultListViewItem(result);
                    }
                }
                return sortResults;
            }
            return null;
        }
        private List<SearchResult> GetPageData()
        {
            // Size of the current page: with 2500 results at 1000 per page, page 3 starts at 2000
            // and holds 500.
            int size = System.Math.Min(searchResultData.Criteria.ResultsPerPage, searchResultData.ResultList.Count - (currentPage - 1) * searchResultData.Criteria.ResultsPerPage);

            // A page past the end gives a negative size; substituting ResultsPerPage makes the
            // range check in GetResultRange fail, so null is returned.
            size = ((size < 0) ? searchResultData.Criteria.ResultsPerPage : size);
            return GetResultRange((currentPage - 1) * searchResultData.Criteria.ResultsPerPage, size);
        }

        /// <summary>
        /// Returns null unless the whole range lies inside ResultList, which rules out page 0 (a
        /// negative start) and empty pages. The provider's PopulateSearchResultsListWithFileInfo
        /// runs on the whole SearchResults before the slice is taken.
        /// </summary>
        private List<SearchResult> GetResultRange(int startindex, int numResults)
        {
            if (startindex >= 0
                && numResults > 0
                && searchResultData.ResultList.Count >= (startindex + numResults))
            {
                data.PopulateSearchResultsListWithFileInfo(searchResultData);

                return searchResultData.ResultList.GetRange(startindex, numResults);
            }
            return null;
        }

        //Public: Actions - from control.
        public void PreviousPageRequest()
        {
            // A redraw is requested only when the page actually changes.
            if (currentPage > 1)
            {
                currentPage--;
                OnSearchResultsUpdated();
            }
        }
        /// <summary>
        /// Unlike PreviousPageRequest, this raises SearchResultsUpdated every time, even on the
        /// last page.
        /// </summary>
        public void NextPageRequest()
        {
            if (currentPage < searchResultData.PagesFound)
            {
                currentPage++;
            }
           OnSearchResultsUpdated();
        }
        public void MoreRequest()
        {
        }
    }
}
