/*
 * Collects a volume's directories and files in memory, then writes the searchable index files in
 * one pass. A build runs BeginBuild, then AddVolume or AddDir and AddFile calls, then EndBuild,
 * which writes the file indexes, the directory indexes and the volume label map. Disposing while
 * still composing triggers EndBuild too. Objects are numbered from 1 in the order they are added,
 * and that number is also the record number in each index, so the written records line up by
 * position. Directories are linked to their parents through the Paths dictionary, keyed by logical
 * path.
 */
using WelmeVio.FileCatalogue.Searchable.Indexes;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.Traverser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class SearchableSubcatalogueBuilder : SearchableSubcatalogueBase
    {
        /// <summary>
        /// True between BeginBuild and EndBuild; EndBuild writes nothing when it is false.
        /// </summary>
        protected bool composing = false;

        public SearchableSubcatalogueBuilder(string extractedLocation)
            : base(extractedLocation)
        {
        }

        public virtual void BeginBuild()
        {
            this.composing = true;

            Dirs = new List<Dir>();
            Files = new List<File>();
            Paths = new Dictionary<string, uint>();
            VolumeLabelToRootMap = new Dictionary<string, string>();

            // The check comes after the reset, so when this throws the builder is already marked
            // as composing with empty lists.
            if (!Directory.Exists(ExtractedLocation))
            {
                throw new FileNotFoundException("Extracted location not created yet.", ExtractedLocation);
            }
        }

        public Dir AddDir(string fullPath, FileInfo dirInfo, string optionalVolumeLabel = "")
        {
            Dir parentDir = null;
            try
            {
                // Numbers start at 1, matching the index record numbering; the first dir gets 1.
                uint objectNo = (uint)Dirs.Count + 1u;
                Traverser.Path path = Traverser.Path.FromString(fullPath);
                string dirName;
                uint parentNo = 0;

                // Volume roots keep parent 0 and are keyed by their root path without the trailing
                // backslash, the same form the child branch looks up.
                if (path.IsVolumeRoot)
                {
                    dirName = path.VolumeRoot.LogicalPath.TrimEnd('\\');
                    Paths.Add(dirName, objectNo);
                    var stamp = "";
                    if (!string.IsNullOrWhiteSpace( optionalVolumeLabel ))
                    {
                        var pairsFound = 1;
                        var uniqueLabel = optionalVolumeLabel;
                        // Makes the label unique: a second root labelled "Data" becomes "Data 2",
                        // a third "Data 3".
                        while (VolumeLabelToRootMap.ContainsKey(uniqueLabel))
                        {
                            uniqueLabel = String.Format("{0} {1}", optionalVolumeLabel, ++pairsFound);
                        }
                        VolumeLabelToRootMap.Add(uniqueLabel, dirName);
                    }
                }
                else
                {
                    // Paths.Add throws on a path added twice; the exception is logged and rethrown
                    // below.
                    Paths.Add(fullPath, objectNo);
                    dirName = path.FileName.Name;
                    var stamp = "";
                    if (path.Parent.IsVolumeRoot)
                    {
                        stamp = path.Parent.VolumeRoot.LogicalPath.TrimEnd('\\');
                    }
                    else
                    {
                        stamp = path.Parent.LogicalPath;
                    }
                    
                    // The parent must already have been added, so dirs have to arrive parent
                    // first; otherwise this lookup throws.
                    parentNo = Paths[stamp];
                }

                parentDir = new Dir(objectNo, dirName, dirInfo.CreationTime, dirInfo.ModificationTime, "");
                parentDir.ParentNo = parentNo;
                Dirs.Add(parentDir);
            }
            catch (Exception ex)
            {
                // Logs the failing path and rethrows, so a failure stops the build at this dir.
                EventLog.AlternateLog("SearchableCatalogueBuilder.AddDir", String.Format("Failed to add into the catalogue the following dir: '{0}'", fullPath));
                throw;
            }
            return parentDir;
        }

        public void AddFile(Dir dir, string fileName, FileInfo fileInfo)
        {
            try
            {
                // File numbers also start at 1 and come from the list count, so the nth file added
                // is record n in every file index.
                var file = new File((uint)Files.Count + 1u, fileName,
                        fileInfo.CreationTime, fileInfo.ModificationTime,
                        (long)fileInfo.Size, dir.ObjectNo, dir.Path);

                Files.Add(file);
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("SearchableCatalogueBuilder.AddFile", String.Format("Failed to add into the catalogue the following file: '{0}' in dirNo: {1} ({2})", fileName, dir.ObjectNo, dir.Name));
                throw;
            }
        }

        /// <summary>
        /// Same as the overload above but takes the parent number directly and passes an empty
        /// path.
        /// </summary>
        public void AddFile(uint dirNo, string fileName, FileInfo fileInfo)
        {
            try
            {
                var file = new File((uint)Files.Count + 1u, fileName,
                        fileInfo.CreationTime, fileInfo.ModificationTime,
                        (long)fileInfo.Size, dirNo, "");

                Files.Add(file);
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("SearchableCatalogueBuilder.AddFile", String.Format("Failed to add into the catalogue the following file: '{0}' in dirNo: {1}", fileName, dirNo));
                throw;
            }
        }


        public void AddVolume(Traverser.Traverser trav, string volumeLabel, out bool emptyVolume)
        {
            emptyVolume = false;
            var dirCount = 0;
            var fileCount = 0;
            // Each walked item is added as a dir before its files, and AddDir needs each parent to
            // have been walked earlier.
            foreach (var item in trav.Walk())
            {
                var resultDir = AddDir(item.Path.LogicalPath, item.FileInfo, volumeLabel);
                dirCount++;
                foreach (var file in item.Files)
                {
                    this.AddFile(resultDir, file.Key.ToString(), file.Value);
                    fileCount++;
                }
            }
            // A volume counts as empty when the walk gave exactly one dir and no files.
            emptyVolume = 1 == dirCount && fileCount == 0;
        }

        public virtual void EndBuild()
        {
            if (composing)
            {
                // Each store writes its own set of index files from the in-memory lists; after
                // this the lists are dropped.
                StoreFiles(Files);
                StoreDirs(Dirs);
                StoreVolumeLabelToRootMap(VolumeLabelToRootMap);
            }
            composing = false;

            Dirs = null;
            Files = null;
            Paths = null;
            // The label map is replaced rather than nulled, so it stays usable after the build.
            VolumeLabelToRootMap = new Dictionary<string, string>();
        }

        protected override void Dispose(bool disposing)
        {
            // Finishes an open build so its collected data is written before the readers are
            // released.
            if (disposing && this.composing)
                EndBuild();

            base.Dispose( disposing );
        }

        protected Dictionary<string, uint> Paths { get; set; }

        #region Compose Searchable Files

        protected void StoreFiles(List<File> files)
        {
            // All four value indexes get the same record count, and each loop step writes one
            // record to each, keeping record n aligned with file n.
            var totalRecords = (uint)files.Count;
            using (var writerSize = files_Size.CreateWriterAndWriteHeader(totalRecords))
            {
                using (var writerCreated = files_Created.CreateWriterAndWriteHeader(totalRecords))
                {
                    using (var writerModified = files_Modified.CreateWriterAndWriteHeader(totalRecords))
                    {
                        using (var writerDirNo = files_DirNo.CreateWriterAndWriteHeader(totalRecords))
                        {
                            foreach (var file in files)
                            {
                                // Names go into the trie now and are written, along with the
                                // offsets index, by EndBuild after the loop.
                                files_UniqueNames.Add(file.Name, file.ObjectNo);

                                writerSize.Write(file.Size);
                                // Written as raw ToBinary values, the same 8-byte format
                                // SearcherFileBase_DateTime reads.
                                writerCreated.Write(file.Created.ToBinary());
                                writerModified.Write(file.Modified.ToBinary());
                                writerDirNo.Write(file.ParentNo);
                            }

                            files_UniqueNames.EndBuild(files_OffsetInNames);
                        }
                    }
                }
            }
        }

        #endregion

        #region Compose Searchable Dirs

        protected void StoreDirs(List<Dir> dirs)
        {
            var totalRecords = (uint)dirs.Count;
            using (var writerCreated = dirs_Created.CreateWriterAndWriteHeader(totalRecords))
            {
                using (var writerModified = dirs_Modified.CreateWriterAndWriteHeader(totalRecords))
                {
                    using (var writerParentNo = dirs_ParentNo.CreateWriterAndWriteHeader(totalRecords))
                    {
                        foreach (var dir in dirs)
                        {
                            // A volume root named by a volume GUID path is given the label
                            // recorded for that root, matched without regard to case, so the
                            // stored name is the label.
                            if (0 == dir.ParentNo && dir.Name.StartsWith("\\\\?\\Volume"))
                            {
                                foreach (var lut in VolumeLabelToRootMap)
                                {
                                    if (StringHelper.EqualWithCurrentCultureIgnoringCase(lut.Value, dir.Name))
                                    {
                                        dir.Name = lut.Key;
                                        break;
                                    }
                                }
                            }

                            // Added after any relabelling, so the names file holds the label.
                            dirs_UniqueNames.Add(dir.Name, dir.ObjectNo);

                            writerCreated.Write(dir.Created.ToBinary());
                            writerModified.Write(dir.Modified.ToBinary());
                            writerParentNo.Write(dir.ParentNo);
                        }

                        dirs_UniqueNames.EndBuild(dirs_OffsetInNames);
                    }
                }
            }
        }

        protected void StoreVolumeLabelToRootMap(IDictionary<string, string> map)
        {
            // With no labels nothing is written, and any existing map file is left in place.
            if (map.Count > 0)
            {
                var filePath = System.IO.Path.Combine(ExtractedLocation, FileName_VolumeLabelToRootMap);
                using (var stream = System.IO.File.Open(filePath, FileMode.Create))
                {
                    var pairs = (from kv in map select new LabelAndRootPair { label = kv.Key, root = kv.Value }).ToArray();
                    // The array element is renamed to xmlTag, so the file's root element is
                    // LabelToRootMap.
                    var xmlRoot = new XmlRootAttribute() { ElementName = LabelAndRootPair.xmlTag };
                    var serializer = new XmlSerializer(typeof(LabelAndRootPair[]), xmlRoot);
                    serializer.Serialize(stream, pairs);
                }
            }
        }

        #endregion
    }
}
