/*
 * Reads the extracted search index of one backup. It can list every file and directory, and it can
 * answer a name query with optional size and date filters. The constructor loads the volume label
 * map once. SearchBackup hands that map to the results, then runs a file scan and a directory
 * scan, each asking for one hit more than the limit. It trims both scans to fit the limit, fills
 * in the fields the filters did not read, and adds files before directories. Progress moves one
 * step per phase, cancellation is checked between phases, and locked files are released on every
 * exit from the try.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Serialization;
using WelmeVio.FileCatalogue.Searchable.Indexes;
using WelmeVio.Text;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue.Searchable
{
    /// <summary>
    /// Searchable index of the files and directories extracted from a backup catalogue.
    /// </summary>
    public class SearchableSubcatalogue: SearchableSubcatalogueBase
    {

        /// <summary>
        /// One step for the file phase and one for the directory phase. SearchBackup counts
        /// stepsLeft down from this value, so an early exit can add the rest and still reach the
        /// end.
        /// </summary>
        public const int MaxStepsInSearch = 2; // files and dirs

        public SearchableSubcatalogue(string extractedLocation)
            :base(extractedLocation)
        {
            // Loaded once per instance; every search hands this same dictionary to its results.
            VolumeLabelToRootMap = LoadVolumeLabelToRootMap();
        }

        /// <summary>
        /// The loop is lazy, so index data is read only as the caller iterates. The record count
        /// comes from the size column, and every column is read with the same zero-based record
        /// number. The yielded ObjectNo is one-based, so record 0 becomes file 1.
        /// </summary>
        public IEnumerable<File> GetAllFiles()
        {
            long itemsCount = this.files_Size.TotalRecords_ReadFromFile;
            for (uint recNo = 0; recNo < itemsCount; recNo++)
            {
                long offset = this.files_OffsetInNames.ReadDetails(recNo);
                // The stored directory number is given to ReadPath, which builds the folder path
                // from directory name offsets and parent numbers.
                uint dirNo = this.files_DirNo.ReadDetails(recNo);

                File file = new File(recNo + 1,
                                          this.files_UniqueNames.ReadName(offset),
                                          this.files_Created.ReadDetails(recNo),
                                          this.files_Modified.ReadDetails(recNo),
                                          this.files_Size.ReadDetails(recNo),
                                          dirNo,
                                          this.dirs_UniqueNames.ReadPath(dirNo, this.dirs_OffsetInNames, this.dirs_ParentNo)
                                      );
                yield return file;
            }
        }

        public IEnumerable<Dir> GetAllDirs()
        {
            // The directory count comes from the created-date column.
            long itemsCount = this.dirs_Created.TotalRecords_ReadFromFile;
            for (uint recNo = 0; recNo < itemsCount; recNo++)
            {
                long offset = this.dirs_OffsetInNames.ReadDetails(recNo);
                uint dirNo = this.dirs_ParentNo.ReadDetails(recNo);

                uint objectNo;

                objectNo = (uint)(recNo + 1);

                Dir dir = new Dir(objectNo,
                                       this.dirs_UniqueNames.ReadName(offset),
                                       this.dirs_Created.ReadDetails(recNo),
                                       this.dirs_Modified.ReadDetails(recNo),
                                       this.dirs_UniqueNames.ReadPath((uint)(recNo + 1), this.dirs_OffsetInNames, this.dirs_ParentNo)
                                   );

                // The value read for this record is the parent directory number. It is set after
                // construction because this Dir constructor takes a path rather than a parent.
                dir.ParentNo = dirNo;
                yield return dir;
            }
        }

        
        public virtual void SearchBackup(BackupSearchResults resultComposer, SearchQuery query, Func<bool> pendingCancel)
       {
                int stepsLeft = MaxStepsInSearch;

                // A cancel seen here throws before the try, so the results get no Exception and no
                // step change.
                if (pendingCancel())
                    throw new OperationCanceledException();

                int limit = query.LimitResults;

                try
                {
                    resultComposer.VolumeLabelToRootMap = this.VolumeLabelToRootMap;

                     // Each flag decides whether a column is read inside the match callback or
                     // later, only for kept hits. This way no column is read twice for one object.
                     bool filterBySize     = query.SizeOption     != SearchQuery.SizeEnum.anySize;
                     bool filterByModified = query.ModifiedOption != SearchQuery.DateEnum.anyDate;
                     bool filterByCreated  = query.CreatedOption  != SearchQuery.DateEnum.anyDate;
                    
                    // Asking for limit + 1 hits shows whether more exist than the limit allows.
                    // With a limit of 10, the scan stops at 11 matches.
                    var initialFiles = SearchFilesWithPartialResults(query, limit + 1, file =>
                    {
                        if (filterBySize)
                        {
                            // Only the columns a filter needs are read, and a failed test drops
                            // the candidate before any later column is read.
                            file.Size = files_Size.ReadDetails(file.ObjectNo);
                            if (!SearchQuery.MatchSizeCriteria(file.Size, query))
                                return false;
                        }
                        if (filterByModified)
                        {
                            file.Modified = files_Modified.ReadDetails(file.ObjectNo);
                            if (!SearchQuery.MatchModifiedCriteria(file.Modified, query))
                                return false;
                        }

                        if (filterByCreated)
                        {
                            file.Created = files_Created.ReadDetails(file.ObjectNo);
                            if (!SearchQuery.MatchCreatedCriteria(file.Created, query))
                                return false; 
                        }

                        return true;
                    });
                    
                    if (pendingCancel())
                        throw new OperationCanceledException();

                    // Directories have no size filter; only the date tests apply.
                    var initialDirs = SearchDirsWithPartialResults(query, limit + 1, dir =>
                    {
                        if (filterByModified)
                        {
                            dir.Modified = dirs_Modified.ReadDetails(dir.ObjectNo);
                            if (!SearchQuery.MatchModifiedCriteria(dir.Modified, query))
                                return false; // outside search range - continue
                        }

                        if (filterByCreated)
                        {
                            dir.Created  = dirs_Created.ReadDetails(dir.ObjectNo);
                            if (!SearchQuery.MatchCreatedCriteria(dir.Created, query))
                                return false; // outside search range - continue
                        }

                        return true;
                    });

                    if (pendingCancel())
                        throw new OperationCanceledException();

                    if (initialFiles.Any() || initialDirs.Any())
                    {
                        int initialDirsCount = initialDirs.Count();
                        int initialFilesCount = initialFiles.Count();

                        // Over the limit, the slots are shared in proportion to how many of each
                        // kind were found. For example, with 8 files, 5 directories and a limit of
                        // 10, the integer expression 8 * 10 / 13 gives 6. That makes ratio 6 and
                        // dirRatio 4, so 6 files and 4 directories are kept.
                        if (initialDirsCount + initialFilesCount > limit)
                        {

                            double ratio = initialFilesCount * limit / (initialFilesCount + initialDirsCount);
                            var dirRatio = limit - ratio;

                            initialFilesCount = (int)Math.Round(ratio);
                            initialDirsCount = (int)Math.Round(dirRatio);

                            // not 'precisely exact', but good enough
                            resultComposer.MoreResultsBeyoundSetLimit = true;
                        }

                        var dirsEnumerator = initialDirs.Take(initialDirsCount);
                        var filesEnumerator = initialFiles.Take(initialFilesCount);

                        foreach (File file in filesEnumerator)
                        {
                            // Fields not already read during filtering are loaded now, only for
                            // the hits that are kept.
                            file.ParentNo = files_DirNo.ReadDetails(file.ObjectNo);

                            if (filterByCreated == false)
                                file.Created = files_Created.ReadDetails(file.ObjectNo);
                            if (filterByModified == false)
                                file.Modified = files_Modified.ReadDetails(file.ObjectNo);
                            if (filterBySize == false)
                                file.Size = files_Size.ReadDetails(file.ObjectNo);

                            file.Path = dirs_UniqueNames.ReadPath(file.ParentNo, dirs_OffsetInNames, dirs_ParentNo);

                           resultComposer.FoundObjects.Add(file);
                        }

                        // This is the trimmed file count, which equals the files just added.
                        // DirsCount relies on that when the result list started empty.
                        resultComposer.FilesCount = initialFilesCount;
                        resultComposer.CurrentStep++;
                        stepsLeft--;

                        if (pendingCancel())
                            throw new OperationCanceledException();

                        foreach (Dir dir in dirsEnumerator)
                        {
                            if (filterByCreated == false)
                                dir.Created = dirs_Created.ReadDetails(dir.ObjectNo);
                            if (filterByModified == false)
                                dir.Modified = dirs_Modified.ReadDetails(dir.ObjectNo);

                            // A directory's path is built from its parent directory number, read
                            // for this object.
                            var dirNo = dirs_ParentNo.ReadDetails(dir.ObjectNo);
                            dir.Path = dirs_UniqueNames.ReadPath(dirNo, dirs_OffsetInNames, dirs_ParentNo);

                            resultComposer.FoundObjects.Add(dir);
                        }

                        resultComposer.CurrentStep++;
                        stepsLeft--;
                    }
                    else
                    {
                        // With no hit at all, both steps are counted at once so progress reaches
                        // MaxSteps.
                        resultComposer.CurrentStep += stepsLeft;
                        stepsLeft = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is stored on the results, and the steps still left are added so
                    // IsSearchCompleted turns true. Only cancellation is rethrown; other
                    // exceptions end the search with whatever results were already added.
                    resultComposer.Exception = ex;
                    resultComposer.CurrentStep += stepsLeft;
                    if (ex is OperationCanceledException)
                        throw;
                }
                finally
                {
                    // Runs after success, failure and cancellation alike.
                    ReleaseLockedFiles();
                }
        }

        protected string WildCardToRegular(string value)
        {
            // Escaping keeps other characters literal, and then the escaped wildcards are turned
            // back into regex tokens. For example, "a*.t?t" becomes "^a.*\.t.t$", anchored so the
            // whole name must match.
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        protected List<File> SearchFilesWithPartialResults(SearchQuery query, int limit, Func<File, bool> applySearchCriteria)
        {
            List<File> resultingFiles = new List<File>();

            // Wildcard queries match by regex with case ignored; other queries need the whole name
            // to be equal under a current-culture comparison that ignores case.
            bool containsWildCard = query.SearchFor.Contains('*') || query.SearchFor.Contains('?');
            string regex = "";

            if (containsWildCard)
                regex = WildCardToRegular(query.SearchFor);

            uint recNo = 1;
            bool endSearch = false;
            // Each unique name entry lists the numbers of all records with that name, so one
            // matching name can produce many candidates.
            foreach (UniqueNameAndReferences name in this.files_UniqueNames.ReadAll())
            {
                string FileNameFromContainer = name.Name;
                if (containsWildCard ?
                    Regex.IsMatch(FileNameFromContainer, regex, RegexOptions.IgnoreCase)
                    : StringHelper.EqualWithCurrentCultureIgnoringCase(FileNameFromContainer, query.SearchFor))
                {
                    foreach (uint file_number in name.References)
                    {
                        // Dates and size are placeholders here; the callback fills in only the
                        // columns its filters need.
                        File file = new File((uint)file_number, FileNameFromContainer, DateTime.MinValue, DateTime.MinValue, 0, 0, string.Empty);
                        if (applySearchCriteria(file))
                        {
                            resultingFiles.Add(file);
                            // Reaching the limit stops both loops at once. Hits therefore come in
                            // the order of names and references in the index.
                            if (resultingFiles.Count >= limit)
                            {
                                endSearch = true;
                                break;
                            }
                        }
                    }
                }

                if (endSearch)
                    break;

                recNo++;
            }

            return resultingFiles;
        }

        protected List<Dir> SearchDirsWithPartialResults(SearchQuery query, int limit, Func<Dir, bool> applySearchCriteria)
        {
            List<Dir> resultingDirs = new List<Dir>();

            bool containsWildCard = query.SearchFor.Contains('*') || query.SearchFor.Contains('?');
            string regex = "";

            if (containsWildCard)
                regex = WildCardToRegular(query.SearchFor);

            uint recNo = 1;
            bool endSearch = false;

            foreach (UniqueNameAndReferences name in this.dirs_UniqueNames.ReadAll())
            {
                string FileNameFromContainer = name.Name;

                if (containsWildCard ?
                    Regex.IsMatch(FileNameFromContainer, regex, RegexOptions.IgnoreCase)
                    : StringHelper.EqualWithCurrentCultureIgnoringCase(FileNameFromContainer, query.SearchFor))
                {
                    foreach (uint file_number in name.References)
                    {
                        // Same scan as for files, over the directory name entries; the placeholder
                        // path is filled in later by SearchBackup.
                        Dir dir = new Dir(file_number, FileNameFromContainer, DateTime.MinValue, DateTime.MinValue, string.Empty);
                        if (applySearchCriteria(dir))
                        {
                            resultingDirs.Add(dir);
                            if (resultingDirs.Count >= limit)
                            {
                                endSearch = true;
                                break;
                            }
                        }
                    }
                }

                if (endSearch)
                    break;

                recNo++;
            }
            return resultingDirs;
        }

         protected Dictionary<string, string> LoadVolumeLabelToRootMap()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            try
            {
                string locationMap = System.IO.Path.Combine(ExtractedLocation, FileName_VolumeLabelToRootMap);
                // A missing map file gives an empty map. FileNotFoundException from Open is
                // swallowed too, but other read or XML errors reach the constructor.
                if (System.IO.File.Exists(locationMap))
                {
                    using (var stream = System.IO.File.Open(locationMap, FileMode.Open))
                    {
                        var root = new XmlRootAttribute() { ElementName = LabelAndRootPair.xmlTag };
                        var serializer = new XmlSerializer(typeof(LabelAndRootPair[]), root);
                        LabelAndRootPair[] items = (LabelAndRootPair[])serializer.Deserialize(stream);
                        // ToDictionary throws on a repeated label, and that exception is not
                        // caught here.
                        map = items.ToDictionary(i => i.label, i => i.root);
                    }
                }
            }
            catch (FileNotFoundException) { }

            return map;
        }
    }
}
