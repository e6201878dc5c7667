/*
 * Builds a searchable catalogue of a guest's volumes on top of ComputerCatalogueBuilder. The
 * constructor creates the subcatalogue builder at ExtractedLocation and starts it at once. Callers
 * then add volumes through AddVolume, call EndBuild to finish and store metadata, and dispose the
 * object to release the builder.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.FileCatalogue.Searchable;
using WelmeVio.Globalization;
using WelmeVio.Traverser;

namespace WelmeVio.Restore.HyperV
{
    public class ComputerCatalogueBuilderForHyperV : ComputerCatalogueBuilder
    {
        /// <summary>
        /// Used for volumes with a blank label; the static constructor passes this type to
        /// LocalizedSettings.Load.
        /// </summary>
        [LocalizedSetting]
        static string lsLocalDisk = "Local Disk";

        protected SearchableSubcatalogueBuilder builder;

        static ComputerCatalogueBuilderForHyperV()
        {
            LocalizedSettings.Load(typeof(ComputerCatalogueBuilderForHyperV));
        }

        public ComputerCatalogueBuilderForHyperV(string catalogueLocation, DateTime thisJobRunTime, string guestName, string guestId)
            : base(catalogueLocation, thisJobRunTime, guestName, guestId)
        {
            builder = new SearchableSubcatalogueBuilder(ExtractedLocation);
            builder.BeginBuild();
        }

        /// <summary>
        /// volumeLabel is passed by ref so the caller gets back the label actually used; null,
        /// empty or whitespace-only labels become lsLocalDisk. emptyVolume is whatever the
        /// subcatalogue builder reports.
        /// </summary>
        public void AddVolume(WelmeVio.Traverser.Traverser traverser, out bool emptyVolume, ref string volumeLabel)
        {
            if (string.IsNullOrWhiteSpace(volumeLabel))
            {
                volumeLabel = lsLocalDisk;
            }

            builder.AddVolume(traverser, volumeLabel, out emptyVolume);
        }
        
        public void EndBuild()
        {
            builder.EndBuild();

            // Metadata is stored only after the subcatalogue build has ended.
            StoreMetadata();
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                builder.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
