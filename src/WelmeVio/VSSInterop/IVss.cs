/*
 * Common base of the backup, query and restore contracts: it raises writer and component failure
 * events, returns writer metadata, and is disposable.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVss : IDisposable
    {
        event WriterFailureHandler OnWriterFailure;

        event WriterComponentFailureHandler OnWriterComponentFailure;

        WriterMetadataCollection GetWriterMetadata();
    }
}
