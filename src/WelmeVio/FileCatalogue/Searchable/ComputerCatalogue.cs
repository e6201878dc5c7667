/*
 * Opens the search index that was extracted for one computer and checks that it belongs to the
 * expected job run. The index location is derived from the catalogue path and the computer id. The
 * metadata file stored beside the index is read lazily and cached once it is found. That metadata
 * supplies the computer name and the version and run-time check. Searches are delegated to the
 * subcatalogue, and disposing releases it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Preferences;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class ComputerCatalogue: ComputerCatalogueBase
    {

        public const int MaxStepsInSearch = 2; // files and dirs

        SearchableSubcatalogue catalogue;

        public ComputerCatalogue(string catalogueLocation, DateTime thisJobRunTime, string computerName, string computerId)
            :base(thisJobRunTime, computerName)
        {
            // Passing true creates the index folder if it is missing.
            this.catalogue = new SearchableSubcatalogue(ExtractedSubCatalogueLocator.ComposeLocation(catalogueLocation, computerId, true));
        }

        public override string ExtractedLocation
        {
            get { return catalogue.ExtractedLocation; }
        }

        public string ComputerName
        {
            get 
            {
                // The name stored in the metadata wins; the name given at construction is used
                // only when no metadata file exists.
                foreach (var md in ReadMetadata())
                    return md.ComputerName;

                return this.computerNameSpecifiedAtInstanceConstruction;
            }
            set { this.computerNameSpecifiedAtInstanceConstruction = value; }
        }

        /// <summary>
        /// Verifies that the extracted search index belongs to this backup:
        /// the stored metadata must have the current version and the same job run time.
        /// </summary>
        public bool IsMatchingBackup()
        {
            // Returns false when there is no metadata, or when the version or the job run time
            // differ from what this instance was built with.
            foreach (var md in ReadMetadata())
                return md.Version == intCURRENT_VERSION && md.JobRunTime == this.jobRunTimeSpecifiedAtInstanceConstruction;

            return false;
        }


        public void SearchBackup(BackupSearchResults resultComposer, SearchQuery query, Func<bool> pendingCancel)
        {
            // The backup's computer name is overwritten before searching, so the results show the
            // name found in the index.
            resultComposer.CurrentBackup.Computer_Name = ComputerName;
            catalogue.SearchBackup(resultComposer, query, pendingCancel);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.catalogue.Dispose();
            }

            base.Dispose(disposing);
        }

        protected Maybe<Metadata> ReadMetadata()
        {
            // Only a successful read is cached, so a missing file is looked for again on every
            // call.
            if (this._readMetadata.IsEmpty)
            {
                string fullname = System.IO.Path.Combine(this.ExtractedLocation, this.strMetadataFileName);
                if (System.IO.File.Exists(fullname))
                {
                    Metadata md = new Metadata();
                    // A file that exists but is not valid XML for Metadata makes Deserialize
                    // throw, and the exception reaches the caller.
                    using (var stream = System.IO.File.Open(fullname, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(md.GetType());
                        md = (Metadata)serializer.Deserialize(stream);
                    }

                    this._readMetadata = Maybe.Create<Metadata>(md);
                }
           }
            
            return this._readMetadata;
        }
    }
}
