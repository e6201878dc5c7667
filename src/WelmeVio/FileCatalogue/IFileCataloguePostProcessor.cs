using System;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// Used to process catalogues as they are being loaded. For e.g. handle renaming operation inform of registering the
    /// old and new name.
    /// </summary>
    public interface IFileCataloguePostProcessor
    {
        /// <summary>
        /// When set, processing is skipped. Exception holds any failure from processing, not a
        /// thrown one.
        /// </summary>
        bool IgnoreProcessing { get; set; }
        Exception Exception { get; }
        void Process(FileCatalogue catalogue);
    }
}
