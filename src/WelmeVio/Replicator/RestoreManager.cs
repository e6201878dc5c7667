using System;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// The restore of VSS writer components: the services a writer names are stopped before its
    /// files are put back and started again after; these are the arguments of those events.
    /// </summary>
    public class RestoreManager
    {
        /// <summary>A service of the writer being stopped or started.</summary>
        public class ServiceEventArgs : EventArgs
        {
            public ServiceEventArgs(WriterMetadata writerMetadata, string serviceName)
            {
                WriterMetadata = writerMetadata;
                ServiceName = serviceName;
            }

            public WriterMetadata WriterMetadata { get; private set; }

            public string ServiceName { get; private set; }
        }

        /// <summary>A service that failed to stop or start, and why.</summary>
        public class ServiceErrorEventArgs : ServiceEventArgs
        {
            public ServiceErrorEventArgs(WriterMetadata writerMetadata, string serviceName, string errorMessage)
                : base(writerMetadata, serviceName)
            {
                ErrorMessage = errorMessage;
            }

            public string ErrorMessage { get; private set; }
        }

        /// <summary>
        /// The files of the VSS components selected for restore, as the restore's VSS file
        /// manager includes them: the components backed up in the catalogue, expanded from the
        /// selections.
        /// </summary>
        public static Filter GetVssIncludeFilter(FileCatalogue.FileCatalogue catalogue, IVssBackupSelections vssSelections)
        {
            var metadata = new WriterMetadataCollection();
            if (catalogue != null && vssSelections != null && vssSelections.HasActiveSelections)
            {
                var options = new VssFactory.GetMetadataOptions();
                options.IncludeOnlyBackedUpComponents = true;
                metadata = VssFactory.GetBackedUpMetadata(catalogue, options) ?? metadata;
            }
            return new VssFileManager(Maybe<IVssExpandedSelections>.Just(vssSelections as IVssExpandedSelections),
                metadata, p => p, VssFileManager.Mode.OnlineRestore).IncludeFilter;
        }
    }
}
