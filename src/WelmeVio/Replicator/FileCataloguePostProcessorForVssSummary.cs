using System;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Run when a catalogue of a backup with Exchange or Hyper-V VSS data is closed: records in
    /// the catalogue's backup summary what the VSS applications backed up (VssCatalogueHelper).
    /// A failure is kept in Exception, not thrown, so the catalogue is still written.
    /// </summary>
    public class FileCataloguePostProcessorForVssSummary : IFileCataloguePostProcessor
    {
        private readonly IHyperVGuestInfoCollector hyperVGuestInfoCollector;
        private readonly IVssExpandedSelections vssSelections;
        private readonly bool autoIncludeImplicitlyBackedUpComponents;

        /// <summary>
        /// The builder's instructions say which VSS data the backup has; the callers make a post
        /// processor only when it has some.
        /// </summary>
        public FileCataloguePostProcessorForVssSummary(FileCatalogueBuilder.Instructions instructions, IHyperVGuestInfoCollector hyperVGuestInfoCollector,
            IVssExpandedSelections vssSelections = null, bool autoIncludeImplicitlyBackedUpComponents = false)
        {
            this.hyperVGuestInfoCollector = hyperVGuestInfoCollector;
            this.vssSelections = vssSelections;
            this.autoIncludeImplicitlyBackedUpComponents = autoIncludeImplicitlyBackedUpComponents;
        }

        public bool IgnoreProcessing { get; set; }

        public Exception Exception { get; private set; }

        public void Process(FileCatalogue.FileCatalogue catalogue)
        {
            if (IgnoreProcessing)
                return;
            try
            {
                new VssCatalogueHelper().UpdateVssSummary(catalogue, catalogue.BackupSummary, vssSelections, hyperVGuestInfoCollector, autoIncludeImplicitlyBackedUpComponents);
            }
            catch (Exception e)
            {
                Exception = e;
            }
        }
    }
}
