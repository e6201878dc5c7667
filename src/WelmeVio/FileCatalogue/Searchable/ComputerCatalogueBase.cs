/*
 * Shares the metadata format, the file name, the version number and the disposal pattern between
 * the code that builds a computer's search index and the code that reads it. The builder writes a
 * Metadata record with the current version, the job run time and the computer name. The reader
 * later compares the stored values against its own constructor values.
 */
using System;
using System.Xml.Serialization;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Preferences;

namespace WelmeVio.FileCatalogue.Searchable
{
    public abstract class ComputerCatalogueBase: IDisposable
    {

        /// <summary>
        /// The builder writes this value and the reader accepts only an exact match, so changing it
        /// makes every older index fail IsMatchingBackup.
        /// </summary>
        protected const int intCURRENT_VERSION = 1;
        protected readonly string strMetadataFileName = "metadata.xml";

        public struct Metadata
        {
            public int Version;
            public DateTime JobRunTime;
            public string ComputerName;
        }

        protected DateTime jobRunTimeSpecifiedAtInstanceConstruction = DateTime.MinValue;
        protected string computerNameSpecifiedAtInstanceConstruction = "";

        /// <summary>
        /// Empty until a reader finds and deserializes the metadata file.
        /// </summary>
        protected Maybe<Metadata> _readMetadata = Maybe<Metadata>.Nothing;


        public abstract string ExtractedLocation { get; }

        public ComputerCatalogueBase(DateTime thisJobRunTime, string computerName)
        {
            this.jobRunTimeSpecifiedAtInstanceConstruction = thisJobRunTime;
            this.computerNameSpecifiedAtInstanceConstruction = computerName;
        }

        /// <summary>
        /// Subclasses release their resources in Dispose(bool), which is called with true here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
