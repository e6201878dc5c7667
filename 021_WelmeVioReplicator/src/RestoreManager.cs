using System;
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
    }
}
