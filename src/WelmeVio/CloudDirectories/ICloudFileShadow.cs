using WelmeVio.Traverser;
using WelmeVio.Chunking;
using WelmeVio.BA.Core;
using WelmeVio.Core;
using WelmeVio.FileCatalogue;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;

using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Stages downloaded chunks of one restored file in a shadow file, so chunks that arrive out of
    /// order can still be applied to the real file in order.
    /// </summary>
    internal interface ICloudFileShadow
    {
        /// <summary>
        /// Returns the number of chunks that were written to the shadow data out-of-sequence.
        /// </summary>
        int OutOfSequenceChunkCount { get; }

        /// <summary>
        /// Uses the specified data file, including <see cref="Stream"/> and <see cref="FileInfo"/>.
        /// </summary>
        /// <param name="dataFileStream">The <see cref="Stream"/>.</param>
        /// <param name="dataFileInfo">The <see cref="FileInfo"/>.</param>
        void UseDataFileStream(Stream dataFileStream, FileInfo dataFileInfo);

        /// <summary>
        /// Writes a downloaded chunk to a shadow data file.  If a <see cref="ChunkIndex"/> is specified (meaning the
        /// hash for this chunk has been validated successfully and can be compared to the file catalogue), the
        /// chunk is also immediately written to the actual file.  This guarantees immediate replication of chunk
        /// writes to the file, in order, when possible, all while eliminating the need to buffer the entire contents
        /// of the file in memory.
        /// </summary>
        /// <param name="args">The <see cref="DownloadedChunkHandlerArgs"/>.</param>
        Task WriteChunkToShadow(DownloadedChunkHandlerArgs args);

        /// <summary>
        /// Replicates shadowed chunks to the data file if a contiguous run of chunks starting with 0 is available.
        /// </summary>
        /// <remarks>This method assumes only one concurrent caller for a given file.</remarks>
        Task TryWriteShadowedChunks(DownloadedChunkHandlerArgs args);

        /// <summary>
        /// Removes a chunk from the shadow data file.  This should be used when the hash of a chunk does not
        /// match the file catalogue, so that the data for that chunk is erased from the shadow file.
        /// </summary>
        void RemoveChunkFromShadow(ChunkInfo chunkInfo);

        /// <summary>
        /// Complete processing of a number of staged chunks.
        /// </summary>
        Task CompleteChunksProcessing(CancellationToken cancellationToken);

        /// <summary>
        /// Resets processing of any staged chunks and deletes the shadow data file.
        /// </summary>
        void Reset();

        /// <summary>
        /// Determines if a chunk is shadowed.
        /// </summary>
        /// <param name="chunkIdAndInfo">The chunk object.</param>
        /// <returns>True if shadowed, otherwise false.</returns>
        bool IsShadowed(ChunkIdAndInfo chunkIdAndInfo);
    }
}
