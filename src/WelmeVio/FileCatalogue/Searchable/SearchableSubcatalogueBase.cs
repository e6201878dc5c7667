/*
 * Shared core of a searchable subcatalogue. It maps eleven index files in one extracted folder,
 * six for files and five for directories, onto index objects, and it releases their open read
 * handles when disposed. For both files and directories, the value indexes hold one fixed-width
 * record per object number. A names file stores each distinct name once, and an offsets index
 * points from each object number to its name record. A volume label map kept alongside is written
 * as XML.
 */
using WelmeVio.FileCatalogue.Searchable.Indexes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class SearchableSubcatalogueBase : IDisposable
    {
        #region Nested Class(es)

        /// <summary>
        /// One volume label and its root path, serialized as XML attributes inside an array element
        /// named by xmlTag.
        /// </summary>
        public class LabelAndRootPair
        {
            public LabelAndRootPair() { }

            [XmlAttribute]
            public string label;

            [XmlAttribute]
            public string root;

            /// <summary>
            /// Static, so the XML serializer does not write it as data.
            /// </summary>
            public static string xmlTag = "LabelToRootMap";
        }

        #endregion

        #region Filenames
        private const string FileName_Files_Created = "Files_Created.bin";
        private const string FileName_Files_Modified = "Files_Modified.bin";
        private const string FileName_Files_Size = "Files_Size.bin";
        private const string FileName_Files_DirNo = "Files_DirNo.bin";
        private const string FileName_Files_OffsetInNames = "Files_OffsetInNames.bin";
        private const string FileName_Files_UniqueNames = "Files_UniqueNames.bin";

        private const string FileName_Dirs_Created = "Dirs_Created.bin";
        private const string FileName_Dirs_Modified = "Dirs_Modified.bin";
        private const string FileName_Dirs_ParentNo = "Dirs_ParentNo.bin";
        private const string FileName_Dirs_OffsetInNames = "Dirs_OffsetInNames.bin";
        private const string FileName_Dirs_UniqueNames = "Dirs_UniqueNames.bin";

        /// <summary>
        /// Protected, so derived classes can use it to find the label map file.
        /// </summary>
        protected const string FileName_VolumeLabelToRootMap = "VolumeLabelToRootMap.xml";
        #endregion

        public SearchableSubcatalogueBase(string extractedLocation)
        {
            this.ExtractedLocation = extractedLocation;
            // The folder is created here so index writers opened later can create their files in
            // it.
            if (!Directory.Exists(ExtractedLocation))
            {
                Directory.CreateDirectory(ExtractedLocation);
            }
            // Constructing the index objects only sets their paths; no file is opened until a
            // reader or writer is requested.
            files_Size = new SearcherFileBase_Long(ExtractedLocation, FileName_Files_Size);
            files_Created = new SearcherFileBase_DateTime(ExtractedLocation, FileName_Files_Created);
            files_Modified = new SearcherFileBase_DateTime(ExtractedLocation, FileName_Files_Modified);
            files_DirNo = new SearcherFileBase_Uint(ExtractedLocation, FileName_Files_DirNo);
            files_OffsetInNames = new SearcherFileBase_Long(ExtractedLocation, FileName_Files_OffsetInNames);
            files_UniqueNames = new SearcherFileBase_UniqueNames(ExtractedLocation, FileName_Files_UniqueNames);

            dirs_Created = new SearcherFileBase_DateTime(ExtractedLocation, FileName_Dirs_Created);
            dirs_Modified = new SearcherFileBase_DateTime(ExtractedLocation, FileName_Dirs_Modified);
            dirs_ParentNo = new SearcherFileBase_Uint(ExtractedLocation, FileName_Dirs_ParentNo);
            dirs_OffsetInNames = new SearcherFileBase_Long(ExtractedLocation, FileName_Dirs_OffsetInNames);
            dirs_UniqueNames = new Dirs_UniqueNames(ExtractedLocation, FileName_Dirs_UniqueNames);

            // Starts empty, so the map is not null before a build.
            VolumeLabelToRootMap = new Dictionary<string, string>();
        }

        public string ExtractedLocation { get; private set; }

        #region Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Read handles are closed only when disposing is true; with false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseLockedFiles();
            }
        }

        #endregion

        #region Data

        protected SearcherFileBase_Long files_Size { get; set; }
        protected SearcherFileBase_DateTime files_Created { get; set; }
        protected SearcherFileBase_DateTime files_Modified { get; set; }
        protected SearcherFileBase_Uint files_DirNo { get; set; }
        protected SearcherFileBase_Long files_OffsetInNames { get; set; }
        protected SearcherFileBase_UniqueNames files_UniqueNames { get; set; }

        protected SearcherFileBase_DateTime dirs_Created { get; set; }
        protected SearcherFileBase_DateTime dirs_Modified { get; set; }
        protected SearcherFileBase_Uint dirs_ParentNo { get; set; }
        protected SearcherFileBase_Long dirs_OffsetInNames { get; set; }
        protected Dirs_UniqueNames dirs_UniqueNames { get; set; }

        /// <summary>
        /// Dirs and Files stay null here until a derived class sets them, as the builder's
        /// BeginBuild does.
        /// </summary>
        protected List<Dir> Dirs { get; set; }
        protected List<File> Files { get; set; }
        protected Dictionary<string, string> VolumeLabelToRootMap { get; set; }

        #endregion

        /// <summary>
        /// Each index closes its reader only if one is open, so this can run any number of times.
        /// </summary>
        protected void ReleaseLockedFiles()
        {
            files_Size.ReleaseLockedFile();
            files_Created.ReleaseLockedFile();
            files_Modified.ReleaseLockedFile();
            files_DirNo.ReleaseLockedFile();
            files_OffsetInNames.ReleaseLockedFile();
            files_UniqueNames.ReleaseLockedFile();

            dirs_Created.ReleaseLockedFile();
            dirs_Modified.ReleaseLockedFile();
            dirs_ParentNo.ReleaseLockedFile();
            dirs_OffsetInNames.ReleaseLockedFile();
            dirs_UniqueNames.ReleaseLockedFile();
        }
    }
}
