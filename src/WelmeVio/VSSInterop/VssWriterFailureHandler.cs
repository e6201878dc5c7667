/*
 * Callback type for IVss.OnWriterFailure, passing a single VssWriterFailure.
 */
namespace WelmeVio.VSSInterop
{
    public delegate void WriterFailureHandler( VssWriterFailure vssWriterFailure );
}
