/*
 * Writes a computer's search index from an extracted file catalogue into a folder derived from the
 * catalogue path and the computer id. Build first adds every directory record, then every file
 * record. It then saves the metadata file beside the index and only afterwards ends the build. The
 * stored metadata is what ComputerCatalogue later uses to decide whether an index belongs to a
 * given run.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using WelmeVio.Traverser;
using WelmeVio.Preferences;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class ComputerCatalogueBuilder: ComputerCatalogueBase
    {

        private string _extractedLocation;


        public ComputerCatalogueBuilder(string catalogueLocation, DateTime thisJobRunTime, string computerName, string computerId)
            :base(thisJobRunTime, computerName)
        {
            // Passing true creates the target folder, so the builder and the metadata file can
            // write into it.
            this._extractedLocation = ExtractedSubCatalogueLocator.ComposeLocation(catalogueLocation, computerId, true);
        }

        public override string ExtractedLocation
        {
            get { return this._extractedLocation; }
        }

        public void Build(FileCatalogue extractedFC)
        {
           using (var builder = new SearchableSubcatalogueBuilder(this.ExtractedLocation))
            {
                builder.BeginBuild();

                // Directories are added before files, each with an empty path string.
                foreach (var dir in extractedFC.GetAllDirectoryRecords())
                    builder.AddDir(dir.Name, dir.GetFileInfo(), "");

                foreach (var file in extractedFC.GetAllFileRecords())
                    builder.AddFile(file.Index, file.Name, file.GetFileInfo());

                // Metadata is written while the index is still open, before EndBuild. A failure
                // here leaves the build unfinished and the builder is only disposed.
                this.StoreMetadata();

                builder.EndBuild();
            }
        }

        protected void StoreMetadata()
        {
            string fullname = System.IO.Path.Combine(this.ExtractedLocation, this.strMetadataFileName);
            Metadata md = new Metadata();
            md.Version = intCURRENT_VERSION;
            md.JobRunTime = this.jobRunTimeSpecifiedAtInstanceConstruction;
            md.ComputerName = this.computerNameSpecifiedAtInstanceConstruction;

            // FileMode.Create replaces any metadata left by an earlier build in the same folder.
            using (var stream = System.IO.File.Open(fullname, FileMode.Create))
            {
                var serializer = new XmlSerializer(md.GetType());
                serializer.Serialize(stream, md);
            }
        }
    }
}
