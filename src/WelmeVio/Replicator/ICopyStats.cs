/*
 * Exposes read-only 64-bit counters of files and bytes processed, copied and not copied.
 */
namespace WelmeVio.Replicator
{
    public interface ICopyStats
    {
        ulong FilesProcessed { get; }
        ulong FilesCopied { get; }
        ulong FilesNotCopied { get; }

        ulong BytesProcessed { get; }
        ulong BytesCopied { get; }
        ulong BytesNotCopied { get; }
    }
}
