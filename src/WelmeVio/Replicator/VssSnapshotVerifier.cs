/*
 * Delegate for checking writer metadata, given a path translator and a failure manager.
 */
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public delegate void SnapshotVerifier(WriterMetadataCollection wmc, System.Func<Path, Path> translator, IVssFailureManager failureManager);
}
